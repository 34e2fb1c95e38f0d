/*
 * Defines the three kinds of interface member: events, methods and properties. All three derive
 * from Element. Each is read from XML by init, which queues type names for later lookup, then
 * bound to real types by resolve, checked by validate, and written to or read from the binary
 * store by save and load in one fixed field order. createInstance builds a Cortege of value
 * instances: an event holds only its arguments, a method holds its return value in slot 0 followed
 * by its arguments, and a property holds a single value. The serialize and deserialize overloads
 * index into that Cortege using the same layout. resolve has to run before save, because save
 * reads the resolved type's Name.
 */
using Tormeno.UDDB.Libs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Description of class.
    /// The reference class implementation for Event interface node.
    /// </summary>
    public class Event : Element
    {
        /// <summary>
        /// Created by every constructor, replaced with a clone by copyFrom, and killed and set to
        /// null by die, so the event must not be used after die.
        /// </summary>
        private ArgumentList arglist;
        // Формирует сообщения для журнала.
        private string message;

        public Event()
        {
            arglist = new ArgumentList();
        }

        /// <summary>
        /// Chains to the parameterless constructor so that arglist exists before the name and ID
        /// are assigned.
        /// </summary>
        public Event(string name, int id) : this()
        {
            Name = name;
            ID = id;
        }

        //-------------------- Element --------
        
        public override bool Equals(object obj)
        {
            // Argument lists are compared first and the shared Element fields second; message
            // takes no part in equality.
            Event other = obj as Event;
            if(other == null) {
                return false;
            }
            
            if(!other.arglist.Equals(arglist)) {
                return false;
            }
            return base.Equals(obj);
        }
        
        public Event clone()
        {
            // copyFrom clones the argument list, so changing the copy's arguments leaves this
            // event unchanged; the message string reference is shared.
            Event e = new Event();
            e.copyFrom(this);
            return e;
        }
        
        public void copyFrom(Event o)
        {
            base.copyFrom(o);
            arglist = o.arglist.clone();
            message = o.message;
        }
        
        // ------------------------------------
        /// <summary>
        /// Внутримодульный конструктор.
        /// Добавляет новый аргумент события.
        /// </summary>
        /// <param name="name">Имя аргумента события.</param>
        /// <param name="type">Тип болкированной переменной.</param>
        public void addArgument(string name, string type)
        {
            arglist.addArgument(name, type);
        }

        /// <summary>
        /// Ссылка на родительский узел.
        /// </summary>
        public new Interface Parent
        {
            // The as-cast yields null when the parent element is not an Interface.
            get { return base.Parent as Interface; }
            set { base.Parent = value; }
        }

        public override MetaType MetaType
        {
            get { return MetaType.Event; }
        }

        public override void die()
        {
            // The argument list is released before the base teardown runs.
            arglist.kill();
            arglist = null;

            base.die();
        }

        public override bool init(XmlStream st)
        {
            int errors = 0;
            string txt = null;

            // A missing attribute is logged and counted but parsing goes on, so Name can be null
            // while init still reads the rest of the node.
            if(!st.read_attr("name", ref txt)) {
                Ouroboros.Instance.error(st, "Не могу прочитать event::name");
                errors++;
            }
            Name = txt;

            if(!st.read_attr("access", ref txt)) {
                Ouroboros.Instance.error(st, "Не могу прочитать event::access");
                errors++;
            }

            Level = AccessLevel.create(txt, AccessLevel.eLevel.User);

            {
                // With no child nodes the method returns at once and read_close_node is not called
                // on this path.
                string node = st.read_open_node();
                if(node == null) {
                    return(errors == 0);
                }

                // For each child node: "args" clears and reloads the argument list, "message"
                // loads localizable text, and any other name is first tried as a parameter and
                // otherwise stored in Attr as an attribute.
                while(node != null) {
                    switch(node) {

                    case "args":
                        // Clearing first means a second "args" node replaces the earlier arguments
                        // rather than appending to them.
                        arglist.clear();
                        if(!arglist.load(st)) {
                            errors++;
                        }
                        break;
                    case "message":
                        OuroborosHelper.load_localizable_string(st, ref message);
                        break;
                    default:
                        if(!loadParam(st, node)) {
                            OuroborosHelper.converParam2Attr(node, st, Attr);
                        }
                        break;
                    }
                    node = st.read_next_node();
                }
            }
            st.read_close_node();

            // Returns true only if none of the attribute reads or argument loads counted an error.
            return(errors == 0);
        }

        public override bool resolve(TypeManager tm)
        {
            // An event has no type of its own to bind, so resolution is only that of its
            // arguments, done in the context of this event and its parent interface.
            return(arglist.resolve(this, Parent, tm));
        }

        public override int validate()
        {
            int errors = 0;

            // The total is argument errors, plus one if the message fails the interpolation check,
            // plus base errors; for example 2 argument errors and a bad message with a clean base
            // give 3.
            errors += arglist.checkError();

            string error_note;
            if(!StringInterpolyator.check(message, arglist, out error_note)) {
                Ouroboros.Instance.error("Ошибка в тексте сообщения события '" + Name + "': " + error_note);

                errors++;
            }

            return(base.validate() + errors);
        }

        public override Cortege createInstance()
        {
            // Holds one instance per argument in list order and no return slot, which is why every
            // event serializer starts at index 0.
            Cortege cortege = new Cortege();
            for(int i = 0; i < arglist.Count; i++) {
                cortege.add(arglist[i].instantiate());
            }

            return(cortege);
        }

        public override bool deserialize(Cortege dest, BinaryStream st, bool param_ret)
        {
            // param_ret is ignored because events have no return value; the loop keeps going after
            // a failure, so the result is false if any element failed.
            bool res = true;
            // Восстанавливаем только аргументы,
            // параметр возвращаемого значения не рассматриваем.
            for(int i = 0; i < dest.Count; i++) {
                if(!dest[i].deserialize(st)) {
                    res = false;
                }
            }

            return(res);
        }

        public override bool deserialize(Cortege dest, StringStream st, bool param_ret)
        {
            bool res = true;
            // Восстанавливаем только аргументы,
            // параметр возвращаемого значения не рассматриваем.
            for(int i = 0; i < dest.Count; i++) {
                // After each value one token is popped: a comma or the empty end token is consumed
                // as a separator, and anything else is pushed back so the next value can read it.
                // For "1, 2" this reads 1, eats the comma, reads 2, and eats the empty token.
                string s;
                if(!dest[i].deserialize(st)) {
                    res = false;
                }
                StringStream.Token t = st.pop_token(out s);
                if(t != StringStream.Token.Comma && t != StringStream.Token.Empty) {
                    st.rollback_pop();
                }
            }

            return(res);
        }

        public override bool serialize(BinaryStream st, Cortege src, bool param_ret)
        {
            bool res = true;
            // Сохраняем только аргументы,
            // параметр возвращаемого значения не рассматриваем.
            for(int i = 0; i < src.Count; i++) {
                if(!src[i].serialize(st)) {
                    res = false;
                }
            }

            return(res);
        }

        public override bool serialize(StringStream st, Cortege src, bool param_ret)
        {
            bool res = true;
            // Сохраняем только аргументы,
            // параметр возвращаемого значения не рассматриваем.
            for(int i = 0; i < src.Count; i++) {
                if(!src[i].serialize(st)) {
                    res = false;
                }
                // Writes a separator between values only, so three arguments come out as "a, b,
                // c", the form the string deserializer accepts.
                if(i != src.Count - 1) {
                    st.push(", ");
                }
            }

            return(res);
        }

        /// <summary>
        /// Ссылка на список аргументов.
        /// </summary>
        public ArgumentList Args
        {
            get {
                return arglist;
            }
        }
        
        /// <summary>
        /// Формирует сообщения для журнала.
        /// </summary>
        public string Message
        {
            get {
                return message;
            }
            set {
                message = value;
            }
        }

        public override void save(XWriteStream st)
        {
            // Layout: a node named after the event with the iEvent tag, then the base fields, then
            // the argument list; load reads them back in the same order. The message is not stored
            // here.
            st.open(Name, (int)eBinaryTags.iEvent);
            base.save(st);

            arglist.save(st);

            st.close();
        }

        public override void load(XReadStream st)
        {
            // A node with any other tag is rejected before any field is changed.
            if(st.Node.Tag != (int)eBinaryTags.iEvent) {
                throw new StoreException("Ошибка типа ноды", null);
            }

            base.load(st);

            // The owning event is passed so the loaded arguments can be tied back to it.
            arglist.load(st, this);
        }

        public override string ToString()
        {
            return("event " + Name + "(" + arglist.ToString() + ")");
        }
    } // Event

    // Reference class implementation of the interface method .
    public class Method : Element
    {
        /// <summary>
        /// Set by resolve or load; null until then, and ToString and validate both deal with that
        /// case.
        /// </summary>
        private ArgumentList arglist;
        private Type returned_type;

        public Method()
        {
            arglist = new ArgumentList();
        }

        /// <summary>
        /// The return type is stored only as a name; resolve turns it into a Type later.
        /// </summary>
        public Method(string name, string ret_type, int id) : this()
        {
            Name = name;
            add_unresolved(ret_type);
            ID = id;
        }

        //--------------------- Element -------------------
        
        public override bool Equals(object obj)
        {
            Method other = obj as Method;
            if(other == null) {
                return false;
            }
            
            // The return types are compared first with the != operator, then the argument lists,
            // then the base fields.
            if(other.returned_type != returned_type) {
                return false;
            }
            
            if(!other.arglist.Equals(arglist)) {
                return false;
            }
            return base.Equals(obj);
        }
        
        public Method clone()
        {
            Method e = new Method();
            e.copyFrom(this);
            return e;
        }
        
        public void copyFrom(Method o)
        {
            base.copyFrom(o);
            // The return type reference is shared while the argument list is deep-cloned.
            returned_type = o.returned_type;
            arglist = o.arglist.clone();
        }
        
        // --------------------------------------
        /// <summary>
        /// Внутримодульный конструктор.
        /// Добавляет новый аргумент метода.
        /// </summary>
        /// <param name="name">Имя аргумента метода.</param>
        /// <param name="type">Тип помеченного аргумента.</param>
        public void addArgument(string name, string type)
        {
            arglist.addArgument(name, type);
        }
        
        /// <summary>
        /// Ссылка на родительский узел.
        /// </summary>
        public new Interface Parent
        {
            get { return base.Parent as Interface; }
            set { base.Parent = value; }
        }

        public override MetaType MetaType
        {
            get { return MetaType.Method; }
        }

        public override void die()
        {
            arglist.kill();
            arglist = null;

            base.die();
        }

        public override bool init(XmlStream st)
        {
            int errors = 0;
            string txt = null;

            if(!st.read_attr("name", ref txt)) {
                Ouroboros.Instance.error(st, "Не могу прочитать method::name");
                errors++;
            }
            Name = txt;

            if(!st.read_attr("type", ref txt)) {
                Ouroboros.Instance.error(st, "Не могу прочитать method::type");
                errors++;
            }
            // The type name is queued for resolve; the name attribute and this one are expected to
            // give exactly one unresolved entry.
            add_unresolved(txt);

            if(!st.read_attr("access", ref txt)) {
                Ouroboros.Instance.error(st, "Не могу прочитать method::access");
                errors++;
            }
            Level = AccessLevel.create(txt, AccessLevel.eLevel.User);

            {
                string node = st.read_open_node();
                if(node == null) {
                    return(errors == 0);
                }

                while(node != null) {
                    // Only "args" gets special handling for methods; there is no message node,
                    // unlike events.
                    if(node == "args") {
                        arglist.clear();
                        if(!arglist.load(st)) {
                            errors++;
                        }
                    } else if(!loadParam(st, node)) {
                        OuroborosHelper.converParam2Attr(node, st, Attr);
                    }
                    node = st.read_next_node();
                }
            }

            st.read_close_node();

            return(errors == 0);
        }

        public override bool resolve(TypeManager tm)
        {
            // Arguments are resolved first; the return type is then handled separately from the
            // unresolved list.
            bool res = true;

            // Ссылки на аргументы.
            res = arglist.resolve(this, Parent, tm);

            // Nothing is queued when the return type is already bound, for example after load or a
            // successful earlier resolve, so only the argument result is returned.
            if(unresolved == null || unresolved.Count < 1) {
                return(res);
            }

            // Резолвим тип возвращаемого результата.
            // По разбираемой ноде должно быть только одно неразрешённое имя.
            string message;
            // Looks up the name through the parent interface's TypeManager rather than the tm
            // argument; only the first queued name is used.
            returned_type = Parent.TypeManager.import(unresolved[0], out message);
            if(returned_type == null) {
                say_error("не найден тип " + unresolved[0]);
                say_error(message);
                // On failure unresolved is kept, so a later resolve call can retry the lookup.
                return(false);
            }

            // Dropping the list marks the return type as bound, so later resolve calls stop at the
            // early check.
            unresolved.Clear();
            unresolved = null;

            return(res);
        }

        public override int validate()
        {
            int errors = 0;
            errors += arglist.checkError();

            // An unbound return type adds one error on top of the argument and base errors.
            if(returned_type == null) {
                errors++;
            }

            return(base.validate() + errors);
        }

        /// <summary>
        /// Reference to the return type.
        ///
        /// Ссылка на тип возвращаемого значения.
        /// </summary>
        public Type ReturnedType
        {
            get {
                return returned_type;
            }
        }
        
        /// <summary>
        /// Ссылка на список аргументов.
        /// </summary>
        public ArgumentList Args
        {
            get {
                return arglist;
            }
        }

        public override Cortege createInstance()
        {
            Cortege cortege = new Cortege();
            // When bound, slot 0 holds the return value; the arguments follow it.
            if(ReturnedType != null) {
                cortege.add(ReturnedType.instantiate());
            }
            for(int i = 0; i < arglist.Count; i++) {
                cortege.add(arglist[i].instantiate());
            }

            return(cortege);
        }

        public override bool deserialize(Cortege dest, BinaryStream st, bool param_ret)
        {
            // With param_ret only the return slot 0 is read; otherwise only the arguments from
            // index 1 are read. For int f(a, b) the Cortege is [ret, a, b], and the argument pass
            // reads indices 1 and 2.
            if(param_ret) {
                return(dest[0].deserialize(st));
            }

            bool res = true;
            for(int i = 1; i < dest.Count; i++) {
                if(!dest[i].deserialize(st)) {
                    res = false;
                }
            }

            return(res);
        }

        public override bool deserialize(Cortege dest, StringStream st, bool param_ret)
        {
            if(param_ret) {
                return(dest[0].deserialize(st));
            }

            bool res = true;
            for(int i = 1; i < dest.Count; i++) {
                string s;
                if(!dest[i].deserialize(st)) {
                    res = false;
                }
                // Same separator handling as for events: a comma or the end token is consumed, and
                // any other token is pushed back.
                StringStream.Token t = st.pop_token(out s);
                if(t != StringStream.Token.Comma && t != StringStream.Token.Empty) {
                    st.rollback_pop();
                }
            }

            return(res);
        }

        public override bool serialize(BinaryStream st, Cortege src, bool param_ret)
        {
            if(param_ret) {
                return(src[0].serialize(st));
            }

            bool res = true;
            for(int i = 1; i < src.Count; i++) {
                if(!src[i].serialize(st)) {
                    res = false;
                }
            }

            return(res);
        }

        public override bool serialize(StringStream st, Cortege src, bool param_ret)
        {
            if(param_ret) {
                return(src[0].serialize(st));
            }

            bool res = true;
            for(int i = 1; i < src.Count; i++) {
                if(!src[i].serialize(st)) {
                    res = false;
                }
                // For [ret, a, b] this writes "a, b", with no separator after the last argument.
                if(i != src.Count - 1) {
                    st.push(", ");
                }
            }

            return(res);
        }

        public override void save(XWriteStream st)
        {
            // Layout: a node with the iMethod tag, the base fields, the return type name, then the
            // arguments. returned_type must be bound before save because its Name is read.
            st.open(Name, (int)eBinaryTags.iMethod);
            base.save(st);

            // Type of a Return value.
            StreamStuff.push(st.Node.Data, returned_type.Name);

            // Argument list.
            arglist.save(st);

            st.close();
        }

        public override void load(XReadStream st)
        {
            if(st.Node.Tag != (int)eBinaryTags.iMethod) {
                throw new StoreException("Ошибка типа ноды", null);
            }

            base.load(st);

            // Хэндл типа возвращуемого значения.
            string typename = StreamStuff.pop_string(st.Node.Data);
            // Reads the return type name in the same position save wrote it and binds it directly
            // with quick_resolve, so no resolve pass is needed after load.
            returned_type = quick_resolve(typename);

            // List of arguments.
            arglist.load(st, this);
        }

        public override string ToString()
        {
            // Prints "null" for the return type while it is unbound, for example "method null
            // f(...)".
            return("method " + (ReturnedType == null ? "null" : ReturnedType.Name) + " " + Name + "(" + arglist.ToString() + ")");
        }
    } // Method

    // The class implementation of the interface attribute .
    public class Property : Element
    {
        /// <summary>
        /// Constant property or not.
        /// If true, the property can be assigned the value only once.
        ///
        /// true - свойства является константой, оно может в рантайме быть
        /// проинициализировано лишь один раз.
        /// В этом случае в сгенерированом коде к импортируемому значению
        /// будет применён основной модификатор const, а свойство
        /// будут обновляться или регистрироваться только при получении соответствующих
        /// уведомлений - init или update.
        /// false - свойство может задаваться в рантайме много раз.
        /// </summary>
        private bool const_mode;
        /// <summary>
        /// Set by resolve or load; null before that and after die.
        /// </summary>
        private Type type;

        public Property()
        {
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, which sets nothing; const_mode stays
        /// false.
        /// </summary>
        public Property(string name, string type, int id)
        {
            Name = name;
            add_unresolved(type);
            ID = id;
        }
        
        public override bool Equals(object obj)
        {
            Property other = obj as Property;
            if(other == null) {
                return false;
            }
            
            // Constness and type are compared before the shared Element fields.
            if(other.Const != Const) {
                return false;
            }
            
            if(other.type != type) {
                return false;
            }
            
            return base.Equals(obj);
        }
        
        public Property clone()
        {
            Property e = new Property();
            e.copyFrom(this);
            return e;
        }
        
        public void copyFrom(Property o)
        {
            base.copyFrom(o);
            const_mode = o.const_mode;
            // The type reference is shared with the source property.
            type = o.type;
        }

        public override void die()
        {
            type = null;
            base.die();
        }

        /// <summary>
        /// Ссылка на родительский узел.
        /// </summary>
        public new Interface Parent
        {
            get { return base.Parent as Interface; }
            set { base.Parent = value; }
        }

        public override MetaType MetaType
        {
            get { return MetaType.Property; }
        }

        public override bool init(XmlStream st)
        {
            int errors = 0;
            string txt = null;

            if(!st.read_attr("name", ref txt)) {
                Ouroboros.Instance.error(st, "Не могу прочитать property::name");
                errors++;
            }
            Name = txt;

            if(!st.read_attr("type", ref txt)) {
                Ouroboros.Instance.error(st, "Не могу прочитать property::type");
                errors++;
            }
            add_unresolved(txt);

            if(!st.read_attr("access", ref txt)) {
                Ouroboros.Instance.error(st, "Не могу прочитать property::access");
                errors++;
            }
            Level = AccessLevel.create(txt, AccessLevel.eLevel.User);

            {
                string node = st.read_open_node();
                if(node == null) {
                    return(errors == 0);
                }

                while(node != null) {
                    if(node == "const") {
                        // Any nonzero integer in a "const" node turns constant mode on.
                        const_mode = OuroborosHelper.load_integer(st) != 0;
                    }
                    else if(!loadParam(st, node)) {
                        OuroborosHelper.converParam2Attr(node, st, Attr);
                    }
                    node = st.read_next_node();
                }
            }
            st.read_close_node();

            return(errors == 0);
        }

        /// <summary>
        /// Follows the same one-name rule as Method.resolve and also uses the parent interface's
        /// TypeManager instead of tm.
        /// </summary>
        public override bool resolve(TypeManager tm)
        {
            bool res = true;
            if(unresolved == null || unresolved.Count < 1) {
                return(res);
            }

            // Резолвим тип.
            // По разбираемой ноде должно быть только одно неразрешённое имя.
            string message;
            type = Parent.TypeManager.import(unresolved[0], out message);
            if(type == null) {
                say_error("не найден тип " + unresolved[0]);
                say_error(message);
                // unresolved is kept on failure, so validate later counts both this leftover name
                // and the missing type.
                return(false);
            }

            unresolved.Clear();
            unresolved = null;

            return(res);
        }
        
        public override int validate()
        {
            int errors = 0;
            // A failed resolve therefore gives two errors here: one for the queued name and one
            // for the null type.
            if(unresolved != null) {
                errors++;
            }
            
            if(type == null) {
                errors++;
            }
            
            return(base.validate() + errors);
        }

        public override void save(XWriteStream st)
        {
            st.open(Name, (int)eBinaryTags.iProperty);
            base.save(st);

            // Layout after the base fields: the const flag as one byte (1 or 0), then the type
            // name; load pops them in this order. type must be bound before save.
            StreamStuff.push(st.Node.Data, (byte)(const_mode ? 1 : 0));
            StreamStuff.push(st.Node.Data, type.Name);

            st.close();
        }

        public override void load(XReadStream st)
        {
            // The type is cleared before the tag check, so a load that throws leaves the property
            // without a type.
            type = null;
            if(st.Node.Tag != (int)eBinaryTags.iProperty) {
                throw new StoreException("Ошибка типа ноды", null);
            }

            base.load(st);

            // Any nonzero byte reads back as constant.
            const_mode = StreamStuff.pop_byte(st.Node.Data) != 0;
            type = quick_resolve(StreamStuff.pop_string(st.Node.Data));
        }

        public override string ToString()
        {
            return("property " + (Type == null ? "null" : Type.Name) + " " + Name);
        }

        //-------------------
        // Получить/установить признак константности.
        public bool Const
        {
            get { return const_mode; }
            set { const_mode = value; }
        }

        /// <summary>
        /// Получить отражение типа,
        /// соответствующее типу поля.
        /// Если тип ещё не разрешён, будет возвращён null.
        /// </summary>
        public Type Type
        {
            get { return type; }
        }

        public override Cortege createInstance()
        {
            // Holds one slot when the type is bound and is empty otherwise.
            Cortege cortege = new Cortege();
            if(type != null) {
                cortege.add(type.instantiate());
            }

            return(cortege);
        }

        public override bool deserialize(Cortege dest, BinaryStream st, bool param_ret)
        {
            // A property always holds exactly one value at slot 0, so param_ret has no effect in
            // any of the four converters.
            return(dest[0].deserialize(st));
        }

        public override bool deserialize(Cortege dest, StringStream st, bool param_ret)
        {
            return(dest[0].deserialize(st));
        }

        public override bool serialize(BinaryStream st, Cortege src, bool param_ret)
        {
            return(src[0].serialize(st));
        }

        public override bool serialize(StringStream st, Cortege src, bool param_ret)
        {
            return(src[0].serialize(st));
        }
    }
} // namespace Tormeno.UDDB
