/*
 * Models the probes of a device: a base Probe with Sampler, Sensor and Event subtypes, plus
 * Dependence records that tie a probe to states of a StateProbe. A probe is created with ID, name
 * and type, then filled in through setters, addPTagPreset and addDependencies. validate resolves
 * the raw dependency pairs through Device and checks per-type rules: lookup errors are recorded on
 * the device, while rule violations are thrown. At run time, load reads a message from a
 * SerialStream into an args tuple and returns a DataSource. getAllUsedTypes gathers every
 * referenced type into a dictionary keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;

namespace TELSAVEL.Net.Services.Probe.Model
{
    /// <summary>
    /// Представляет собой зависимость по состояниям одной пробы от состояния другой.
    /// </summary>
    public class Dependence
    {
        /// <summary>
        /// A probe holds one Dependence per depended-on StateProbe. getOrCreateDependence reuses an
        /// existing one by probe name, so all states of that probe accumulate here.
        /// </summary>
        public Dependence(StateProbe probe)
        {
            this.Probe = probe;
        }

        /// <summary>
        /// Проба, от состояния которой происходит зависимость.
        /// </summary>
        public StateProbe Probe { get; set; }

        /// <summary>
        /// Возвращает состояния, которые определяются текущей зависимостью. Пары - флаг инвертирования , имя проверяемх состояний
        /// </summary>
        public IReadOnlyCollection<Tuple<bool, string>> States { get { return this.states; } }

        /// <summary>
        /// Добавляет в зависимость указанное состояние.
        /// </summary>
        /// <param name="inversion">true - проверяется условие неактивности состояния.</param>
        /// <param name="state_name">Имя состояния.</param>
        public void addState(bool inversion, string state_name)
        {
            // States are kept in the order added. Duplicates are not checked here but in
            // resolveDependencies.
            this.states.Add(new Tuple<bool, string>(inversion, state_name));
        }

        private List<Tuple<bool, string>> states = new List<Tuple<bool, string>>();
    }

    /// <summary>
    /// Базовый класс для всех типов проб. 
    /// Определяет публичный интерфейс, который используется для доступа к пробам.
    /// Разбор DSL выполняется тогда, когда будет полностью определены устройства, входящие в набор.
    /// </summary>
    public abstract class Probe
    {
        public Probe(int id, string name, eProbeType t)
        {
            this.ID = id;
            this.Name = name;
            this.Type = t;
            // Only the low four bits of the type's numeric value seed the preset; a value of 0x12
            // would give 2. addPTagPreset later ORs more bits in.
            this.PTagPresetValue = (uint)t & 0x0f;
            // All probes share one static empty list, so Args is non-null unless a caller assigns
            // null.
            this.Args = empty_arg_list;
        }

        public int ID { get; private set; }

        public string Name { get; private set; }

        public eProbeType Type { get; private set; }

        public string Title { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Must be set before validate, because resolveDependencies looks up probes through it and
        /// records errors on it.
        /// </summary>
        public Device Device { get; set; }

        public Args Args { get; set; }

        public uint PTagPresetValue { get; set; }

        public IReadOnlyList<KeyValuePair<string, string>> PTagPreset { get { return this.ptag_preset_list; } }

        public IReadOnlyList<Dependence> Dependencies { get { return this.dependencies; } }

        /// <summary>
        /// Builds a tuple from the probe's argument list and fills it from the stream. Any load
        /// failure is rethrown as a MessageException tagged with this probe, and the DataSource
        /// carries the probe and vid.
        /// </summary>
        public virtual iDataSource load(SerialStream st, out Tormeno.Net.Desc.Tuple args, int vid)
        {
            args = this.Args.instantiate();
            try
            {
                args.load(st);
            }
            catch (Exception e)
            {
                throw new MessageException("Args load exception - " + e.Message, e) { Probe = this };
            }

            return new DataSource(this, vid);
        }

        /// <summary>
        /// Values are ORed into the preset, so bits can only be added: a preset of 0x2 followed by
        /// val 0x40 gives 0x42.
        /// </summary>
        public void addPTagPreset(IEnumerable<KeyValuePair<string, string>> init_list, uint val)
        {
            this.ptag_preset_list.AddRange(init_list);
            this.PTagPresetValue |= val;
        }

        /// <summary>
        /// Pairs are probe name to state name and are only stored here. They are checked and turned
        /// into Dependence objects when validate runs.
        /// </summary>
        public void addDependencies(IEnumerable<KeyValuePair<string, string>> deps)
        {
            if (this.raw_dependencies_list == null)
                this.raw_dependencies_list = new List<KeyValuePair<string, string>>();
            this.raw_dependencies_list.AddRange(deps);
        }

        /// <summary>
        /// Dependency errors are logged on the device and do not stop validation. An argument list
        /// longer than five is thrown as an exception.
        /// </summary>
        public virtual void validate()
        {
            resolveDependencies();
            /*
                      Правило продиктовано пробным запуском, не должно быть критичным
                     */
            if (this.Args.Count > 5)
                throw new ProbeException("Ошибка при описании аргументов пробы " + this.Name + ". Список аргументов не может содержать больше пяти (5) элементов.") { Probe = this };
        }

        public virtual void getAllUsedTypes(Dictionary<string, iType> dst)
        {
            if (this.Args != null)
            {
                foreach (Args.Argument arg in this.Args.Arguments)
                    safeAddToCollection(dst, arg.Type);
            }
        }

        /// <summary>
        /// A null type throws. A name seen before is accepted only when both type hashes match;
        /// otherwise an exception reports the clash, and a matching duplicate is skipped.
        /// </summary>
        protected void safeAddToCollection(Dictionary<string, iType> dst, iType type)
        {
            if (type == null) throw new NullReferenceException();
            if (!dst.ContainsKey(type.Name))
            {
                dst.Add(type.Name, type);
            }
            else
            {
                if (dst[type.Name].getTypeHash() != type.getTypeHash())
                    throw new Exception("Найдены типы с одинаковым именем: " + dst[type.Name].ToString() + " и " + type.ToString());
            }
        }

        /// <summary>
        /// For each pair the code finds the probe by name, requires it to be a StateProbe, strips a
        /// leading ~ or ! as an inversion flag, checks that the state exists in the probe's
        /// enumeration, and rejects a repeated probe.state. Because the check uses the name without
        /// the prefix, "Idle" and "!Idle" on the same probe count as a duplicate. A ProbeException
        /// is recorded on the device and the loop goes on; other exception types escape.
        /// </summary>
        private void resolveDependencies()
        {
            if (this.raw_dependencies_list == null) return;
            HashSet<string> hs = new HashSet<string>();
            foreach (var pair in this.raw_dependencies_list)
            {
                try
                {
                    Probe p = this.Device.getProbe(pair.Key);
                    if (p == null)
                        throw new ProbeException("Ошибка при описании зависимостей пробы " + this.Name + " Не удалось найти пробу с именем " + pair.Key) { Probe = this };
                    if (!(p is StateProbe))
                        throw new ProbeException("Ошибка при описании зависимостей пробы " + this.Name + ". Указан недопустимый тип пробы. Зависеть можно только от пробы типа State") { Probe = this };
                    bool inversion = false;
                    string val_name = pair.Value;
                    if (pair.Value.StartsWith("~") || pair.Value.StartsWith("!"))
                    {
                        inversion = true;
                        val_name = pair.Value.Substring(1); //Удаляем первый символ.
                    }
                    EnumTypeItem item = (p as StateProbe).Enumeration.getElement(val_name);
                    if (item == null)
                        throw new ProbeException("Ошибка при описании зависимостей пробы " + this.Name + ". У пробы " + p.Name + " не найденно состояние " + val_name) { Probe = this };
                    // For example, probe Power with value "~Idle" gives inversion true, state Idle
                    // and key "Power.Idle".
                    string full_dep_name = p.Name + "." + val_name;
                    if (hs.Contains(full_dep_name))
                        throw new ProbeException("Ошибка при описании зависимостей пробы " + this.Name + ". Зависимость " + full_dep_name + " встречается несколько раз.") { Probe = this };
                    hs.Add(full_dep_name);
                    getOrCreateDependence(p as StateProbe).addState(inversion, val_name);
                }
                catch (ProbeException e)
                {
                    e.Probe = this;
                    this.Device._addLoadingException(e);
                }
            }
            // The raw list is dropped after resolution, so a second validate call finds nothing to
            // resolve.
            this.raw_dependencies_list.Clear();
            this.raw_dependencies_list = null;
        }

        /// <summary>
        /// Linear search by probe name; a new Dependence is appended only when none matches.
        /// </summary>
        private Dependence getOrCreateDependence(StateProbe probe)
        {
            foreach (Dependence d in this.dependencies)
            {
                if (d.Probe.Name == probe.Name) return d;
            }
            Dependence res = new Dependence(probe); //нично не нашли, создаем.
            dependencies.Add(res);
            return res;
        }

        /// <summary>
        /// Список предварительной состояния тегов.
        /// Данные теги будут принудительно установлены в предварительно заданное значение.
        /// </summary>
        private List<KeyValuePair<string, string>> ptag_preset_list = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Null until the first addDependencies call, and null again once resolveDependencies has
        /// run.
        /// </summary>
        private List<KeyValuePair<string, string>> raw_dependencies_list;

        /// <summary>
        /// Пробы, от состояния которых зависит работа текущей пробы. 
        /// Список зависимостей может быть пустым.
        /// </summary>
        private List<Dependence> dependencies = new List<Dependence>();

        /// <summary>
        /// Пустой список аргументов. Используется по умолчанию. 
        /// Позволяет избежать значений null в Args. 
        /// </summary>
        private static Args empty_arg_list = new Args();
    }

    /// <summary>
    /// Определяет пробу типа PROBE_SAMPLER.
    /// </summary>
    public class SamplerProbe : Probe
    {
        public SamplerProbe(int id, string name) : base(id, name, eProbeType.Sampler)
        {
        }

        public uint DataLifetime { get; set; }

        /// <summary>
        /// A constant that the exporter writes as the fourth argument of PROBE_SAMPLER.
        /// </summary>
        public uint getMaxDataLength()
        {
            return 175;
        }

        /// <summary>
        /// Same steps as the base load, except that the wrapped MessageException is not tagged with
        /// the probe.
        /// </summary>
        public override iDataSource load(SerialStream st, out Tormeno.Net.Desc.Tuple args, int vid)
        {
            args = this.Args.instantiate();
            try
            {
                args.load(st);
            }
            catch (Exception e)
            {
                throw new MessageException("Args load exception - " + e.Message, e);
            }
            return new DataSource(this, vid);
        }

        /// <summary>
        /// Together with the base check this limits a sampler to between one and five arguments.
        /// </summary>
        public override void validate()
        {
            base.validate();
            if (this.Args == null || this.Args.Count == 0)
                throw new ProbeException("Ошибка при описании SamplerProbe. Не заданно ни одного аргумента.", "Добавьте атрибут PROBE.Args()") { Probe = this };
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Produces text such as "Sampler Temp(...) pid:3", where the part in parentheses is
            // the argument list's own text.
            sb.Append(this.Type.ToString()).Append(' ').Append(this.Name).Append('(').Append(this.Args.ToString()).Append(')').Append(" pid:").Append(this.ID);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Определяет пробу типа PROBE_SENSOR.
    /// </summary>
    public class SensorProbe : Probe
    {
        public SensorProbe(int id, string name) : base(id, name, eProbeType.Sensor)
        {
        }

        /// <summary>
        /// Same rule as the sampler: between one and five arguments after the base check.
        /// </summary>
        public override void validate()
        {
            base.validate();
            if (this.Args == null || this.Args.Count == 0)
                throw new ProbeException("Ошибка при описании SensorProbe. Не заданно ни одного аргумента.", "Добавьте атрибут PROBE.Args()") { Probe = this };
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.Type.ToString()).Append(' ').Append(this.Name).Append('(').Append(this.Args.ToString()).Append(')').Append(" pid:").Append(this.ID);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Определяет пробу типа PROBE_EVENT. 
    /// </summary>
    public class EventProbe : Probe
    {
        /// <summary>
        /// Определяет события. Пробы типа EventProbe имеют различу структуру, в зависимости от события.
        /// Так одни события могут нести в себе насколько элементов, а другие не нести. 
        /// </summary>
        public class Message
        {
            public Message(int id, string name)
            {
                this.ID = id;
                this.Name = name;
                // A message without arguments gets this class's shared empty list, so Args is
                // non-null by default.
                this.Args = empty_arg_list;
            }

            public Message(int id, string name, Args args)
            {
                this.ID = id;
                this.Name = name;
                // The given list is stored as is, with no null check.
                this.Args = args;
            }

            public int ID { get; set; }

            public string Name { get; set; }

            public string Title { get; set; }

            public string Text { get; set; }

            public Args Args { get; private set; }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(this.Name).Append('(').Append(this.Args.ToString()).Append(')');
                return sb.ToString();
            }

            private static Args empty_arg_list = new Args();
        }

        /// <summary>
        /// This constructor leaves Enumeration null. In that case createMessages builds nothing,
        /// and validate then throws for having no events.
        /// </summary>
        public EventProbe(int id, string name) : base(id, name, eProbeType.Event)
        {
        }

        public EventProbe(int id, string name, EnumType enum_type) : base(id, name, eProbeType.Event)
        {
            this.Enumeration = enum_type;
        }

        public EnumType Enumeration { get; set; }

        public IEnumerable<Message> Messages { get { return this.msgs; } }

        public int MessageCount { get { return this.msgs.Count; } }

        public Message getMessage(int id)
        {
            foreach (Message m in this.msgs)
            {
                if (m.ID == id) return m;
            }
            return null;
        }

        /// <summary>
        /// Only the low 16 bits of dsid are used as the message ID; 0x10005 gives ID 5.
        /// Library.getProbe(long) reads the probe ID from bits 16 to 31 of the same value.
        /// </summary>
        public Message getMessage(long dsid)
        {
            return this.getMessage((int)(dsid & 0xffff));
        }

        public Message getMessage(string name)
        {
            foreach (Message m in this.msgs)
            {
                if (m.Name == name) return m;
            }
            return null;
        }

        public override iDataSource load(SerialStream st, out Tormeno.Net.Desc.Tuple args, int vid)
        {
            // The first byte selects the message, which is why createMessages accepts only
            // enumeration values from 0 to 255. An unknown ID throws before any arguments are
            // read.
            byte msg_id = st.pop_byte(); //Номер сообщения(события)
            Message m = this.getMessage((int)msg_id);
            if (m == null)
                throw new MessageException("Проба '" + this.Name + "' не имеет события с id:" + msg_id, null) { Probe = this };

            args = m.Args.instantiate();
            try
            {
                args.load(st);
            }
            catch (Exception e)
            {
                throw new MessageException("Args load exception - " + e.Message, e) { Probe = this };
            }

            // Unlike the base version, the DataSource also records which message was decoded.
            return new DataSource(this, m, vid);
        }

        public override void validate()
        {
            base.validate();
            // Messages are built from the enumeration only after the base checks. An Event probe
            // must end up with at least one message and no probe-level arguments.
            this.createMessages();
            if (this.msgs.Count == 0)
                throw new ProbeException("Проба " + this.Name + " не имеет ни одного описанного события.") { Probe = this };
            if (this.Args.Count != 0)
                throw new ProbeException("Проба " + this.Name + " типа Event не может иметь аргументов.", "Попробуйте удалить атрибут PROBE.Args") { Probe = this };
        }

        public override void getAllUsedTypes(Dictionary<string, iType> dst)
        {
            base.getAllUsedTypes(dst);
            foreach (Message m in this.Messages)
            {
                if (m.Args != null)
                {
                    foreach (Args.Argument arg in m.Args.Arguments)
                        this.safeAddToCollection(dst, arg.Type);
                }
            }
            // The enumeration is added as a used type too. A null Enumeration makes
            // safeAddToCollection throw.
            this.safeAddToCollection(dst, this.Enumeration);
        }

        /// <summary>
        /// Генерирует структуры, описывающие сообщения пробы.
        /// </summary>
        private void createMessages()
        {
            if (this.Enumeration == null) return; //Что-то пошло не так. Скорей всего возникла ошибка при разборе DSL
            foreach (EnumTypeItem i in this.Enumeration.Elements)
            {
                try
                {
                    //Проверяем диапазон, он должен влезать в один байт.
                    if (i.Value < 0 || i.Value > 0xff)
                        throw new ProbeException("Значение элемента перечисления " + this.Enumeration.Name + "." + i.Name + ", используемого для описания события пробы " + this.Name + ", выходит за границы допустимого диапазона [0, 256).") { Probe = this };
                    // When tryCreate returns null the message has no arguments; otherwise it takes
                    // the attribute's argument list.
                    ArgsAttribute attr = ArgsAttribute.tryCreate(i.Attributes, this.Device.Interface, i);
                    Message m = attr != null ? new Message((int)i.Value, i.Name, attr.ArgumentList) : new Message((int)i.Value, i.Name);
                    m.Title = i.Title;
                    m.Text = i.Text;
                    this.msgs.Add(m);
                }
                catch (ProbeException e)
                {
                    // The error is tagged with the device and recorded there, and the loop goes
                    // on, so the remaining items still become messages.
                    e.Device = this.Device;
                    this.Device._addLoadingException(e);
                }
            }
        }

        List<Message> msgs = new List<Message>();

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Unlike the other probe types, the text omits arguments, e.g. "Event Alarm pid:4".
            sb.Append(this.Type.ToString()).Append(' ').Append(this.Name).Append(" pid:").Append(this.ID);
            return sb.ToString();
        }
    }
}
