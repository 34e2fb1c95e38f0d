/*
 * Extension methods that walk a node tree through Parent, Childs, Name and getChildByName. They
 * climb to the root, compute depth and dotted names, enumerate nodes, locate a node by path, and
 * copy a tree with a factory.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

using Tormeno.Net.Libs;
using Tormeno.UDDB;

using Tormeno.Net.Gears;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    // extensions methods for iNode<T>
    public static  class NodeExtension
    {
        static public Boolean hasParent<T>(this iBegotten<T> self)
        {
            return self.Parent != null;
        }

        static public iNode<T> getRoot<T>(this iNode<T> self) where T : iNode<T>
        {
            iNode<T> res = self;
            while (res.Parent != null) res = res.Parent;
            return res;
        }

        static public int getLevel<T>(this iNode<T> self) where T : iNode<T>
        {
            // Counts edges to the root, so the root is level 0 and its children are level 1.
            int levels = 0;
            while (self.Parent != null)
            {
                self = self.Parent;
                levels++;
            }
            return levels;
        }

        static public String getFullName<T>(this iNode<T> node, char div = '.') where T : iNode<T>
        {
            StringBuilder sb = new StringBuilder(64);
            // The prefix is built recursively from the root down, each name followed by div; for
            // root a, child b and grandchild c the result is "a.b.c".
            getFullName(node.Parent, sb, div);
            return sb.Append(node.Name).ToString();
        }

        static private void getFullName<T>(iNode<T> node, StringBuilder dst, char div = '.') where T : iNode<T>
        {
            if (node == null) return;
            getFullName(node.Parent, dst, div);
            dst.Append(node.Name);
            dst.Append(div);
        }

        static public IEnumerable<iNode<T>> flatten<T>(this iNode<T> node) where T : iNode<T>
        {
            // Lazy preorder: a node comes before its children, and each level of depth adds one
            // nested iterator.
            yield return node;
            foreach (var child in node.Childs)
            {
                foreach (var item in child.flatten())
                    yield return item;
            }
        }

        static public iNode<T> getSameAs<T>(this iNode<T> root, iNode<T> sample) where T : iNode<T>
        {
            // Collects the sample's names up to, but not including, its root; the stack yields the
            // top-most name first, so the walk below goes down from root. A root sample maps to
            // root.
            Stack<String> path = new Stack<String>(32);
            var it = sample;

            // осыпаем путь и читаем 
            while (it.Parent != null)
            {
                path.Push(it.Name);
                it = it.Parent;
            }

            // доходим по пути.
            it = root;
            foreach (var path_item in path)
            {
                it = it.getChildByName(path_item);
                if (it == null) return null;
            }

            // мы дошли.
            return it;
        }

        static public iNode<T> select<T>(this iNode<T> root, String full_name) where T : iNode<T>
        {
            var parts = full_name.Split('.');

            // The leading part is skipped only when it equals the root's name, so "root.a.b" and
            // "a.b" reach the same node; a missing step returns null.
            int i = (root.Name == parts[0]) ? 1 : 0;
            var it = root;

            for (; i < parts.Length; i++)
            {
                it = it.getChildByName(parts[i]);
                if (it == null) return null;
            }

            return it;
        }


        /// <summary>
        /// Copies the tree in preorder: each node's copy comes from factory and is attached to its
        /// parent's copy with addChildren.
        /// </summary>
        static public iFertile<N> replicate<T, N>(this iNode<T> sample, Func<iNode<T>, N> factory) where T : iNode<T> where N : iFertile<N>
        {
            N result = factory(sample);
            replicate_childs(sample, result, factory);
            return result;

        }

        static private void replicate_childs<T, N>(iNode<T> node, iFertile<N> parent, Func<iNode<T>, N> factory) where T : iNode<T> where N : iFertile<N>
        {
            foreach (var child in node.Childs)
            {
                var replicated_child = factory(child);
                parent.addChildren(replicated_child);
                replicate_childs(child, replicated_child, factory);
            }
        }
    }
}
