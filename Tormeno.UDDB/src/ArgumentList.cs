/*
 * Holds the ordered, named arguments of an element. Each argument carries a type name until
 * resolve replaces it with a Type object. The XmlStream load records only type names, while the
 * XReadStream load looks types up on the host's parent Interface straight away; save writes type
 * names back out. Equality and hashing compare names and resolved types. After kill the internal
 * list is null, so any later call that touches it throws.
 */
using System;
using System.Collections.Generic;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB {
    public class ArgumentList {
        /// <summary>
        /// One argument entry. unresolved_type holds the pending type name, and type stays null
        /// until a lookup succeeds.
        /// </summary>
        private class Argument {
            public string name;
            public string unresolved_type;
            public Type type;
            public Argument(string _name, string _type) {
                this.name = _name;
                this.unresolved_type = _type;
                this.type = null;
            }
            /// <summary>
            /// Copies the fields only, so the copy shares the same Type object but can be re-typed
            /// on its own.
            /// </summary>
            public Argument(Argument o) {
                this.name = o.name;
                this.unresolved_type = o.unresolved_type;
                this.type = o.type;
            }
            public void setType(Type t) {
                this.type = t;
            }
            public override string ToString() {
                return (this.type == null ? "null" : this.type.Name) + " " + this.name;
            }
        }
        private List<Argument> arg_list;
        public ArgumentList() {
            this.arg_list = new List<Argument>();
        }

        /// <summary>
        /// Compares position by position, so order matters. Types are compared by reference, and
        /// two unresolved (null) types count as equal.
        /// </summary>
        public override bool Equals(object obj) {
            ArgumentList o = obj as ArgumentList;
            if (o == null)
                return false;
            if (o.arg_list.Count != this.arg_list.Count)
                return false;
            for (int i = 0; i < this.arg_list.Count; i++) {
                if (o.arg_list[i].name != this.arg_list[i].name)
                    return false;
                if (o.arg_list[i].type != this.arg_list[i].type)
                    return false;
            }
            return true;
        }
        public override int GetHashCode() {
            // Multiplying by the count makes an empty list hash to 0. XOR then mixes in each name
            // and type name, with Int32.MaxValue standing for an unresolved type. This stays
            // consistent with Equals, because equal lists hold the same names and the same Type
            // objects.
            int h = 30583;
            h*= this.arg_list.Count;
            for (int i = 0; i < this.arg_list.Count; i++) {
                h ^= this.arg_list[i].name.GetHashCode();
                h ^= this.arg_list[i].type == null ? Int32.MaxValue : this.arg_list[i].type.Name.GetHashCode();
            }
            return h;
        }

        public ArgumentList clone() {
            ArgumentList copy = new ArgumentList();
            copy.copyFrom(this);
            return copy;
        }

        /// <summary>
        /// Replaces the current contents with copies of each entry of o, so later setType calls on
        /// one list do not touch the other.
        /// </summary>
        public void copyFrom(ArgumentList o) {
            this.arg_list.Clear();
            foreach (Argument arg in o.arg_list) {
                this.arg_list.Add(new Argument(arg));
            }
        }

        public void kill() {
            this.arg_list.Clear();
            this.arg_list = null;
        }

        public void clear() {
            this.arg_list.Clear();
        }

        /// <summary>
        /// Reads item children. A missing attribute or a duplicate name is reported and counted,
        /// but reading goes on. Any other tag stops at once with false. A node with no children
        /// returns true, leaves the list empty and skips read_close_node.
        /// </summary>
        public bool load(XmlStream st) {
            int errors = 0;
            this.arg_list.Clear();
            string t = st.read_open_node();
            if (t == null) return true;
            while (t != null) {
                if (t == "item") {
                    string name = null;
                    string type = null;
                    if (!st.read_attr("name", ref name)) {
                        Ouroboros.Instance.error(st, "Не могу прочитать agr_list::name");
                        ++errors;
                    }
                    if (!st.read_attr("type", ref type)) {
                        Ouroboros.Instance.error(st, "Не могу прочитать agr_list::type");
                        ++errors;
                    }
                    if (!this.addArgument(name, type)) {
                        Ouroboros.Instance.error(st, "Список аргументов уже содержит элемент с именем " + name);
                        ++errors;
                    }
                }
                else {
                    Ouroboros.Instance.error(st, "Список аргументов содержит недопустимый элемент " + t);
                    return false;
                }
                t = st.read_next_node();
            }
            st.read_close_node();
            return errors == 0;
        }

        /// <summary>
        /// Looks up only arguments that still have a pending type name, through the interface's
        /// TypeManager. On success the name is cleared, so a repeat call skips that argument, and
        /// the Type is also imported into tm. On failure the argument stays pending and both errors
        /// are reported; parent is used only in the message.
        /// </summary>
        public bool resolve(Object parent, Interface ifc, TypeManager tm) {
            bool is_ok = true;
            string err;
            for (int i = 0; i < this.arg_list.Count; i++) {
                if (this.arg_list[i].unresolved_type != null) {
                    this.arg_list[i].setType(ifc.TypeManager.import(this.arg_list[i].unresolved_type, out err));
                    if (this.arg_list[i].type == null) {
                        Ouroboros.Instance.error("Аргумент '" + this.arg_list[i].name + "' элемента '" + parent.Name + "' имеет неизвестный науке тип '" + this.arg_list[i].unresolved_type + "'");
                        Ouroboros.Instance.error(err);
                        is_ok = false;
                    }
                    else {
                        this.arg_list[i].unresolved_type = null;
                        tm.import(this.arg_list[i].type);
                    }
                }
            }
            return is_ok;
        }

        /// <summary>
        /// Counts arguments whose type is still null, that is, not yet resolved.
        /// </summary>
        public int checkError() {
            int err = 0;
            foreach (Argument arg in this.arg_list) {
                if (arg.type == null)
                    ++err;
            }
            return err;
        }

        /// <summary>
        /// Refuses a name already present, using a linear scan; a new argument starts unresolved.
        /// </summary>
        public bool addArgument(string name, string type) {
            if (this.isArgNameExist(name))
                return false;
            this.arg_list.Add(new Argument(name, type));
            return true;
        }
        public int Count {
            get { return this.arg_list.Count; }
        }
        public string getName(int inx) {
            return this.arg_list[inx].name;
        }
        public Type getType(int inx) {
            return this.arg_list[inx].type;
        }
        public bool isArgNameExist(string name) {
            foreach (Argument arg in this.arg_list) {
                if (arg.name == name)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the first argument with this name. The result is null both when the name is
        /// absent and when its type is unresolved.
        /// </summary>
        public Type this[string name] {
            get {
                foreach (Argument arg in this.arg_list) {
                    if (arg.name == name)
                        return arg.type;
                }
                return null;
            }
        }
        /// <summary>
        /// An index past the end gives null, but a negative index still throws from the List.
        /// </summary>
        public Type this[int inx] {
            get {
                if (inx < this.arg_list.Count)
                    return this.arg_list[inx].type;
                return null;
            }
        }
        /// <summary>
        /// For arguments x of a type named T and an unresolved y, this yields "T x, null y".
        /// </summary>
        public override string ToString() {
            string s = String.Empty;
            for (int i = 0; i < this.arg_list.Count; i++) {
                s += this.arg_list[i].ToString();
                if (i != this.arg_list.Count - 1)
                    s += ", ";
            }
            return s;
        }

        /// <summary>
        /// Writes an arglist node tagged with the count. Each child node is named after its
        /// argument and holds the type name, so every argument needs a resolved type here.
        /// </summary>
        public void save(XWriteStream st) {
            st.open("arglist", this.arg_list.Count);
            foreach (Argument arg in this.arg_list) {
                st.open(arg.name);
                StreamStuff.push(st.Node.Data, arg.type.Name);
                st.close();
            }
            st.close();
        }
        /// <summary>
        /// Requires exactly Tag children. Fewer, more, an unreadable type name or a type unknown to
        /// the host's parent Interface each throw StoreException.
        /// </summary>
        public void load(XReadStream st, Element host) {
            this.arg_list.Clear();
            IXNode n = st.open("arglist");
            if (n == null) {
                throw new StoreException("Отсутствует описание аргументов для " + host.ToString());
            }
            int Count = n.Tag;
            IXNode c = n.Child;
            for (int i = 0; i < Count; i++) {
                if (c == null) {
                    throw new StoreException("Oбнаружено меньше элементов чем было заявлено");
                }
                string type_name;
                if (!StreamStuff.try_pop_string(c.Data, out type_name)) {
                    throw new StoreException("Ошибка в типе аргумента " + c.Name + " для " + host.ToString());
                }
                Type type = (((object)host.Parent) as Interface).getType(type_name);
                if (type == null) {
                    throw new StoreException("Неизвестный тип аргумента " + c.Name + " для " + host.ToString());
                }
                // Keeps the name in unresolved_type as well, so a later resolve call imports it
                // again.
                Argument a = new Argument(c.Name, type_name);
                a.setType(type);
                this.arg_list.Add(a);
                c = c.Next;
            }
            if (c != null) {
                throw new StoreException("Найдено больше элементов чем было заявлено");
            }
            // Returns the stream's current node to the parent of the arglist node.
            st.Node = n.Parent;
        }

    }
}
