namespace TELSAVEL.DM.DMS // dm.model
{
    using System;
    using System.Linq;
    using Tormeno.Net;
    using Tormeno.Net.Desc;
    using Tormeno.Net.Libs;
    using Tormeno.Net.Service.DM;
    using Tormeno.Net.Service.Diag.Server;

    /// <summary>
    /// Структура непрямого индификатора объекта или канала
    /// </summary>
    public struct Handle
    {
        /// <summary>
        /// Конструирует объект из числового представления
        /// </summary>
        /// <param name="v"></param>
        public Handle(int v)
        { Value = v; }

        /// <summary>
        /// Конструктор объекта на основании instance
        /// </summary>
        /// <param name="v"></param>
        public Handle(Instance v) : this((int)(v as BitfieldInstance).BitfieldValue)
        { }

        /// <summary>
        /// Непрямое значение идентифкатора
        /// </summary>
        public int Value { get; }

        /// <summary>
        /// Признат непрямого адреса
        /// </summary>
        public bool IsObject => (Value & 0xF) != 0xF;

        /// <summary>
        /// Признак непрямого адреса группы
        /// </summary>
        public bool IsGroup => (Value & 0xF) == 0xF;

        /// <summary>
        /// Возвращает номер непрямого адреса объекта в группе
        /// </summary>
        public int ObjectID => Value & 0xF;

        /// <summary>
        /// Возвращает номер непрямого адреса группы
        /// </summary>
        public int GroupID => (Value >> 4) & 7;

        /// <summary>
        /// Устанавливает значение на непрямое обознаечениее группы
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public static Handle makeGroup(int group)
        {
            // Group handle: group number in bits 4 and up, low nibble all ones. Example: group 2
            // gives (2 << 4) | 0xF = 0x2F, named "C".
            return new Handle((group << 4) | 0xF);
        }

        /// <summary>
        /// Создает непрямой адрес объекта на основании номера группы и объекта в группе
        /// </summary>
        /// <param name="group"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Handle makeObject(int group, int obj)
        {
            // Object number is masked to 4 bits; 15 would collide with the group marker, so
            // callers keep it in 0..14 (the model uses 0..7). Group 1, object 3 gives 0x13, named
            // "B4".
            return new Handle((group << 4) | (obj & 0xF));
        }

        /// <summary>
        /// Создает выидентификатор на основании строкового представления
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Handle make(string name)
        {
            // Only one-letter group names ("A") or letter plus digit ("A1") are accepted; longer
            // or empty names throw.
            if (string.IsNullOrEmpty(name) || name.Length > 2)
            {
                throw new ArgumentException("Нестандартный формат имени", "name");
            }
            string _name = name.ToUpper();
            if (_name.Length == 1)
            {
                // One letter means a group: 'B' gives (1 << 4) | 0xF = 0x1F.
                return new Handle(((_name[0] - 'A') << 4) | 0xF);
            }
            else
            {
                // The digit is 1-based in the name and 0-based in the handle: "C5" gives (2 << 4)
                // | 4 = 0x24. "A0" would give -1 & 0xF = 0xF and so read back as group A.
                return new Handle(((_name[0] - 'A') << 4) | ((_name[1] - '0' - 1) & 0xF));
            }
        }

        /// <summary>
        /// Значение в строковом формате
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// На основании непрямого идентификатора вычисляет имя группы (A, B и т.п.)
        /// </summary>
        public string GroupName => ((char)('A' + GroupID)).ToString();

        /// <summary>
        /// На основании непрямого идентификтаора ворвращает строковое представление в привычном формате (A, A1, B5...)
        /// </summary>
        public string Name => IsGroup ? GroupName : string.Format("{0}{1}", GroupName, ObjectID + 1);
    }

    /// <summary>
    /// Класс эленмента DM-модели
    /// </summary>
    public abstract class Node : iUnique, iNamed
    {
        /// <summary>
        /// Обновляет состояния объекта модели
        /// </summary>
        /// <param name="msg"></param>
        public abstract void update(Message msg = null);

