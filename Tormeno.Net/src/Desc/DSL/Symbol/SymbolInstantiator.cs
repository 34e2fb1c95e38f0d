/*
 * Builds a tree of T instances from a symbol, creating each instance through a caller-supplied
 * factory. buildNode builds plain child nodes recursively. A child that refers to another symbol
 * is resolved from the library, and that symbol's subtree is queued on a stack that instantiate
 * drains until it is empty. One counter per build caps the number of instances created, which
 * stops endless expansion through circular references.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    public class SymbolInstantiator<T> where T :class, iFertile<T>, iProxy<T>
    {
        private class Task
        {
            public Task(iSymbol s, T inst) { Type = s; Instance = inst; }

            public iSymbol Type { get; set; }
            public T Instance { get; set; }
        }

        private int node_count;
        private Stack<Task> tasks = new Stack<Task>();

        public SymbolInstantiator(SymbolLibrary lib, Func<iSymbolNode, T> node_factory)
        {
            Library = lib;
            Factory = node_factory;
            MaxNodeCount = 10000;
        }

        public SymbolLibrary Library { get; private set; }

        public Func<iSymbolNode, T> Factory { get; private set; }

        public int MaxNodeCount { get; set; }

        public T instantiate(String symbol_name, IEnumerable<KeyValuePair<String, String>> args = null)
        {
            var sym = Library.getSymbol(symbol_name);
            if (sym == null) return null;

            return instantiate(sym, args);
        }

        public T instantiate(iSymbol sym, IEnumerable<KeyValuePair<String, String>> args = null)
        {
            // The counter and the stack are reset here and belong to a single build, so an
            // instantiator runs one build at a time.
            node_count = 0;
            tasks.Clear();
            var result = make(sym);
            tasks.Push(new Task(sym, result));
            // Instances are attached to their parents when they are created, so the stack's
            // last-in order decides only which subtree is filled first, not the order of siblings.
            while (tasks.Count != 0)
            {
                Task t = tasks.Pop();
                buildNode(t.Type, t.Instance);
            }
            return result;
        }


        private void buildNode(iSymbolNode parent_type, T parent_inst)
        {
            foreach (var child_type in parent_type.Childs)
            {
                if (child_type.Reference != null)
                {
                    T child_inst = resolve(child_type);
                    parent_inst.addChildren(child_inst);
                    continue;
                }

                T newInst = make(child_type);
                parent_inst.addChildren(newInst);
                buildNode(child_type, newInst);
            }
        }

        private T resolve(iSymbolNode host_type)
        {
           T result = null;
            var presence = Library.getSymbol(host_type.Reference.Link);
            if (presence == null)
                throw new Exception(String.Format(
                    "Не удалось найти символ с именем '{0}' ссылка на который встречается в {1}", host_type.Reference.Link, host_type.getFullName()));

            // Inline reference: one instance is built from the host node combined with the
            // referenced symbol, and the symbol's children are queued under it.
            if (host_type.Reference.Inline)
            {
                SymbolNodeCombiner nc = new SymbolNodeCombiner(host_type, presence);
                T newInst = make(nc);
                result = newInst;
                tasks.Push(new Task(presence, newInst));
            }
            else
            {
                // Otherwise the host node gets its own instance, with the referenced symbol's
                // instance as its only child; this costs two counted instances.
                result = make(host_type);
                var newInst = make(presence);
                result.addChildren(newInst);
                tasks.Push(new Task(presence, newInst));
            }

            return result;
        }
        
        private T make(iSymbolNode type)
        {
            node_count++;
            // Every factory call counts, the root included; with the default limit of 10000,
            // creating the 10001st instance in one build throws.
            if (node_count > MaxNodeCount)
                throw new Exception("Превышен лимит на размер конструируемого объекта. Возможно в описании объекта присутствуют кольцевые ссылки.");

            return Factory(type);
        }
    }
}
