/*
 * Defines the leaf and control nodes of the syntax graph, none of which accept arguments. VoidNode
 * yields default(T) and ValueNode yields a stored value. ControlNode marks brackets and commas for
 * ExpressionBuilder, and LiteralNode keeps the source text of a number or string. Neither
 * ControlNode nor LiteralNode can be evaluated.
 */
using System;

namespace Tormeno.Net.Gears.Script {
    /// <summary>
    /// Специальный нод, всегда возвращает no_value.
    /// </summary>
    public class VoidNode<T> : iNode<T>, iAggregate<T> {
        /// <summary>
        /// VoidNode holds no state, so one shared instance can stand for every void result.
        /// </summary>
        public static readonly VoidNode<T> Instance = new VoidNode<T>();
        public VoidNode() { }
        public string Name { get { return "void"; } }
        public eNodeType Type { get { return eNodeType.Void; } }
        public int Precedence { get { return -1; } }
        public void addArg(iNode<T> item) {
            throw new NotSupportedException();
        }
        public T evaluate() {
            // default(T) is null for reference types and zero for numeric ones.
            return default(T);
        }
        public iNode<T> select(string item_name) {
            return null;
        }
    }

    /// <summary>
    /// Литера. Возвращает значение litera типа T.
    /// </summary>
    public class ValueNode<T> : iNode<T>, iAggregate<T> {
        /// <summary>
        /// The name is the stored value's own text.
        /// </summary>
        public string Name { get { return Value.ToString(); } }
        public eNodeType Type { get { return eNodeType.Value; } }
        public int Precedence { get { return -1; } }
        public T Value { get; set; }
        public ValueNode(T value) {
            Value = value;
        }
        public void addArg(iNode<T> item) {
            throw new NotSupportedException();
        }
        public T evaluate() {
            return Value;
        }
        public iNode<T> select(string item_name) {
            return null;
        }
    }

    /// <summary>
    /// Управляющий нод, примитив, не содержит никакого 
    /// значения. Используется для организации границ 
    /// подвыражений.
    /// </summary>
    public class ControlNode<T> : iNode<T>, iAggregate<T> {
        public string Name { get; private set; }
        public eNodeType Type { get; private set; }
        /// <summary>
        /// ExpressionBuilder compares only the precedence of '(', because ')' and ',' are consumed
        /// on arrival and never stay on its operator stack.
        /// </summary>
        public int Precedence { get; private set; }
        public ControlNode(string name, eNodeType type, int precedence) {
            Name = name;
            Type = type;
            Precedence = precedence;
        }
        public void addArg(iNode<T> item) {
            throw new NotSupportedException();
        }
        public T evaluate() {
            // Control nodes are consumed or discarded by ExpressionBuilder and never enter a
            // finished tree.
            throw new NotSupportedException();
        }
        public iNode<T> select(string item_name) {
            return null;
        }
    }
    /// <summary>
    /// Строковый литерал. Хранит только значение в читаемом представлении. 
    /// Вся логика по переводу в T дожна реализовываться в движке.
    /// </summary>
    public class LiteralNode<T> : iNode<T>, iAggregate<T> {
        public string Name { get; private set; }
        public eNodeType Type { get; private set; }
        public int Precedence { get { return -1; } }
        public LiteralNode(eNodeType type, string value) {
            // The raw text, for example "42" for an IntegerLiteral, is kept as Name, and Type
            // tells integer, real or string.
            Name = value;
            Type = type;
        }
        public void addArg(iNode<T> item) {
            throw new NotSupportedException();
        }
        public T evaluate() {
            // There is no conversion to T here, so a receiving method or operator has to read Name
            // and Type itself.
            throw new NotSupportedException();
        }
        public iNode<T> select(string item_name) {
            return null;
        }
    }
}
