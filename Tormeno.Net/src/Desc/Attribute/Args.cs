using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UDDB = Tormeno.UDDB;
using Tormeno.Net.Driver;

namespace Tormeno.Net.Desc.Attribute {
    /// <summary>Attribute of device driver.
    /// Target : Defines, Property, Method
    /// Usage : Attribute.Args
    /// Params the types of arguments in expected order (name=typeName)
    /// </summary>
    public class Args : iAttribute {
        public const string cName = "Args";
        /// <summary>
        /// Returns null when no matching Args attribute exists. With a null prefix, attributes
        /// match by name under any prefix.
        /// </summary>
        public static ArgumentsDeclaration tryLoad(iInterface ifc, iEntity obj, string prefix = null) {
            ArgumentsDeclaration arg_decl = null;
            UDDB.Attribute arg_list_attr = null;

            UDDB.AttributeList attr = obj.Attributes;
            for (int i = 0; i < attr.Count; i++) {
                if (attr[i].Name != cName) continue;
                if (prefix != null && attr[i].PrefixString != prefix) continue;

                if (arg_decl == null) {
                    arg_decl = new ArgumentsDeclaration();
                    arg_list_attr = attr[i];
                } else throw new System.Exception("Атрибут Args у объекта " + obj.Name + " встречается больше одного раза.");
            }
            if (arg_decl == null) return arg_decl;

            for (int i = 0; i < arg_list_attr.ArgsCount; i++) {
                var item = arg_list_attr.getArg(i);
                // Argument types are looked up by name only within the given interface.
                iType type = ifc.Types.getItem(item.Value);
                if (type == null) throw new System.Exception("В списке аргументов атрибута Args указан несуществующий тип " + item.Value + " для аргумента " + item.Key);
                arg_decl.add(item.Key, type);
            }
            return arg_decl;
        }

        public Args(string prefix = null) {
            Prefix = prefix;
        }
        public string Prefix { get; private set; }
        public string Name { get { return cName; } }
    }

    /// <summary>Represent list of arguments declared for property, method, event or define</summary>
    public class ArgumentsDeclaration {
        public struct Argument {
            public string Name;
            public iType Type;
            public Argument(string name, iType t) {
                Name = name;
                Type = t;
            }
        }
        /// <summary>Append new pair of argument's name and type</summary>
        /// <param name="name">Name of argument</param>
        /// <param name="type">Type node</param>
        public void add(string name, iType type) {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (type == null) throw new ArgumentNullException("type");
            // Names must be unique; the lookup is linear, so each add costs time in proportion to
            // the arguments already added.
            if (getArgType(name) != null) throw new ArgumentException(String.Format("Param with name '{0}' already exist.", name));
            args.Add(new Argument(name, type));
        }
        /// <summary>Number of the arguments</summary>
        public int Count { get { return args.Count; } }
        /// <summary>Get argument by its index</summary>
        /// <param name="inx">0 &lt;= inx &lt;= Count-1</param>
        /// <returns>Argument descriptor</returns>
        public Argument getArg(int inx) {
            return args[inx];
        }
        /// <summary>Get argument by its name</summary>
        /// <param name="name">Argument's name</param>
        /// <returns>Descriptor with default values, if there is no argument with such name</returns>
        public Argument getArg(string name) {
            // An unknown name yields a default Argument with null Name and Type, not an exception.
            return args.FirstOrDefault((it) => { return it.Name == name; });
        }
        /// <summary>Get type node by argument's name</summary>
        /// <param name="name">Name of an argument</param>
        /// <returns>Type node or null, if there is no argument with such name</returns>
        public iType getArgType(string name) {
            foreach (var item in args) if (item.Name == name) return item.Type;
            return null;
        }
        /// <summary>Enumerating over all pair of arguments</summary>
        public IEnumerable<Argument> Arguments { get { return args; } }
        public Tuple instantiate() {
            Tuple ret = new Tuple();
            foreach (var item in args) {
                // Every argument is instantiated from its type and stored under its name, in
                // declaration order.
                ret.add(item.Type.instantiate(), item.Name);
            }
            return ret;
        }
        public override string ToString() {
            StringBuilder bld = new StringBuilder();
            foreach (var item in args) bld.Append(item.Type.Name).Append(' ').Append(item.Name).Append(", ");
            // Drops the trailing ", ", so two arguments give "int a, str b".
            if (args.Count > 0) bld.Length -= 2;
            return bld.ToString();
        }
        /// <summary>Internal storage</summary>
        private readonly List<Argument> args = new List<Argument>();
    }
}