        /// <summary>
        /// Конструирует новый объект модели
        /// </summary>
        /// <param name="name">Имя объекта модели, как оно указано в конфигурации DM</param>
        /// <param name="id">Порядковый номер объекта в DM-модели</param>
        /// <param name="c">Диагностика, которая должна представлять состояние объекта</param>
        public Node(string name, int id, Cause c)
        {
            Name = name;
            ID = id;
            Cause = c;

            // Each node starts enabled and in Error until its first update reports a real rating;
            // init disables every group-channel cause first, so only the causes bound here become
            // enabled.
            Cause.Disabled = false;
            Cause.State = Tormeno.Net.Service.Diag.eCauseState.Alarm;
        }

        /// <summary>
        /// Порядковый номер объекта в DM-модели
        /// </summary>
        public int ID { get; }

        /// <summary>
        /// Имя объекта модели, как оно указано в конфигурации DM
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Диагностика, которая отображает состояние объекта модели
        /// </summary>
        public Cause Cause { get; }
    }

    /// <summary>
    /// Класс оборудования DM-модели
    /// </summary>
    public class Object : Node
    {
        /// <summary>
        /// Конструирует новый DM-объект
        /// </summary>
        /// <param name="d">Объект DM-конфигурации соответствующий оборудованию компоратора НАК</param>
        /// <param name="id">Порядковый номер объекта в DM-модели</param>
        /// <param name="g">Группа DM-модели, к которой относитсяв объект</param>
        /// <param name="c">Диагностика, которая должна отображать состояние объекта</param>
        public Object(Tormeno.Net.Service.DM.Device d, int id, Group g, Cause c) : base(d.Name, id, c)
        {
            Device = d;
            Group = g;
        }

        /// <summary>
        /// Объект DM-конфигурации соответствующий оборудованию компоратора НАК
        /// </summary>
        public Tormeno.Net.Service.DM.Device Device { get; }

        /// <summary>
        /// Группа DM-модели, к которой относится объект
        /// </summary>
        public Group Group { get; }

        /// <summary>
        /// Обновляет состояние объекта модели на основании DM-конфигурации
        /// </summary>
        public override void update(Message msg = null)
        {
            // The argument type of the cause must be a bitfield; otherwise the cast yields null
            // and the assignment throws.
            BitfieldInstance b = Cause.Description.ArgType.instantiate() as BitfieldInstance;
            b.BitfieldValue = getArg();
            Cause.change(Device.IntegralRating.asCauseState(), b, false);
        }

        /// <summary>
        /// Вычисляет аргумент диагностики на основании состояния DM-конфигурации
        /// </summary>
        /// <returns></returns>
        private long getArg()
        {
            BitStream data = new BitStream();
            // Field order and widths form the argument layout that the diagnostic description
            // decodes; changing either shifts every later field. The widths add up to 57 bits.
            data.push((int)Device.ComplexRating.DMRating.Value, 2);
            data.push((int)Device.ComplexState.Value.Value, 3);
            // Only bit 1 of the mode value is kept, as a single bit.
            data.push((int)Device.Mode.Value.Value >> 1, 1);
            data.push((int)Device.Link.Value.Value, 2);
            data.push((int)Device.Kit1.Value.Value, 2);
            data.push((int)Device.Kit1.KitState.Value.Value, 2);
            data.push((int)Device.Kit2.Value.Value, 2);
            data.push((int)Device.Kit2.KitState.Value.Value, 2);
            data.push(Device.device_missed_trouble.Active ? 1 : 0, 1);
            data.push(Device.device_type_missmatch_trouble.Active ? 1 : 0, 1);
            data.push(Device.Enviroment.missed_enviroment_controller_trouble.Active ? 1 : 0, 1);
            // A bool pushed into a 2-bit field, so the value is only ever 0 or 1.
            data.push(Device.Enviroment.Valid ? 1 : 0, 2);
            data.push((int)Device.Enviroment.SmokeSensorFail.DMRating.Value, 2);
            data.push((int)Device.Enviroment.MovementSensorFail.DMRating.Value, 2);
            data.push((int)Device.Enviroment.AC1Fail.DMRating.Value, 2);
            data.push((int)Device.Enviroment.AC2Fail.DMRating.Value, 2);
            data.push((int)Device.Enviroment.asLightRating(), 2);
            data.push((int)Device.Enviroment.TempSensor.DMRating.Value, 2);
            // Temperature is given 8 bits; values outside that range would not fit the field.
            data.push((int)Device.Enviroment.TempSensor.Value, 8);
            data.push((int)Device.Supply1.ACFail.DMRating.Value, 2);
            data.push((int)Device.Supply1.s24V.DMRating.Value, 2);
            data.push((int)Device.Supply1.BatteryLow.DMRating.Value, 2);
            data.push((int)Device.Supply1.DCLow.DMRating.Value, 2);
            data.push((int)Device.Supply2.ACFail.DMRating.Value, 2);
            data.push((int)Device.Supply2.s24V.DMRating.Value, 2);
            data.push((int)Device.Supply2.BatteryLow.DMRating.Value, 2);
            data.push((int)Device.Supply2.DCLow.DMRating.Value, 2);

            return (long)data.Value;
        }

