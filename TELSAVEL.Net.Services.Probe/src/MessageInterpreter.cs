using Tormeno.Net.Desc;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using TELSAVEL.Net.Services.Probe.Driver;
using TELSAVEL.Net.Services.Probe.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TELSAVEL.Net.Services.Probe
{
    /// <summary>
    /// Общая исключение
    /// </summary>
    public class MessageException: Exception
    {
        public MessageException(string msg, Exception inner=null):base(msg,inner) { }

        public Model.Probe Probe { get; set; }
    } 

    /// <summary>
    /// Ошибки при разборе телеметрии
    /// </summary>
    public class InterpretationException : MessageException
    {
        public InterpretationException(string msg) : base(msg) { }

        public Model.Device Device { get; set; }
    }

    /// <summary>
    /// Исключение при попытке трансляции сообщения.
    /// </summary>
    public class InterpolationException : MessageException
    {
        public InterpolationException(string msg,Exception inner = null)
            :base(msg, inner)
        {
        }

        /// <summary>
        /// Строка для интерполяции.
        /// </summary>
        public string InterpolatedString { get; set; }
        /// <summary>
        /// Интерпретируемый контексте.
        /// </summary>
        public Tormeno.Net.Desc.Tuple Context { get; set; }

        /// <summary>
        /// Позиция в строке, где обнаружена ошибка.
        /// </summary>
        public int Position { get; set; }
    }

    /// <summary>
    /// Штамп времени сообщения.
    /// </summary>
    public class Timestamp
    {
        public DateTime RecvTime { get; private set; }

        public DateTime Time { get; private set; }
        public TimeSpan TimeSpan { get; private set; }
        public bool AbsoluteTime { get; private set; }

        public static readonly DateTime Origin;

        static Timestamp()
        {
            // Probe absolute time is counted in milliseconds from this origin, 2000-01-01.
            Origin = new DateTime(2000, 1, 1);
        }

        public static DateTime probeTime2Native(ulong date)
        {
            // E.g. 86400000 gives 2000-01-02 00:00.
            return Origin.AddMilliseconds(date);
        }

        public Timestamp(IncomingMessage msg)
        {
            this.RecvTime = msg.RecvTime;

            // A relative time tag is read as a duration, not a date; only one of Time and TimeSpan
            // is set.
            if (msg.getRelativeTimeTag())
            {
                AbsoluteTime = false;
                // The raw value is used as TimeSpan ticks (100 ns each), not milliseconds: 10000
                // means 1 ms.
                TimeSpan = new TimeSpan((long)msg.Time);
            }
            else
            {
                AbsoluteTime = true;
                Time = Timestamp.probeTime2Native(msg.Time);
            }
        }

        public override string ToString()
        {
            if (AbsoluteTime)
                return Time.ToString("T") + " " + Time.ToShortDateString();
            else
                return TimeSpan.ToString("g");
        }
    }

    /// <summary>
    /// Источник данных.
    /// - Описателя сообщения, если оно не проксируемо.
    /// - Описатель события в системе, если данные пришли в проксируемом сообщении.
    /// Пробы: импровизированная структура с интерфейсом совместимым с Event
    /// </summary>
    class DataSource : iDataSource, iDescriptionEntity
    {
        public DataSource(Model.Probe p, int vid)
        {
            this.ID = p.ID;
            this.Name = p.Name;
            this.Title = p.Title;
            this.Text = p.Text;
            // UID puts the probe ID in the upper 16 bits; for a plain probe the low 16 bits are
            // zero.
            this.UID = p.ID << 16;
            // DSID adds vid in bits 32 and up; e.g. probe 5, vid 2 gives UID 0x50000 and DSID
            // 0x200050000.
            this.DSID = this.UID + ( (long)vid << 32 );
            this.IsProbeEqual = true;       //id сообщения, Имя и комментарий для события и пробы идентичны
        }

        public DataSource(EventProbe p, EventProbe.Message msg, int vid)
        {
            this.ID = p.ID;
            this.Name = p.Name + "." + msg.Name;
            this.Title = msg.Title;
            this.Text = msg.Text;
            // The event message ID goes in the low 16 bits, so IDs above 0xFFFF would spill into
            // the probe ID part.
            this.UID = (p.ID << 16) + (int)msg.ID;
            this.DSID = this.UID + ( (long)vid << 32 );
            this.IsProbeEqual = false;      //id ForeignEvent, Имя и комментарий для события и пробы НЕ идентичны
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Уникальное ID в рамках одного probe-device. Для маскирования событий.
        /// </summary>
        public int UID { get; }

        /// <summary>
        /// Глобальный уникальный идентификатор источника. Для отображения в таблицах..
        /// </summary>
        public long DSID { get; }

        /// <summary>
        /// признак: ДатаСоурц является сообщением пробой (false) или его ID есть ID - ForeignEvent
        /// </summary>
        public bool IsProbeEqual { get; }
    }

    /// <summary>
    /// Сообщение
    /// </summary>
    public class Message : iMessage, Tormeno.Net.iExceptionLogger<System.Exception>
    {
        public Message(IncomingMessage msg)
        {
            // The log is created before the null check, so it exists even when construction fails.
            ExceptionLog = new Tormeno.Net.ExceptionLog();
            if (msg == null) throw new ArgumentNullException();
            this.SourceMessage = msg;
        }

        public string Title { get; set; }
        public string DisplayText { get; set; }

        public Timestamp Time { get; set; }

        public IncomingMessage SourceMessage { get; set; }

        public iDataSource DataSource { get; set; }

        public Model.Probe Probe { get; set; }

        public IReadOnlyList<Topic> Topics { get; set; }
        /// <summary>
        /// Теги индексации сообщения как пробы. Могут отсутствовать. Тег и его значение.
        /// null механизма индексации по тегам не был сконфигурирован в описании пробы
        /// </summary>
        public IReadOnlyList<KeyValuePair<Tag, int>> ProbeTags { get; set; }

        /// <summary>
        /// Теги индексации сообщения как События. Могут отсутствовать. Тег и его значение.
        /// null механизма индексации по тегам не был сконфигурирован в описании пробы/события
        /// </summary>
        public IReadOnlyList<KeyValuePair<Tag, int>> MessageTags { get; set; }

        public Tormeno.Net.Desc.Tuple Data { get; set; }

        public Message PayloadMessage { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            var msg = this;
            // For a proxy only the inner message is shown, after a "Proxy " prefix.
            if (this.PayloadMessage != null)    //this is Proxy
            {
                msg = this.PayloadMessage;
                sb.Append("Proxy ");
            }

            // Any logged exception replaces the normal text; DataSource, Topics or MessageTags may
            // not have been set in that case.
            if (!msg.ExceptionLog.Empty)
            {
                sb.Append("Message exceptions: ");
                foreach (var ex in msg.ExceptionLog.Exceptions) sb.AppendLine(ex.ToString());
                return sb.ToString();
            }

            sb.Append(msg.DataSource.Title).Append('\t');
            sb.Append(msg.DisplayText);

            sb.Append(", topics {");
            foreach (var q in msg.Topics) sb.Append(q.Name).Append(' ');
            sb.Append("} mtag {");

            if (msg.MessageTags != null)
            foreach (var q in msg.MessageTags)
                sb.Append(q.Key.Name).Append(':').Append(q.Value.ToString()).Append(' ');
            sb.Append("}");

            sb.Append("}");
            return sb.ToString();
        }

        public Tormeno.Net.iExceptionLog<System.Exception> ExceptionLog { get; private set; }
    }

    public class MessageInterpreter
    {
        public MessageInterpreter(Library probe_lib)
        {
            ProbeLibrary = probe_lib;
        }

        public Library ProbeLibrary { get; private set; }

        /// <summary>
        /// One resolver is shared by all calls and its Value is reset before each interpolation, so
        /// interpret must not run on several threads at once.
        /// </summary>
        InstanceResolver interpolator_instance_resolver = new InstanceResolver(null);

        public iMessage interpret(IncomingMessage msg)
        {
            // Errors are recorded in the message's ExceptionLog instead of being thrown, so a
            // message is always returned.
            var ret = new Message(msg);
            TELSAVEL.Net.Services.Probe.Model.Device dev = null;
            TELSAVEL.Net.Services.Probe.Model.Probe probe = null;

            try
            {
                ret.Time = new Timestamp(msg);
                dev = ProbeLibrary.getDevice((int)msg.VID);
                if (dev == null) throw new InterpretationException("В библиотеке нет описания проб для устройства с vid:" + msg.VID);

                probe = dev.getProbe((int)msg.ProbeID);
                if (probe == null) throw new InterpretationException("В устройстве '" + dev.Name + "' нет описания пробы с probe_id:" + msg.ProbeID);

                ret.Probe = probe;

                var stream = new SerialStream(msg.Data, 0, msg.Data.Length);

                Tormeno.Net.Desc.Tuple data;

                // Reading the probe moves the stream position; for a proxy the rest of the stream
                // is the nested message.
                ret.DataSource = probe.load(stream, out data, msg.VID);
                ret.Data = data;

                if (probe.Type == TELSAVEL.Net.Services.Probe.Model.eProbeType.Proxy)
                {   //проксированное сообщение: читаем в конец пакета, всю оставшуюся информацию - это вложенное сообщение.
                    var payload_msg = new IncomingMessage(msg.SenderVid, msg.SenderPath, msg.TransportFrameID);
                    if (!payload_msg.load(stream)) throw new InterpretationException("Ошибка при разборе проксированного сообщения");
                    // The nested message is interpreted recursively with the same library; its
                    // errors stay in its own ExceptionLog.
                    ret.PayloadMessage = this.interpret(payload_msg) as Message;
                }

                ret.Title = ret.DataSource.Title;
                interpolator_instance_resolver.Value = ret.Data;
                // Interpolation problems go into ExceptionLog, and the code below still runs.
                ret.DisplayText = Tormeno.Net.Gears.StringInterpolator.interpolate(ret.DataSource.Text, interpolator_instance_resolver, ret.ExceptionLog);
                ret.MessageTags = dev.MessageTag.load(msg.MessageTags);
                ret.ProbeTags = dev.ProbeTag.load(msg.ProbeTags);
                ret.Topics = dev.Topics.load(msg.Topics);
            }
            catch (InterpretationException e0)
            {
                ret.ExceptionLog.addException(e0);
                // Device and probe are attached to the error here; either may be null depending on
                // where it failed.
                e0.Device = dev;
                e0.Probe = probe;
            }
            catch (InterpolationException e1)
            {
                ret.ExceptionLog.addException(e1);
                e1.Probe = probe;
            }
            return ret;
        }
    }
}
