/*
 * Turns a probe Device model into text: a tab-indented listing of PROBE_* macro calls, and a C++
 * source file of stub methods for the topic classifier. The listing covers the device, the types
 * it uses, each probe, the probe and message tag layouts, and the topics. Both public entry points
 * wrap the destination TextWriter in the private Printer, which tracks indentation so that each
 * begin/end pair brackets an indented block. printDevice stores the device in a static field that
 * getInterfacePrefix reads while tags are printed, so tag output depends on printDevice having set
 * it first.
 */
using System;
using System.Linq;
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace TELSAVEL.Net.Services.Probe.Model
{
    /// <summary>
    /// Выполняет экспорт модели пробы в человеко-понятное описание на языке CG.
    /// </summary>
    public class ExporterCG
    {
        /// <summary>
        /// Выводит в указанный поток описание модели пробы. Выходной поток может быть пустым, но не может быть нулевым. 
        /// </summary>
        public static void generateProbeDescription(Device dev, System.IO.TextWriter dst)
        {
            // A fresh Printer starts at indentation zero and at the start of a line, so the first
            // output is unindented.
            Printer prn = new Printer(dst);
            printDevice(dev, prn);
        }

        /// <summary>
        /// Формирует файл на C++ с пустыми реализациями методов для интерфейса ITopicClassifier
        /// </summary>
        public static void generateTopicClassifierImplFile(Device dev, System.IO.TextWriter dst) 
        {
            Printer prn = new Printer(dst);

            // The include lines come first; each begin call below raises indentation, so the
            // method bodies end up nested one tab per namespace.
            prn.writeLine("#include \"topic_classifier.h\"");
            prn.writeLine("#include \"libprobe/message.h\"");
            prn.writeLine(string.Empty);

            prn.begin("namespace libprobe {");
            prn.begin("namespace ixnotor {");
            
            prn.writeLine(string.Empty);
            prn.writeLine("bool TopicClassifier::classificationStart(const MessageHandle& msg, u32* map)")
                .writeLine("{")
                .writeLine("\treturn true;")
                .writeLine("}")
                .writeLine(string.Empty);

            // Topics are sorted by the numeric value of their enumeration item, not kept in
            // collection order. For a topic named Alarm the signature is
            // isActualForAlarmTopic(const MessageHandle& msg), and every stub returns false.
            foreach (Topic t in dev.Topics.Items.OrderBy(a => a.EnumItem.Value))
            {
                prn.write("bool TopicClassifier::isActualFor").write(t.Name).writeLine("Topic(const MessageHandle& msg)");
                prn.writeLine("{");
                prn.writeLine("\treturn false;");
                prn.writeLine("}");
            }

            prn.writeLine(string.Empty);
            prn.writeLine("void TopicClassifier::classificationEnd(const MessageHandle& msg)")
                .writeLine("{")
                .writeLine("}")
                .writeLine(string.Empty);

            // These two end calls close the two namespaces opened above and bring indentation back
            // to zero, so they must stay paired with the two begin calls.
            prn.end("}");
            prn.end("}");            
        }

        /// <summary>
        /// Формирует файл на C++ с реализацией некоторых методов для интерфейса ISampler
        /// </summary>
        public static void generateSamplerImplFile(Device dev, System.IO.TextWriter dst) 
        {
        }

        /// <summary>
        /// Вывод корневого узла.
        /// </summary>
        private static void printDevice(Device dev, Printer prn)
        {
            // This must run before printTag below, because getInterfacePrefix reads this static
            // field to find the interface that owns a tag's enum.
            device = dev;
            new DependenciesCompiler(dev);

            // begin with false writes "PROBE_DEVICE(" without a line break and raises indentation.
            // The chained writes finish the same line, e.g. PROBE_DEVICE(Board,12,5). Everything
            // up to the matching end is indented one tab.
            prn.begin("PROBE_DEVICE(", false).write(dev.Name).write(",").write(dev.VID.ToString()).write(",").write(dev.ProbesCount.ToString()).writeLine(")");
            printTypes(dev, prn);
            prn.writeLine(string.Empty);
            // Probes are printed in ascending ID order. Each case casts to the subtype that
            // matches probe.Type; a type with no case prints nothing but still gets the blank
            // separator line.
            foreach (Probe probe in dev.Probes.OrderBy(p => p.ID))
            {
                switch (probe.Type)
                {
                    case eProbeType.Sampler:
                        printSampleProbe(probe as SamplerProbe, prn);
                        break;
                    case eProbeType.Sensor:
                        printSensorProbe(probe as SensorProbe, prn);
                        break;
                    case eProbeType.Event:
                        printEventProbe(probe as EventProbe, prn);
                        break;
                    case eProbeType.State:
                        printStateProbe(probe as StateProbe, prn);
                        break;
                    case eProbeType.Proxy:
                        printProxyProbe(probe as ProxyProbe, prn);
                        break;
                }
                prn.writeLine(string.Empty);
            }
            // After the probes the section order is fixed: probe tags, message tags, then topics.
            // Each is followed by a blank line before the closing PROBE_DEVICE_END.
            printTag(dev.ProbeTag, "PROBE_PTAG", prn);
            prn.writeLine(string.Empty);
            printTag(dev.MessageTag, "PROBE_MTAG", prn);
            prn.writeLine(string.Empty);
            printTopic(dev.Topics, prn);
            prn.writeLine(string.Empty);
            prn.end("PROBE_DEVICE_END");
        }

        /// <summary>
        /// Вывод информации обо всех типах, используемых устройством.
        /// </summary>
        private static void printTypes(Device dev, Printer prn)
        {
            // Passing true puts PROBE_TYPE_LIST on its own line, so each type entry sits on its
            // own indented line below it.
            prn.begin("PROBE_TYPE_LIST", true);
            var used_type = dev.getAllUsedType();
            foreach (iType type in used_type.Values)
            {
                // Void types are left out, and every other used type gets exactly one line. Real
                // and Enum entries also name a base type; for example, a signed 2-byte enum Mode
                // gives PROBE_TYPE_ENUM(Mode,s16). Unmatched metatypes fall back to
                // PROBE_TYPE_OTHER.
                if (type.MetaType == eMetaType.Void) continue;
                if (type.MetaType == eMetaType.Real)
                    prn.write("PROBE_TYPE_FPXX(").write(type.Name).write(",").write(getRealBaseTypeName(type as iRealType)).writeLine(")");
                else if (type.MetaType == eMetaType.Enum)
                {
                    var t = type as EnumType;
                    prn.write("PROBE_TYPE_ENUM(").write(type.Name).write(",").write(getIntegerBaseTypeName(t.UnderlayingType)).writeLine(")");
                }
                else if (type.MetaType == eMetaType.Bitfield)
                    prn.write("PROBE_TYPE_BITFIELD(").write(type.Name).writeLine(")");
                else if (type.MetaType == eMetaType.Struct)
                    prn.write("PROBE_TYPE_STRUCT(").write(type.Name).writeLine(")");
                else
                    prn.write("PROBE_TYPE_OTHER(").write(type.Name).writeLine(")");
            }
            prn.end("PROBE_TYPE_LIST_END");
        }

        /// <summary>
        /// Вывод информации о пробах типа PROBE_SAMPLER.
        /// </summary>
        private static void printSampleProbe(SamplerProbe probe, Printer prn)
        {
            // The header carries name, ID, data lifetime and maximum data length in that order.
            // Args, the tag preset and any dependencies follow inside the indented block.
            prn.begin("PROBE_SAMPLER(", false).write(probe.Name).write(",").write(probe.ID.ToString()).write(",").write(probe.DataLifetime.ToString()).write(",").write(probe.getMaxDataLength().ToString()).writeLine(")");
            printArgs(probe.Args, prn);
            printPreset(probe, prn);
            printDep(probe, prn);
            prn.end("PROBE_SAMPLER_END");
        }

        /// <summary>
        /// Вывод информации о пробах типа PROBE_SENSOR.
        /// </summary>
        private static void printSensorProbe(SensorProbe probe, Printer prn)
        {
            prn.begin("PROBE_SENSOR(", false).write(probe.Name).write(",").write(probe.ID.ToString()).writeLine(")");
            printArgs(probe.Args, prn);
            printPreset(probe, prn);
            printDep(probe, prn);
            prn.end("PROBE_SENSOR_END");
        }

        /// <summary>
        /// Вывод информации о пробах типа PROBE_EVENT.
        /// </summary>
        private static void printEventProbe(EventProbe probe, Printer prn)
        {
            // Event probes print no args line. The preset comes first, followed by a nested
            // message list whose header holds the message count.
            prn.begin("PROBE_EVENT(", false).write(probe.Name).write(",").write(probe.ID.ToString()).write(",").write(probe.Enumeration.Name).writeLine(")");
            printPreset(probe, prn);
            prn.begin("PROBE_MESSAGE_LIST(", false).write(probe.MessageCount.ToString()).writeLine(")");
            foreach (EventProbe.Message msg in probe.Messages)
            {
                // The argument count is appended to the macro name. A message Start with ID 3 and
                // arguments u8 a, u16 b prints PROBE_MESSAGE2(Start,3,u8,a,u16,b). With null Args
                // no count is appended; with an empty list the line is PROBE_MESSAGE0(Start,3).
                prn.write("PROBE_MESSAGE").write(msg.Args == null ? string.Empty : msg.Args.Count.ToString()).write("(").write(msg.Name).write(",").write(msg.ID.ToString());
                if (msg.Args != null && msg.Args.Count > 0)
                {
                    foreach (Args.Argument arg in msg.Args.Arguments)
                        prn.write(",").write(arg.Type.Name).write(",").write(arg.Name);
                }
                prn.writeLine(")");
            }
            // The message list is closed before printDep runs, so dependencies sit at the probe's
            // level and not inside the list.
            prn.end("PROBE_MESSAGE_LIST_END");
            printDep(probe, prn);
            prn.end("PROBE_EVENT_END");
        }

        /// <summary>
        /// Вывод информации о пробах типа PROBE_STATE.
        /// </summary>
        private static void printStateProbe(StateProbe probe, Printer prn)
        {
            // The numeric value of the initial state item is written after the enumeration name.
            prn.begin("PROBE_STATE(", false).write(probe.Name).write(",").write(probe.ID.ToString()).write(",").write(probe.Enumeration.Name).write(",").write(probe.Initial.Value.ToString()).writeLine(")");
            printArgs(probe.Args, prn);
            printPreset(probe, prn);
            printDep(probe, prn);
            prn.end("PROBE_STATE_END");
        }

        /// <summary>
        /// Вывод информации о пробах типа PROBE_PROXY.
        /// </summary>
        private static void printProxyProbe(ProxyProbe probe, Printer prn)
        {
            prn.begin("PROBE_PROXY(", false).write(probe.Name).write(",").write(probe.ID.ToString()).writeLine(")");
            printPreset(probe, prn);
            printDep(probe, prn);
            prn.end("PROBE_PROXY_END");
        }

        private static void printTopic(Topics t, Printer prn)
        {
            // Topics appear in collection order with their count in the header, unlike the
            // classifier stubs, which are sorted by enum value.
            prn.begin("PROBE_TOPICS(", false).write(t.Count.ToString()).writeLine(")");
            foreach (Topic item in t.Items)
                prn.write("PROBE_TOPIC(").write(item.Name).write(",").write(item.ID.ToString()).writeLine(")");
            prn.end("PROBE_TOPICS_END");
        }

        private static void printTag(Tags tag, string group_name, Printer prn)
        {
            // The group name becomes the header, e.g. PROBE_PTAG(4), and the closing line is the
            // same name with _END appended.
            prn.begin(group_name, false).write("(").write(tag.Count.ToString()).writeLine(")");
            foreach (Tag item in tag.Items)
            {
                // A one-bit tag is written as a flag with only its offset. Wider tags use
                // PROBE_TAG_VALUE with type, offset and length. The type is u32 when no enum is
                // bound; otherwise it is the enum name qualified by ProbeInterface or
                // DeviceInterface, or by a fixed placeholder name when getInterfacePrefix returns
                // null.
                if (item.BitLength == 1)
                    prn.write("PROBE_TAG(").write(item.Name).write(",").write(item.BitOffset.ToString()).writeLine(")");
                else
                    prn.write("PROBE_TAG_VALUE(").write(item.Name).write(",").write(item.BindedEnum == null ? "u32" : (getInterfacePrefix(item.BindedEnum) ?? "_Importiruyte_tip_v_svoi_interface_c_pomoshyu_typedefa_") + "::" + item.BindedEnum.Name).write(",").write(item.BitOffset.ToString()).write(",").write(item.BitLength.ToString()).writeLine(")");
            }
            prn.end(group_name + "_END");
        }

        private static void printArgs(Args args, Printer prn)
        {
            // Nothing at all is written for a null or empty argument list.
            if (args == null) return;
            if (args.Count == 0) return;
            // Arguments u8 a and s16 b give PROBE_ARGS2(u8,a, s16,b). Pairs are separated by a
            // comma and a space, while type and name are joined by a bare comma.
            prn.write("PROBE_ARGS").write(args.Count.ToString()).write("(");
            bool first = true;
            foreach (Args.Argument a in args.Arguments)
            {
                if (!first) prn.write(", ");
                prn.write(a.Type.Name).write(",").write(a.Name);
                first = false;
            }
            prn.writeLine(")");
        }

        private static void printDep(Probe probe, Printer prn)
        {
            // The whole dependence block is omitted when the probe has no dependencies.
            if (probe.Dependencies == null) return;
            if (probe.Dependencies.Count == 0) return;
            prn.begin("PROBE_DEPENDENCE_LIST", true);
            foreach (Dependence dep in probe.Dependencies)
            {
                // One block is written per depended-on state probe, with one line per state name
                // and its inversion flag. For example, a state given as ~Idle yields
                // PROBE_DEPENDENCE_STATE(Idle,true).
                prn.begin("PROBE_DEPENDENCE(", false).write(dep.Probe.Name).writeLine(")");
                foreach (var pair in dep.States)
                    prn.write("PROBE_DEPENDENCE_STATE(").write(pair.Item2).write(",").write(pair.Item1 ? "true" : "false").writeLine(")");
                prn.end("PROBE_DEPENDENCE_END");
            }
            prn.end("PROBE_DEPENDENCE_LIST_END");
        }

        private static void printPreset(Probe probe, Printer prn)
        {
            // This line is written for every probe, even when the value holds only the type bits
            // set by the Probe constructor.
            prn.write("PROBE_PTAG_PRESET(").write(probe.PTagPresetValue.ToString()).writeLine(")");
        }

        private static string getIntegerBaseTypeName(iIntegerType t)
        {
            // The result is a sign letter plus a bit count: a signed 4-byte type gives s32, and an
            // unsigned 1-byte type gives u8.
            string s = t.Signed ? "s" : "u";
            int n = t.Size * 8;
            return s + n;
        }

        private static string getRealBaseTypeName(iRealType t)
        {
            // Real types always map to an unsigned name of the same width, so an 8-byte real gives
            // u64.
            int n = t.Size * 8;
            return "u" + n;
        }

        private static string getInterfacePrefix(iType type)
        {
            // Returns null when the type has no parent interface, or when the parent is neither
            // the well-known probe interface nor the device interface.
            iInterface parent = device.getParentInterface(type);
            if (parent == null) return null;
            if (parent.ID == WellKnownStuff.getInterfaceID(WellKnownInterface.interface_probe)) return "ProbeInterface";
            if (parent.ID == WellKnownStuff.getInterfaceID(WellKnownInterface.interface_device)) return "DeviceInterface";
            return null;
        }

        /// <summary>
        /// Выполняет простой вывод данных в поток, поддерживая табуляцию.
        /// </summary>
        private class Printer
        {
            public Printer(System.IO.TextWriter dst)
            {
                this.dst = dst;
                tabs = 0;
                new_line = true;
            }

            public Printer write(string s)
            {
                // Tabs are written only before the first fragment on a line, so chained write
                // calls do not repeat the indentation.
                if (new_line)
                {
                    print_tabs();
                    new_line = false;
                }
                dst.Write(s);
                return this;
            }

            /// <summary>
            /// If the line already has content, the text is appended without tabs. Either way, the
            /// next output starts a new, indented line.
            /// </summary>
            public Printer writeLine(string s)
            {
                if (new_line)
                    print_tabs();
                new_line = true;
                dst.WriteLine(s);
                return this;
            }

            /// <summary>
            /// Indentation is raised after the text is written, so the header stays at the outer
            /// level and the lines after it are one tab deeper. Passing false lets the caller
            /// finish the header with chained writes.
            /// </summary>
            public Printer begin(string s, bool new_line = true)
            {
                if (new_line)
                    writeLine(s);
                else
                    write(s);
                ++tabs;
                return this;
            }

            public Printer end(string s)
            {
                // Indentation drops before the text is written, so the closing line aligns with
                // its header. For example, begin("A") at level 0, then write("x").writeLine(""),
                // then end("B") produces "A", "\tx", "B".
                --tabs;
                writeLine(s);
                return this;
            }

            private void print_tabs()
            {
                for (int i = 0; i < tabs; ++i)
                    dst.Write("\t");
            }

            private System.IO.TextWriter dst;
            private int tabs;
            /// <summary>
            /// True when the next output starts a fresh line and therefore needs indentation.
            /// </summary>
            private bool new_line;
        }

        /// <summary>
        /// Set by printDevice and read by getInterfacePrefix. Because the field is static, every
        /// export call shares this one value.
        /// </summary>
        private static Device device;
    }
}
