/*
 * Declares the node model of an expression interpreter. Nodes are typed by eNodeType, take
 * arguments through addArg and produce a value of type T through evaluate. Names are resolved
 * through iApi to variables, constants, functions, binary operators and nested apis.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Gears.Script
{
	/// <summary>
	/// Implicit values run from Semicolon = 0 to Void = 12.
	/// </summary>
	public enum eNodeType
	{
		Semicolon,
		Comma,
		Open,
		Close,
		StringLiteral,
		IntegerLiteral,
		RealLiteral,
		Value,
		Const,
		Variable,
		BinaryOperator,
		Method,
		Void
	}

	public interface iAggregate<T>
	{
		iNode<T> select(string item_name);
	}

	public interface iApi<T> : iAggregate<T>
	{
		iVariable<T> getVar(string name);
		iVariable<T> getConst(string name);
		iMethod<T> getFunc(string name);
		iBinaryOperator<T> getOperator(string name);
		iApi<T> getApi(string name);
	}

	public interface iBinaryOperator<T>
	{
		int Precedence { get; }
		iNode<T> calc(iNode<T> a, iNode<T> b);
	}

	public interface iMethod<T>
	{
		int ArgsCount { get; }
		iNode<T> invoke(IList<iNode<T>> args);
	}

	public interface iNode<T> : iAggregate<T>
	{
		string Name { get; }
		eNodeType Type { get; }
		int Precedence { get; }
		T evaluate();
		void addArg(iNode<T> item);
	}

	public interface iVariable<T> : iAggregate<T>
	{
		iNode<T> Value { get; set; }
	}
}
