/*
 * Declares the token kinds, a two-character digraph check and a token source with rollback.
 */
using System;

namespace Tormeno.Net.Libs
{
	/// <summary>
	/// Implicit values follow the explicit anchors, e.g. Real = 11, String = 13, Colon = 21 and
	/// AngleRight = 37; Digraph is set to 50.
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
		AngleRight,
		Digraph = 50
	}

	public interface iDigraphLibrary
	{
		bool isDigraph(char c1, char c2);
	}

	public interface iReader
	{
		Token popToken();
		void rollback(Token t);
	}
}