        /// <summary>
        /// Выводит в аргумент prn дианостическую информацию об объекте DM-модели
        /// </summary>
        /// <param name="prn"></param>
        public void traceState(iPrinter prn)
        {
            prn.writeLine("IntegralRating: " + Device.IntegralRating.Value);
            prn.writeLine("ComplexRating: " + Device.ComplexRating.DMRating.Value);
            prn.writeLine("ComplexState: " + Device.ComplexState.Value.Value);
            prn.writeLine("Mode: " + Device.Mode.Value.Value);
            prn.writeLine("Link: " + Device.Link.Value.Value);
            prn.writeLine("Kit1 rating: " + Device.Kit1.Value.Value);
            prn.writeLine("Kit1 state: " + Device.Kit1.KitState.Value.Value);
            prn.writeLine("Kit2 rating: " + Device.Kit2.Value.Value);
            prn.writeLine("Kit2 state: " + Device.Kit2.KitState.Value.Value);

            if (Device.device_missed_trouble.Active)
            {
                prn.writeLine("Device missed");
            }

            if (Device.device_type_missmatch_trouble.Active)
            {
                prn.writeLine("Device type missmatch");
            }

            if (Device.Enviroment.missed_enviroment_controller_trouble.Active)
            {
                prn.writeLine("Env. controller missed");
            }

            // Sensor readings are printed only while the environment data is valid; trouble flags
            // are printed either way.
            if (Device.Enviroment.Valid)
            {
                prn.writeLine("Env. SmokeSensor: " + Device.Enviroment.SmokeSensorFail.DMRating.Value);
                prn.writeLine("Env. MoveSensor: " + Device.Enviroment.MovementSensorFail.DMRating.Value);
                prn.writeLine("Env. AC1 Fail: " + Device.Enviroment.AC1Fail.DMRating.Value);
                prn.writeLine("Env. AC2 Fail: " + Device.Enviroment.AC2Fail.DMRating.Value);
                prn.writeLine("Env. Light rating: " + Device.Enviroment.asLightRating());
                prn.writeLine("Env. TempSensor: " + Device.Enviroment.TempSensor.DMRating.Value);
            }
        }
    }

    /// <summary>
    /// Клаасс группы объектов, определененной конфигурацией DM
    /// </summary>
    public class Group : Node
    {
        /// <summary>
        /// Конструирует новый объект группы Model на основании компоновки DM-модели
        /// </summary>
        /// <param name="g">Группа DM-модели</param>
        /// <param name="id">Порядковый номер группы в model</param>
        /// <param name="c">Диагностика, которая должна отображать состояние группы</param>
        public Group(Tormeno.Net.Service.DM.Group g, int id, Cause c) : base(g.Name, id, c)
        {
            DMGroup = g;
        }

        /// <summary>
        /// DM-группа, которая соответствует модели
        /// </summary>
        public Tormeno.Net.Service.DM.Group DMGroup { get; }

