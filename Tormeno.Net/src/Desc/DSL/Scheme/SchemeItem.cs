/*
 * Builds data schemes from a device library and models each scheme as a tree of typed items.
 * SchemeLibrary scans the library. Its visitor passes each type for which SchemeAttr.tryApply
 * yields an id, together with the current interface, to addType, which creates a Scheme and
 * rejects duplicate IDs. SchemeItem.make picks the item class from the type's meta type, and
 * containers call it for each member, so the tree is built recursively during construction. Each
 * item also reads its attributes into a role, a precise type, context actions and optional or case
 * conditions. validate then fixes each item's kind and gathers errors, and getBitLength reports a
 * fixed size in bits, or 0.
 */
using Tormeno.Net.Libs;
using Tormeno.Net.Libs.Feature;
using System;
using System.Collections.Generic;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc.DSL.Scheme
{
    public class SchemeLibrary: iExceptionLogger<System.Exception>
    {
        /// <summary>
        /// Receives callbacks from DatabaseScanner and acts only on interfaces and types; each type
        /// is paired with the interface most recently passed to visit(iInterface).
        /// </summary>
        class Visitor : iDatabaseVisitor
        {
            public Visitor(Action<int, iStructType, iInterface> pusher)
            {
                this.Pusher = pusher;
            }
            public Action<int, iStructType, iInterface> Pusher { get; }
            public iInterface Interface { get; private set; }
            public void visit(iType t)
            {
                // The pusher runs only when SchemeAttr.tryApply calls back with an id. t is cast
                // with as, so a non-struct type arrives as null.
                SchemeAttr.tryApply(t, (int id) =>
                {
                Pusher(id, t as iStructType, Interface);
            });
        }
        public void begin()
            {
             }
            public bool visit(iDevice dev)
            {
                return true;
            }
            public bool visit(iInterface ifc)
            {
                Interface = ifc;
                return true;
            }
            public void visit(iMethod mtd)
            {       
            }
            public void visit(iProperty prop)
            {             
            }
            public void visit(iEvent eve)
            {     
            }
            public void visit(iDefine t)
            {   
            }
            public void complete()
            {        
            }
        }

        /// <summary>
        /// The log is created first because addType writes to it while the scan runs. After the
        /// scan, each scheme's recorded errors are copied here, so callers can read one log for the
        /// whole library.
        /// </summary>
        public SchemeLibrary(iDeviceLibrary lib)
        {
            this.ExceptionLog = new ExceptionLog();
            Library = lib;
            DatabaseScanner.rescan(lib, new Visitor((id, t, ifc) => addType(id, t, ifc)));

            foreach(var i in schemes)
            {
                foreach(Exception e in i.Value.ExceptionLog.Exceptions)
                {
                    ExceptionLog.addException(e);
                }
            }
        }

        /// <summary>
        /// Keyed by Scheme.ID, so each ID maps to at most one scheme.
        /// </summary>
        Dictionary<int, Scheme> schemes = new Dictionary<int, Scheme>();

        public iDeviceLibrary Library { get; }

        public IEnumerable<Scheme> Schemes { get { return schemes.Values; } }

        /// <summary>
        /// Returns null rather than throwing when no scheme has the ID.
        /// </summary>
        public Scheme getScheme(int id)
        {
            Scheme s;
            if (schemes.TryGetValue(id, out s)) return s;
            return null;
        }

        public iExceptionLog<Exception> ExceptionLog {get;}

        /// <summary>
        /// Failures, including an ID collision, are logged instead of rethrown, so one bad scheme
        /// does not stop the scan of the rest.
        /// </summary>
        private void addType(int local_id, iStructType type, iInterface ifc)
        {
            try
            {
                Scheme s = new Scheme(local_id, type, ifc, this);
                Scheme s1;
                // An ID already present is a collision. The message shows only the low eight bits
                // of the ID, so 0x0307 prints as 7, while the dictionary compares the full value.
                if (schemes.TryGetValue(s.ID, out s1)) throw new ArgumentOutOfRangeException(
                    String.Format("Найдена коллизия идентификаторов для схемы {0}. Схема с ID:{1} уже существует в интерфейсе {2} (VID:{3}) и называется {4}.",
                    s.Name, s.ID &0xFF, ifc.Name, ifc.VID , s1.Name));

                schemes.Add(s.ID, s);
            }
            catch(Exception e)
            {
                ExceptionLog.addException(e);
            }
        }

    }

    public class SchemeValidationContext
    {
        public SchemeValidationContext(Scheme s)
        {
            this.Scheme = s;
        }

        public Scheme Scheme { get; }
    }

    public class SchemeValidationException : Exception
    {
        public SchemeValidationException(string msg, Exception inner = null) : base(msg, inner) { }
        public string FullName { get; set; }
    }

    /// <summary>
    /// Base of the scheme item tree: each item wraps one type member, knows its parent and its
    /// scheme, and carries the data parsed from the member's attributes.
    /// </summary>
    public abstract class SchemeItem : iBegotten<SchemeItem>, iNamed, iDisplayable, iComposite<SchemeItem>, iValidable<SchemeValidationContext, SchemeValidationException>
    {
        #region static 
        /// <summary>
        /// Integer, real and enum members become leaves; bitfields and structs become containers
        /// that build their own children. A struct is tested for scheme first and switch second, so
        /// a struct marked as both becomes a SchemeSchemeItem. Any other meta type throws
        /// SchemeDSLException.
        /// </summary>
        public static SchemeItem make(Scheme scheme, iTypeProxy item, SchemeItem parent)
        {
            eMetaType mt = item.Type.MetaType;
            switch(mt)
            {
                case eMetaType.Integer:
                case eMetaType.Real:
                case eMetaType.Enum:
                    return new PrimitiveSchemeItem(scheme, item, parent);
                case eMetaType.Bitfield:
                    return new BitfieldSchemeItem(scheme, item, parent);

                case eMetaType.Struct :
                    iStructType st = item.Type as iStructType;
                    if (st.isScheme()) return new SchemeSchemeItem(scheme, item, parent);
                    if (st.isSchemeSwitch()) return new SwitchSchemeItem(scheme, item, parent);
                    return new StructSchemeItem(scheme, item, parent);

                default:
                    throw new SchemeDSLException(scheme,null, String.Format("Описание схемы данных не поддерживает элементы типа {0}", item.Type.MetaType));

            }
        }
        #endregion
        /// <summary>
        /// Leaves keep this shared empty list; container subclasses replace it in their
        /// constructors before adding children.
        /// </summary>
        private static readonly List<SchemeItem> empty_items = new List<SchemeItem>(1);
        protected eSchemeItemType item_type;
        protected List<SchemeItem> items = empty_items;

        private readonly List<ContextAction> context_actions = new List<ContextAction>();

        /// <summary>
        /// The conditions must exist before load runs, because load adds attribute conditions to
        /// them. This constructor runs before the subclass constructor body, so attributes are
        /// parsed before any children are created.
        /// </summary>
        public SchemeItem(Scheme scheme, iTypeProxy item, SchemeItem parent)
        {
            this.Scheme = scheme;
            Description = item;
            Parent = parent;
            Role = eWellknownSchemeRole.None;
            OptionalConditions = new Condition();
            CaseConditions = new Condition();
            load();
        }

        #region info
        public Scheme Scheme { get; }
        public iTypeProxy Description { get; }
        public SchemeItem Parent { get; internal set; }
        public SchemeItem getParent()
        {
            return this.Parent;
        }
        /// <summary>
        /// Keeps its default until validate sets it; SchemeSchemeItem is the exception, because its
        /// constructor sets it.
        /// </summary>
        public eSchemeItemType ItemType { get { return item_type; } }
        
        public IReadOnlyList<SchemeItem> Items { get {return items;} }

        public eWellknownSchemeRole Role { get; private set; }

        public Condition OptionalConditions { get; }
        public Condition CaseConditions { get; }

        public TypeRef PreciseType { get; private set; }

        public IReadOnlyList<ContextAction> ContextActions { get { return context_actions; } }
        #endregion
        #region Display 
        public string Name { get { return Description.Name; } }
        public string DisplayTitle { get { return Description.Title; } }
        public string DisplayDetails { get { return Description.Text; } }
        /// <summary>
        /// The scheme name followed by the item's path, built with '.' separators.
        /// </summary>
        public string FullName { get { return  String.Format("{0}.{1}", Scheme.Name, this.buildFullName('.'));
                }
         }
        
        #endregion

        /// <summary>
        /// 0 means the size is not fixed; containers treat a 0 from any child as making their own
        /// size not fixed.
        /// </summary>
        public virtual Int32 getBitLength()
        {
            return 0;
        }

        /// <summary>
        /// Tries each attribute against the role, type, context, optional and case readers in that
        /// order, and moves to the next attribute at the first match. An attribute that none of
        /// them matches is ignored. Without attributes, or without a type attribute, PreciseType
        /// comes from the member's declared type in the scheme's interface.
        /// </summary>
        void load()
        {
            if (Description.Attributes == null)
            {
                PreciseType = TypeRef.make(null, null, Description.Type, Scheme.InterfaceDescription, Scheme.Library.Library);
                return;
            }

            foreach (Tormeno.UDDB.Attribute a in Description.Attributes.Enumerate())
            {
                try
                {
                    bool matched = SchemeRoleAttr.tryApply(a, (role) =>
                  {
                      // A second role attribute on the same item is an error, not an override.
                      if (this.Role != eWellknownSchemeRole.None) throw new SchemeDSLException(string.Format("Найдено несколько атрибутов #{0} у одного элемента схемы.", SchemeRoleAttr.cName));
                      Role = role;
                  });
                    if (matched) continue;

                    matched = SchemeTypeAttr.tryApply(a, (type_name, vid) =>
                     {
                         // Likewise, only one type attribute is allowed per item.
                         if (PreciseType != null) throw new SchemeDSLException(string.Format("Найдено несколько атрибутов #{0} у одного элемента схемы.", SchemeTypeAttr.cName));
                         this.PreciseType = TypeRef.make(type_name, vid, Description.Type, Scheme.InterfaceDescription, Scheme.Library.Library);

                     });
                    if (matched) continue;

                    matched = SchemeContextAttr.tryApply(a, (action) =>
                   {
                       if (action == null) throw new ArgumentNullException("action");
                       // Site is set before the action is stored, because PushAction.validate
                       // reads the site's name.
                       action.Site = this;
                       context_actions.Add(action);
                   });
                    if (matched) continue;

                    // Each optional attribute becomes its own OR-branch with its comparisons
                    // ANDed: two attributes ["a==1","b==2"] and ["c!=0"] give branches [[a==1,
                    // b==2], [c!=0]].
                    matched = SchemeOptionalAttr.tryApply(a, (condition_list) =>
                    {
                        OptionalConditions.addBranch();
                        foreach (string s in condition_list)
                        {
                            OptionalConditions.addComparisonToLastBranch(Comparison.parse(s));
                        }
                    });
                    if (matched) continue;

                    // Case attributes build CaseConditions the same way.
                    SchemeCaseAttr.tryApply(a, (condition_list) =>
                    {
                        CaseConditions.addBranch();
                        foreach (string s in condition_list)
                        {
                            CaseConditions.addComparisonToLastBranch(Comparison.parse(s));
                        }
                    });

                }catch(SchemeDSLException e)
                {
                    // DSL errors are tagged with this item and its scheme and rethrown. Any other
                    // failure is wrapped in a SchemeDSLException carrying the attribute text.
                    // Either way, the item's construction fails.
                    e.Scheme = this.Scheme;
                    e.Item = this;
                    throw;
                }catch(Exception e)
                {
                    throw new SchemeDSLException(string.Format("Исключение при разборе атрибута {0}", a.ToString()), e) { Scheme = this.Scheme, Item = this };
                }
            }
            if (PreciseType == null)
            {
                PreciseType = TypeRef.make(null, null, Description.Type, Scheme.InterfaceDescription, Scheme.Library.Library);
            }
        }

        /// <summary>
        /// An item with no optional and no case conditions is Static, otherwise Optional.
        /// Subclasses call this first and may overwrite the kind.
        /// </summary>
        public virtual void validate(SchemeValidationContext context, iExceptionLog<SchemeValidationException> dst)
        {
            item_type = OptionalConditions.Empty && CaseConditions.Empty ? eSchemeItemType.Static : eSchemeItemType.Optional;
        }
    }

    public class PrimitiveSchemeItem : SchemeItem
    {
        public PrimitiveSchemeItem(Scheme scheme, iTypeProxy item, SchemeItem parent) : base(scheme, item, parent)
        {
        }
        public override void validate(SchemeValidationContext context, iExceptionLog<SchemeValidationException> dst)
        {
            base.validate(context, dst);
        }

        /// <summary>
        /// Conditional items report 0. Sizes are in bytes and multiplied by 8, so a 4-byte integer
        /// gives 32, and an enum takes the size of its underlying type.
        /// </summary>
        public override Int32 getBitLength()
        {
            Int32 result = 0;
            if (OptionalConditions.Empty ==false || CaseConditions.Empty == false) return 0;
            switch(Description.Type.MetaType)
            {
                case eMetaType.Integer:
                    result = (Description.Type as IntegerType).Size*8;
                    break;
                case eMetaType.Real:
                    result = ((Description.Type as RealType)).Size * 8;
                    break;
                case eMetaType.Enum:
                    result = (Description.Type as EnumType).UnderlayingType.Size * 8;
                    break;
            }

            return result;
        }
    }

    public class BitfieldSchemeItem : SchemeItem
    {
        public BitfieldSchemeItem(Scheme scheme, iTypeProxy item, SchemeItem parent) : base(scheme, item, parent)
        {
            items = new List<SchemeItem>();
            load();
        }
        /// <summary>
        /// Private to this class; called from the constructor after the base constructor has
        /// already parsed this item's attributes.
        /// </summary>
        void load()
        {
            iBitfieldType bt = this.Description.Type as iBitfieldType;

            foreach (iTypeProxy i in bt.Items)
            {
                SchemeItem s = SchemeItem.make(Scheme, i, this);
                items.Add(s);
            }
        }
        /// <summary>
        /// Child failures are logged rather than rethrown, so one bad child does not hide the
        /// others. A SchemeValidationException without a FullName gets this item's path; other
        /// exceptions are wrapped with it.
        /// </summary>
        public override void validate(SchemeValidationContext context, iExceptionLog<SchemeValidationException> dst)
        {
            base.validate(context, dst);

            foreach (SchemeItem i in items)
            {
                try
                {
                    i.validate(context, dst);
                }
                catch (SchemeValidationException e)
                {
                    if (e.FullName == null) e.FullName = this.buildFullName<SchemeItem>('.');
                    dst.addException(e);
                }
                catch (Exception e)
                {
                    dst.addException(new SchemeValidationException("Исключение при валидации StructSchemeItem ", e) { FullName = this.buildFullName<SchemeItem>('.') });
                }
            }
        }

        public override Int32 getBitLength()
        {
            if (OptionalConditions.Empty == false || CaseConditions.Empty == false) return 0;

            // The width is the underlying integer type's byte size times 8, so 2 bytes gives 16,
            // whatever the members are.
            return (Description.Type as BitfieldType).UnderlayingType.Size * 8;
        }
    }

    public class StructSchemeItem : SchemeItem
    {
        public StructSchemeItem(Scheme scheme, iTypeProxy item, SchemeItem parent) : base(scheme, item, parent)
        {
            items = new List<SchemeItem>();
            load();
        }
        void load()
        {
            iStructType st = this.Description.Type as iStructType;

            foreach (iTypeProxy i in st.Items)
            {
                SchemeItem s = SchemeItem.make(Scheme, i, this);
                items.Add(s);
            }
        }
        public override void validate(SchemeValidationContext context, iExceptionLog<SchemeValidationException> dst)
        {
            base.validate(context, dst);

            foreach (SchemeItem i in items)
            {
                try
                {
                    i.validate(context, dst);
                }
                catch (SchemeValidationException e)
                {
                    if (e.FullName == null) e.FullName = this.buildFullName<SchemeItem>('.');
                    dst.addException(e);
                }
                catch (Exception e)
                {
                    dst.addException(new SchemeValidationException("Исключение при валидации StructSchemeItem ", e) { FullName = this.buildFullName<SchemeItem>('.')});
                }
            }
        }

        /// <summary>
        /// Sums the children's bits and returns 0 as soon as any child reports 0. An int16 followed
        /// by an int32 gives 16 + 32 = 48, but an optional child makes the whole struct 0.
        /// </summary>
        public override Int32 getBitLength()
        {
            if (OptionalConditions.Empty == false || CaseConditions.Empty == false) return 0;

            int result = 0;

            foreach(SchemeItem i in items)
            {
                int l = i.getBitLength();
                if (l == 0) return 0;
                result += l;
            }

            return result;
        }
    }
    /// <summary>
    /// getBitLength is not overridden, so a switch reports 0, and so does any struct that contains
    /// it.
    /// </summary>
    public class SwitchSchemeItem : SchemeItem, iBegotten<SchemeItem>
    {
        public SwitchSchemeItem(Scheme scheme, iTypeProxy item, SchemeItem parent) : base(scheme, item, parent)
        {
            items = new List<SchemeItem>();
            load();
        }
        void load()
        {
            iStructType st = Description.Type as iStructType;

            foreach (iTypeProxy i in st.Items)
            {
                SchemeItem s = SchemeItem.make(Scheme, i, this);
                items.Add(s);
            }
        }
        /// <summary>
        /// The kind is forced to Branch after the base sets Static or Optional; children are
        /// validated and logged as in the other containers.
        /// </summary>
        public override void validate(SchemeValidationContext context, iExceptionLog<SchemeValidationException> dst)
        {
            base.validate(context, dst);
            item_type = eSchemeItemType.Branch;
            foreach (SchemeItem i in items)
            {
                try
                {
                    i.validate(context, dst);
                }
                catch (SchemeValidationException e)
                {
                    if (e.FullName == null) e.FullName = this.buildFullName<SchemeItem>('.');
                    dst.addException(e);
                }
                catch (Exception e)
                {
                    dst.addException(new SchemeValidationException("Исключение при валидации SwitchSchemeItem ", e) { FullName = this.buildFullName<SchemeItem>('.') });
                }
            }
        }


    }

    public class SchemeSchemeItem : SchemeItem
    {
        /// <summary>
        /// Builds no children; the item starts with kind Scheme.
        /// </summary>
        public SchemeSchemeItem(Scheme scheme, iTypeProxy item, SchemeItem parent) : base(scheme, item, parent)
        {
            item_type = eSchemeItemType.Scheme;
        }
    }

    /// <summary>
    /// Reference to a type by interface ID and name; the VID is either a number or unevaluated
    /// expression text.
    /// </summary>
    public class TypeRef
    {
        /// <summary>
        /// An empty VID text takes the default interface's VID, numeric text is parsed, and
        /// anything else is kept as an expression. The name may be "Type", "Interface.Type" or
        /// "Device.Interface.Type"; more parts throw. Example: "Dev.Ifc.Speed" with no VID text
        /// finds device Dev and takes its VID, then finds Ifc in it, checks that Speed exists and
        /// yields Speed in Ifc.
        /// </summary>
        public static TypeRef make(string type_full_name, string vid_expression, iType default_type, iInterface default_interface, iDeviceLibrary dlib)
        {
            string name = null;
            int iid = -1;
            int vid = -1;
            bool vid_is_expression = false;

            if (string.IsNullOrEmpty(vid_expression))
            {
                vid = default_interface.VID;
            }
            else
            {
                int vid_value;
                if (Int32.TryParse(vid_expression, out vid_value))
                {
                    vid = vid_value;
                }
                else vid_is_expression = true;
            }
            if (string.IsNullOrEmpty(type_full_name))
            {
                type_full_name = default_type.Name;
            }

            string[] parts = type_full_name.Split('.');

            if (parts.Length == 1)
            {
                name = parts[0];
                iid = default_interface.ID;
            }
            else if (parts.Length == 2)
            {
                name = parts[1];
                // When the VID is an expression, vid is still -1 here, so the interface is looked
                // up with 0.
                iInterface ifc = dlib.getInterface(vid == -1 ? 0 : vid, parts[0]);
                if (ifc == null) throw new Exception(string.Format("Ошибка при разборе имени типа '{0}'. Неизвестный интерфейс '{1}'", type_full_name, parts[0]));
                iid = ifc.ID;
            }
            else if (parts.Length == 3)
            {
                iDevice device = dlib.getDevice(parts[0]);
                if (device == null)
                    throw new Exception(string.Format("Ошибка при разборе имени типа '{0}'. Неизвестное устройство '{1}'", type_full_name, parts[0]));
                // The device's VID replaces the default only when no VID text was given; an
                // explicit VID is kept.
                if (string.IsNullOrEmpty(vid_expression))
                {
                    vid = device.VID;
                }
                iInterface ifc = device.getInterface(parts[1]);
                if (ifc == null)
                    throw new Exception(string.Format("Ошибка при разборе имени типа '{0}'. Неизвестный интерфейс '{1}'", type_full_name, parts[1]));
                
                iid = ifc.ID;
                if (ifc.Types.getItem(parts[2]) == null) throw new Exception(string.Format("Ошибка при разборе имени типа '{0}'. Неизвестный тип '{1}'", type_full_name, parts[2]));

                name = parts[2];
            }
            else
            {
                throw new Exception(string.Format("Ошибка при разборе имени типа '{0}'", type_full_name));
            }

            // A numeric VID gives a static reference; otherwise Vid stays null and IsStatic is
            // false.
            if (vid_is_expression == false) return new TypeRef(name, iid, vid);
            return new TypeRef(name, iid, vid_expression);
        }
        public TypeRef(string type_name, int interface_id, int vid)
        {
            TypeName = type_name;
            InterfaceID = interface_id;
            Vid = vid;
        }
        public TypeRef(string type_name, int interface_id, string vid_expression)
        {
            TypeName = type_name;
            InterfaceID = interface_id;
            VidExpression = vid_expression;
        }
        public string TypeName { get; }
        public int InterfaceID { get; }
        public int? Vid { get; }

        public string VidExpression { get; }

        public bool IsStatic { get { return Vid.HasValue; } }

        public override string ToString()
        {
            // For example "5.2.Speed" for VID 5, or "$(expr).2.Speed" when the VID is an
            // expression.
            return string.Format("{0}.{1}.{2}", Vid.HasValue ? Vid.Value.ToString() : string.Format("$({0})", VidExpression), InterfaceID, TypeName);
        }
    }
}
