using System;

namespace Tormeno.Net.Libs.JSON
{
	/// <summary>
	/// Values match the eToken in Tormeno.Net.Libs up to AngleRight, but this copy has no
	/// Digraph member.
	/// </summary>
	public enum eToken
	{
		Unknown,
		EOF,
		EOL,
		LineComment,
		BlockComment,
		Atom = 10,
		Real,
		Integer,
		String,
		Dot = 20,
		Colon,
		Comma,
		Semi,
		Pipe,
		BraceLeft = 30,
		BraceRight,
		BracketLeft,
		BracketRight,
		CurlyLeft,
		CurlyRight,
		AngleLeft,
		AngleRight
	};

	public enum eNodeType
	{
		Null,
		Integer,
		Real,
		Bool,
		String,
		Array,
		Object
	}
}