        /// <summary>
        /// Признак, что группа является активной
        /// </summary>
        public bool Active
        {
            get
            {
                // Without a group controller the group counts as active if any of its devices is
                // active; with one, only the group the controller picked is active.
                if (DMGroup.GroupController == null)
                {
                    return DMGroup.HasActiveDevice;
                }
                else
                {
                    return DMGroup.GroupController.ActiveGroup == DMGroup;
                }
            }
        }

        /// <summary>
        /// Интегральный ранг группы
        /// </summary>
        public DMRating IntegralRating => DMGroup.IntegralRating.asDMRank();

        public override void update(Message msg = null)
        {
            BitfieldInstance b = Cause.Description.ArgType.instantiate() as BitfieldInstance;
            b.BitfieldValue = getArg();
            if (Cause.change(DMGroup.IntegralRating.asCauseState(), b, false))
            {
                // Logged only when change reports that the cause actually changed.
                System.Console.WriteLine(string.Format("Group{0} updated", Name));
            }
        }

        private int getArg()
        {
            BitStream data = new BitStream();
            if (DMGroup.GroupController == null)
            {
                // Without a controller the layout is kept the same width: startup timer 0, active
                // flag, status 0, and both flags set to 1.
                data.push(0, 8);
                data.push(DMGroup.HasActiveDevice ? 1 : 0, 1);
                data.push(0, 2);
                data.push(1, 1);
                data.push(1, 1);

            }
            else
            {
                bool cd, ao;

                eControlStatus r = DMGroup.GroupController.getControlStatus(DMGroup, out cd, out ao);
                // The startup timer is clamped to -100..100 before being packed into 8 bits.
                data.push(DMGroup.GroupController.StartupTimer.clamp(-100, 100), 8);
                data.push(DMGroup.GroupController.ActiveGroup == DMGroup ? 1 : 0, 1);
                data.push((int)r, 2);
                data.push(cd ? 1 : 0, 1);
                data.push(ao ? 1 : 0, 1);
            }          
            // The unexpected-activity bit is always the last field, in both branches.
            data.push(DMGroup.UnexpectedActivity.Value ? 1 : 0, 1);

            return (int)data.Value;
        }
    }

