/*
 * Builds descriptions of services and of the actions each service offers from enumeration items,
 * and creates action objects from them. ServiceActionAttribute.tryLoad reads an enum type's
 * GlobalAction attribute to get the name of the service that the type's items bind to. A
 * GlobalServiceDescription wraps one enum item and keeps a table of GlobalActionDescription
 * objects keyed by ID, filled through addAction. Each action description wraps its own enum item
 * and an argument declaration, and instantiate turns it into a GlobalAction whose Args are built
 * from that declaration. Broken rules are reported as GlobalActionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Attribute;

namespace Tormeno.Net.Desc.Profile
{
    public class GlobalActionException : Exception
    {
        public GlobalActionException(string msg, Exception innerException = null) : base(msg, innerException) { }
    }

    /// <summary>
    /// Тип перечисления закреплённый за сервисом. Указывает имя сервиса к которому следует привязаться.
    /// </summary>
    public class ServiceActionAttribute : iAttribute
    {
        /// <summary>
        /// The attribute is looked up under this name in the enum type's attribute list, and Name
        /// returns it as well.
        /// </summary>
        const string cName = "GlobalAction";

        /// <summary>
        /// Загрузить атрибут из описателя. Вернуть false если атрибут отсутствует
        /// </summary>
        public static bool tryLoad(EnumType t, out ServiceActionAttribute result) {
            // A missing attribute gives false with result left null; a present one must carry
            // exactly one argument, the service name, or a GlobalActionException is thrown instead
            // of returning.
            result = null;
            var a = t.Attributes[cName];
            if (a == null)
                return false;
            if (a.ArgsCount != 1)
                throw new GlobalActionException("Атрибут #ServiceAction принимает один аргумент - имя глобального сервиса");
            string name = a.getArg(0).Value;
            result = new ServiceActionAttribute(t, name);
            return true;
        }
        public ServiceActionAttribute(EnumType type, string service_name) {
            Type = type;
            BindedServiceName = service_name;
        }
        public string Prefix { get; }
        public string Name { get { return cName; } }
        public EnumType Type { get; private set; }
        /// <summary>
        /// Имя сервиса к которму привязаны действия включённые в описанное перечисление
        /// </summary>
        public string BindedServiceName { get; private set; }
    }

    /// <summary>
    /// Описатель глобального действия.
    /// </summary>
    public class GlobalActionDescription
    {
        public GlobalActionDescription(GlobalServiceDescription service, EnumTypeItem action, ArgumentsDeclaration args, bool hidden)
        {
            Service = service;
            Description = action;
            // A null declaration is replaced by an empty one, so instantiate and GlobalAction can
            // use ArgsDecl without a null check.
            ArgsDecl = args ?? new ArgumentsDeclaration();
            Hidden = hidden;
        }

        /// <summary>
        /// These read through to the enum item on every call; ID is the item's Value cast to int,
        /// and it is also the key in the owning service's action table.
        /// </summary>
        public int ID { get { return (int)Description.Value; } }
        public string Name { get { return Description.Name; } }
        public string Title { get { return Description.Title; } }
        public string Text { get { return Description.Text; } }

        public GlobalServiceDescription Service { get; private set; }
        public EnumTypeItem Description { get; private set; }
        public ArgumentsDeclaration ArgsDecl { get; private set; }
        public bool Hidden { get; private set; }

        public iGlobalAction instantiate() {
            return new GlobalAction(this);
        }

        public override string ToString() { return $"GlobalAction {Name} ID:{ID}"; }
    }

    /// <summary>
    /// Описатель сервиса.
    /// </summary>
    public class GlobalServiceDescription
    {
        public GlobalServiceDescription(GlobalActionLibrary lib, EnumTypeItem service)
        {
            Library = lib;
            Description = service;
        }

        public GlobalActionLibrary Library { get; private set; }

        /// <summary>
        /// Получить описатель. Закреплённый за этим сервисом
        /// </summary>
        public EnumTypeItem Description { get; private set; }

        public int ID { get { return (int)Description.Value; } }
        public string Name { get { return Description.Name; } }
        public string Title { get { return Description.Title; } }
        public string Text { get { return Description.Text; } }

        /// <summary>
        /// Keyed by action ID; names are not checked for uniqueness, so getAction(string) returns
        /// whichever matching action the dictionary enumerates first.
        /// </summary>
        Dictionary<int, GlobalActionDescription> actions = new Dictionary<int, GlobalActionDescription>();

        public GlobalActionDescription getAction(string name) {
            return actions.Values.FirstOrDefault(it => it.Name == name);
        }

        /// <summary>
        /// Returns null when no action has this ID.
        /// </summary>
        public GlobalActionDescription getAction(int id) {
            GlobalActionDescription exist = null;
            actions.TryGetValue(id, out exist);
            return exist;
        }

        public IEnumerable<GlobalActionDescription> Actions { get { return actions.Values; } }

        public void addAction(GlobalActionDescription act) {
            if (act == null)
                throw new ArgumentNullException("act");
            // A second action with an existing ID is rejected instead of overwriting the first,
            // e.g. two enum items both valued 3 fail on the second add.
            if (actions.ContainsKey(act.ID))
                throw new GlobalActionException($"Ошибка при добавлении GlobalAction:{act}. Сервис {Name} уже содержит элемент с ID:{act.ID}.");
            actions.Add(act.ID, act);
        }

        public override string ToString() { return $"GlobalService {Name} ID:{ID}"; }
    }

    /// <summary>
    /// Глобальное действие
    /// </summary>
    public class GlobalAction : iGlobalAction
    {
        public GlobalAction(GlobalActionDescription type) {
            Description = type;
            // Arguments are built from the description's declaration when the action is created.
            Args = type.ArgsDecl.instantiate();
        }
        public GlobalActionDescription Description { get; }
        public Tuple Args { get; }

        public override string ToString() {
            // Produces the full name, followed, when Args exists, by name:value pairs, e.g.
            // arguments a=1 and b=2 give the full name then (a:1,b:2).
            StringBuilder buff = new StringBuilder();
            buff.Append(this.getFullName());
            if (Args != null) {
                buff.Append('(');
                for (int i = 0; i < Args.ItemsCount; i++) {
                    var arg = Args.getItem(i);
                    buff.Append(arg.Name);
                    buff.Append(':');
                    buff.Append(arg.Value.ToString());
                    if (i < Args.ItemsCount - 1)
                        buff.Append(',');
                }
                buff.Append(')');
            }
            return buff.ToString();
        }
    }
}
