/*
 * Captures traced packets for display and filtering. Tracer registers itself with the network's
 * trace facility for one path. When anyone listens to onTrace, it renders each received or sent
 * packet into a PacketTraceInfo stamped with the capture time and direction. PacketTraceInfo
 * exposes the rendered fields under the short names used by filter and classifier expressions, and
 * supplies help text for those names plus default expression strings.
 */
using System.Collections.Generic;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;

using System;
using System.Text;

namespace Tormeno.Net
{
    public class PacketTraceInfo : IEquatable<PacketTraceInfo>
    {
        public enum eDirection
        {
            Rx,
            Tx
        }

        public PacketTraceInfo(PacketView v, eDirection dir)
        {
            View = v;
            // Time is taken at construction, so it records when the tracer saw the packet rather
            // than when a reader looks at it.
            Time = Clock.now;
            Direction = dir;
        }

        public DateTime Time { get; private set; }
        public PacketView View { get; private set; }
        public eDirection Direction { get; private set; }

        public bool reply { get { return View.reply; } }
        public string pid { get { return View.pid; } }
        public string sender { get { return View.sender; } }
        public string recipient { get { return View.recipient; } }
        public int vid { get { return View.vid; } }
        public string ifc { get { return View.inter_face; } }
        public string element { get { return View.element; } }
        public string args { get { return View.args; } }

        /// <summary>
        /// PacketTraceInfo declares no == operator, so two entries are equal only when they are the
        /// same object; two captures of identical packets stay distinct.
        /// </summary>
        public bool Equals(PacketTraceInfo other)
        {
            return this == other;
        }

        public bool isSystem
        {
            get
            {
                return View.type == PacketView.eType.System;
            }
        }

        public bool isError
        {
            get
            {
                return View.type == PacketView.eType.Error;
            }
        }

        public bool isCommand
        {
            get
            {
                return View.type == PacketView.eType.Command;
            }
        }

        public bool isIn
        {
            get
            {
                return 
                    Direction == eDirection.Rx;
            }
        }

        public bool isOut
        {
            get
            {
                return
                    Direction == eDirection.Tx;
            }
        }


        /// <summary>
        /// Symmetric in direction: a reply from B to A belongs to the same session as a request
        /// from A to B.
        /// </summary>
        public bool isOneSession(PacketTraceInfo reference)
        {
            return
                (View.recipient == reference.View.recipient && View.sender == reference.View.sender) ||
                (View.recipient == reference.View.sender && View.sender == reference.View.recipient);
        }

        /// <summary>
        /// Lists, in Russian, each field a filter expression can use on pkt, with its type; the
        /// names match this class's properties.
        /// </summary>
        public static string helpFilter()
        {
            var sb = new StringBuilder();

            sb.Append("pkt - пакет;\n");

            sb.Append("pkt.Time : DateTime - время захвата пакета;\n");
            sb.Append("pkt.reply : bool - это пакет с ответом;\n");
            sb.Append("pkt.pid : string - идентификатор;\n");
            sb.Append("pkt.sender : string - отправитель;\n");
            sb.Append("pkt.recipient : string - получатель;\n");
            sb.Append("pkt.vid : int - тип отправителя;\n");
            sb.Append("pkt.ifc : string - интерфейс;\n");
            sb.Append("pkt.element : string - элемент;\n");
            sb.Append("pkt.args : string - данные;\n");
            sb.Append("pkt.isSystem : bool - системный пакет;\n");
            sb.Append("pkt.isError : bool - пакет с ошибкой; \n");
            sb.Append("pkt.isCommand : bool - командный пакет; \n");
            sb.Append("pkt.isIn : bool - принятый пакет; \n");
            sb.Append("pkt.isOut : bool - отправленный пакет;\n");
            
            return sb.ToString();
        }

        /// <summary>
        /// Classifier expressions also get a reference packet ref, so this help adds it and
        /// isOneSession to the filter help.
        /// </summary>
        public static string helpClassifier()
        {
            var sb = new StringBuilder();

            sb.Append(helpFilter());

            sb.Append("ref - эталонный пакет;\n");
            sb.Append("pkt.isOneSession(ref) : bool - соответствие отправителя/получателя");

            return sb.ToString();
        }

        public static IEnumerable<string> defaultFilters
        {
            get { return filter; }
        }

        public static IEnumerable<string> defaultClassifiers
        {
            get { return classifiers; }
        }

        static PacketTraceInfo()
        {
            // The default filter hides system packets and packets on the URB, NODE and INFRA
            // interfaces; the text after # is a Russian label.
            filter = new string[]
            {
                "not (pkt.isSystem or pkt.ifc == \"URB\" or pkt.ifc == \"NODE\" or pkt.ifc == \"INFRA\") # Фильтр служебных пакетов"
            };

            // Classifiers group packets with a reference packet in three ways: request and reply
            // share a pid with opposite reply flags on the same endpoint pair; a session shares
            // interface and endpoints; accesses to one element share interface and element.
            classifiers = new string[]
            {
                "ref.pid == pkt.pid and pkt.reply != ref.reply and pkt.isOneSession(ref)   # Вопрос/ответ",
                "ref.ifc == pkt.ifc and pkt.isOneSession(ref)   # Сессия",
                "ref.ifc == pkt.ifc and ref.element == pkt.element   # Обращения к элементу"
            };
        }

        private static readonly string[] filter;
        private static readonly string[] classifiers;
    }

    class Tracer : iTracer, IDisposable, iPacketTracer
    {
        private IDisposable tracer;

        public Tracer( iVirtualNet net, string name, NetPath path )
        {
            Path = path;
            // The returned handle keeps this tracer registered, and Dispose releases it.
            tracer = Trace.enableTrace(net, path, this);

            Name = name;
        }

        /// <summary>
        /// After the first call the handle is null, so later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if(tracer != null)
            {
                tracer.Dispose();
            }
            tracer = null;
        }

        public NetPath Path { get; private set; }

        public event Action<PacketTraceInfo> onTrace;

        /// <summary>
        /// Packets are rendered only when onTrace has handlers, so an unobserved tracer does no
        /// per-packet formatting.
        /// </summary>
        public void rx(iPacket pkt)
        {
            if (onTrace != null)
            {
                onTrace(new PacketTraceInfo(pkt.render(), PacketTraceInfo.eDirection.Rx));
            }
        }

        public void tx(iPacket pkt)
        {
            if (onTrace != null)
            {
                onTrace(new PacketTraceInfo(pkt.render(), PacketTraceInfo.eDirection.Tx));
            }
        }

        public string Name { get; set; }
    }
}