    /// <summary>
    /// Клас функций преобразования DM-конфигурации в Model
    /// </summary>
    public static class ModelExtension
    {
        /// <summary>
        /// Вычисляет состояние диагностики на основании DM-ранга
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Tormeno.Net.Service.Diag.eCauseState asCauseState(this DMRating r)
        {
            switch (r.Value)
            {
                case DMRating.eDMRating.Norm: return Tormeno.Net.Service.Diag.eCauseState.Ok;
                case DMRating.eDMRating.Warn: return Tormeno.Net.Service.Diag.eCauseState.Warning;
                case DMRating.eDMRating.Alarm: return Tormeno.Net.Service.Diag.eCauseState.Alarm;
                case DMRating.eDMRating.Unknown: return Tormeno.Net.Service.Diag.eCauseState.Alarm;
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Вычисляет состояние диагностики на основании ранга 
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static Tormeno.Net.Service.Diag.eCauseState asCauseState(this Rating r)
        {
            switch (r.Value)
            {
                case Rating.eRating.Ok: return Tormeno.Net.Service.Diag.eCauseState.Ok;
                case Rating.eRating.Warn: return Tormeno.Net.Service.Diag.eCauseState.Warning;
                case Rating.eRating.Fail: return Tormeno.Net.Service.Diag.eCauseState.Alarm;
                case Rating.eRating.Alarm: return Tormeno.Net.Service.Diag.eCauseState.Alarm;
                case Rating.eRating.Unknown: return Tormeno.Net.Service.Diag.eCauseState.Alarm;
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Вычисляет LightRating для DM-конфигурации
        /// </summary>
        /// <param name="env"></param>
        /// <returns></returns>
        public static eLightRating asLightRating(this Enviroment env)
        {
            // Any rating other than Norm, Error and Invalid included, is shown as Warn; a disabled
            // light barrier gives Disabled whatever its rating.
            return env.LightBarrierEnable.Value ?
                (env.LightBarrierFailed.DMRating.Value == DMRating.eDMRating.Norm ? eLightRating.Norm :
                (env.LightBarrierFailed.DMRating.Value == DMRating.eDMRating.Warn ? eLightRating.Warn :
                    eLightRating.Warn)) : eLightRating.Disabled;
        }

        /// <summary>
        /// На основании DM-конфигурации вычисляет Handle объекта модели, соответствующтег объекту DM-конфигурации
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static Handle getHandle(this iNode n)
        {
            // Walks up the parent chain to the first node tagged with a model node; init tags only
            // DM groups and devices.
            while(n.Tag==null)
            { // Пробегаем по дереву вверх пока не дойдем до DM-объекта соответствующего Model-объекту
                n = n.Parent;
                if (n == null)
                {
                    throw new Exception("Не найден элемент Model.Node");
                }
            }
            return (n.Tag as Node).getHandle();
        }

        /// <summary>
        /// На основании DM-объекта возвращает Handle объекта модели
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static Handle getHandle(this Object n)
        {
            return Handle.makeObject(n.Group.ID, n.ID);
        }

        /// <summary>
        /// На основании группы модели возвращает Handle объекта модели
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static Handle getHandle(this Group n)
        {
            return Handle.makeGroup(n.ID);
        }

        /// <summary>
        /// Возвращает Handle на основании объекта модели
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static Handle getHandle(this Node n)
        {
            // Any node that is not an Object is handled as a Group; another Node subclass would
            // reach getHandle(Group) as null and throw.
            return (n is Object) ?  getHandle(n as Object) : getHandle(n as Group);
        }
    }

    /// <summary>
    /// Класс модели устройстав ДМС-НАК, на основании которой строятся процедуры диагностики модуля ДМС
    /// </summary>
    public class Model : iSyncObject
    {
        /// <summary>
        /// Количество DM-групп
        /// </summary>
        public const int cGroupCount = 6;

        /// <summary>
        /// Количество объектов в группе
        /// </summary>
        public const int cObjectInGroupCount = 8;
        Group[] groups = new Group[cGroupCount];
        /// <summary>
        /// Second dimension is cObjectInGroupCount.
        /// </summary>
        Object[,] objects = new Object[cGroupCount, cObjectInGroupCount];
        DelayTimer timer1s = new DelayTimer();

        /// <summary>
        /// Конструирует новую DM-модель
        /// </summary>
        /// <param name="svc">Объект запущеного сервиса настроек</param>
        /// <param name="diag">Сервер диагностических данных</param>
        public Model(DMService svc, DiagServer diag)
        {
            Service = svc;
            DiagServer = diag;

            init();
            // The first update comes 1 s after start; later ones every 2 s.
            timer1s.charge(1000);
        }

        /// <summary>
        /// Объект запущеного сервиса настроек
        /// </summary>
        public DMService Service { get; }

        /// <summary>
        /// Сервер диагностических данных
        /// </summary>
        public DiagServer DiagServer { get; }

        /// <summary>
        /// Коллекция групп DM-модели
        /// </summary>
        public System.Collections.Generic.IEnumerable<Group> Groups
        {
            get
            {
                foreach (Group g in groups)
                {
                    if (g != null)
                    {
                        yield return g;
                    }
                }
            }
        }

        /// <summary>
        /// Колекция объектов DM-модели
        /// </summary>
        public System.Collections.Generic.IEnumerable<Object> Objects
        {
            get
            {
                foreach (Object o in objects)
                {
                    if (o != null)
                    {
                        yield return o;
                    }
                }
            }
        }

        /// <summary>
        /// Возвращает элемент модели, но номерам группы и объекта
        /// </summary>
        /// <param name="group">Номер группы</param>
        /// <param name="obj">Номер объекта группы (-1 если морерует группу)</param>
        /// <returns></returns>
        public Node getNode(int group, int obj = -1)
        {
            if (obj < 0)
            {
                // Negative group numbers are not checked and throw IndexOutOfRange.
                return (group < cGroupCount) ? groups[group] : null;
            }
            else
            { 
                return ((group < cGroupCount) && (obj < cObjectInGroupCount)) ? objects[group, obj] : null;
            }
        }

        /// <summary>
        /// Возвращает элемент модели на основании ссылки
        /// </summary>
        /// <param name="h"></param>
        /// <returns></returns>
        public Node getNode(Handle h)
        {
            if (h.IsGroup)
            {
                // GroupID is 3 bits (0..7), so groups 6 and 7 fall outside the array and return
                // null.
                if (h.GroupID >= cGroupCount)
                {
                    return null;
                }
                return groups[h.GroupID];
            }
            else
            {
                if (h.GroupID >= cGroupCount || h.ObjectID >= cObjectInGroupCount)
                {
                    return null;
                }
                return objects[h.GroupID, h.ObjectID];
            }

        }

        /// <summary>
        /// Выполняет обновление модели 
        /// </summary>
        /// <param name="dt"></param>
        public void tick(int dt)
        {
            timer1s.tick(dt);
            if(timer1s.Complete)
            {
                // Recharged before updating, so the period does not depend on how long the updates
                // take.
                timer1s.charge(2000);
                foreach (Group group in Groups)
                {
                    group.update();
                }
                foreach (Object obj in Objects)
                {
                    obj.update();
                }
            }
        }

        /// <summary>
        /// Обновляет состояния объекта на основании сообщения DM-сервиса
        /// </summary>
        /// <param name="msg"></param>
        public void update(Message msg)
        {
            iNode from = msg.Sender;
            // Unlike getHandle there is no null check: a sender with no tagged ancestor throws
            // NullReferenceException.
            while(from.Tag==null)
            {
                from = from.Parent;
            }
            (from.Tag as Node).update(msg);
        }

        /// <summary>
        /// Создает структуру мдели на основании описаний DM-конфигурации и диагностики
        /// </summary>
        private void init()
        {
            string cg = "dcGroup";
            string co = "gcObject";
            string cmain = "gcGroup";

            // Channels whose names start with "dcGroup" get all their causes disabled first, so
            // causes with no matching group or device stay off.
            foreach (Channel ch in DiagServer.Map.Channels)
            { // Выключаем все Cause группы и объекта
                if (ch.Name.StartsWith(cg))
                {
                    foreach (Cause c in ch.Causes)
                    {
                        c.Disabled = true;
                    }
                }
            }
            foreach (Tormeno.Net.Service.DM.Group g in Service.Groups)
            {
                string channel_name = cg + g.Name;
                Channel channel = DiagServer.Map.Channels.FirstOrDefault(c => c.Name == channel_name);
                // Every DM group must have a diagnostic channel and a group cause; otherwise
                // startup fails.
                if(channel == null)
                {
                    throw new Exception("Не найденно описание канала диагностики " + channel_name);
                }
                Cause cg_cause = channel.Causes.FirstOrDefault(c => c.Name == cmain);
                if (cg_cause == null)
                {
                    throw new Exception(string.Format("Не найденно описание диагностики {0} в канале {1}", cmain, channel_name));
                }
                int group_index = getGroupIndexByName(g.Name);
                Group gr = new Group(g, group_index, cg_cause);
                g.Tag = gr;
                groups[group_index] = gr;

                foreach (Tormeno.Net.Service.DM.Device obj in g.Devices)
                {
                    // The cause name drops the first character of the device name, e.g. "B3" gives
                    // "gcObject3".
                    string obj_cause_name = co + obj.Name.Substring(1);
                    Cause cg_obj = channel.Causes.FirstOrDefault(c => c.Name == obj_cause_name);
                    if (cg_obj == null)
                    {
                        throw new Exception(string.Format("Не найденно описание диагностики {0} в канале {1}", obj_cause_name, channel_name));
                    }
                    // Both indexes come from the last character: group "C" gives 2, device "B3"
                    // gives 2. Names outside A..F or 1..8 overflow the arrays and throw.
                    int object_index = getObjectIndexByName(obj.Name);
                    Object ob = new Object(obj, object_index, gr, cg_obj);
                    obj.Tag = ob;
                    objects[group_index, object_index] = ob;
                }
            }
        }

        private int getGroupIndexByName(string group_name)
        {
            return group_name[group_name.Length-1]-'A';
        }

        private int getObjectIndexByName(string obj_name)
        {
            return obj_name[obj_name.Length-1] - '1';
        }
    }
}
