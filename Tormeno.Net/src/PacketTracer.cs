using System;
using System.Collections.Generic;

namespace Tormeno.Net
{
    /// <summary>
    /// Трассировщик выполняет функции трассировки перемещения специальных пакетов по сети.
    /// Данные пакеты ограничены в передачах с устройствами DeviceDriver одной сетевой ветви.
    /// Данный класс позволяет подключить трассировщик к любому узлу сети.
    /// Все пакеты, пертуующие на подключенном устройстве или проходящие через него, будут фиксироваться в данном трассировщике.
    /// Для работы требуется подключенный отладчик, чтобы была создана абонентская линия с данным трассировщиком на конце,
    /// для инкапсуляции трассируемых пакетов.
    /// </summary>
    public class PacketTracer
    {
        /// <summary>
        /// Collects the text lines written by the network walker and parses "@[path]" markers back
        /// into NetPath values.
        /// </summary>
        public class TraceMap : Gears.Cons.iTextStream
        {
            private readonly List<string> lines = new List<string>(50);
            public TraceMap()
            {
            }

            public void clear()
            {
                lines.Clear();
            }
            public int Count
            {
                get { return lines.Count; }
            }

            public string getValue(int inx)
            {
                return lines[inx];
            }
            public NetPath getPath(int inx)
            {
                return getPath(lines[inx]);
            }
            public IEnumerable<string> Items
            {
                get { return lines; }
            }
            public string readLine()
            {
                throw new NotSupportedException();
            }
            /// <summary>
            /// Empty lines and lines carrying an empty "@[]" marker are dropped, so every stored
            /// line is either plain text or names a non-empty path.
            /// </summary>
            public void writeLine(string line)
            {
                if (string.IsNullOrEmpty(line))
                    return;
                if (line.IndexOf("@[]", StringComparison.Ordinal) >= 0)
                    return;
                lines.Add(line);
            }
            /// <summary>
            /// Returns the text between "@[" and the next ']' as a NetPath, or null when either
            /// bracket is missing. For "@[1.2] hub", s is 0 and e is 3, giving "1.2".
            /// </summary>
            public static NetPath getPath(string line)
            {
                var s = line.IndexOf("@[", StringComparison.Ordinal);
                if (s < 0)
                    return null;
                // The ']' search starts after "@[", so e is the path length; a missing ']' makes
                // it -1 - (s + 2), which is negative.
                var e = line.IndexOf(']', s + 2) - (s + 2);
                if (e < 0)
                    return null;
                return new NetPath(line.Substring(s + 2, e));
            }
        }

        private TraceMap map = new TraceMap();

        /// <summary>
        /// все функции трассировщика требуют наличие объекта iVirtualNet.
        /// </summary>
        /// <param name="net"></param>
        public PacketTracer(iVirtualNet net)
        {
            Net = net;
        }

        /// <summary>
        /// все функции трассировщика требуют наличие объекта iVirtualNet.
        /// </summary>
        public iVirtualNet Net { get; private set; }


        /// <summary>
        /// Присоединяет трассировщик к заданному источнику.
        /// Источник должен находиться в заданном виде : @[path]
        /// </summary>
        /// <param name="source">путь присоединения в виде @[path]</param>
        /// <returns>Объект трассировщика</returns>
        public iTracer subscribe(string source)
        {
            NetPath path = TraceMap.getPath(source);
            if (path == null)
                return null;
            return subscribe(path);
        }

        /// <summary>
        /// Returns null for a null or empty path, since an empty path has no last step to remove to
        /// reach the parent.
        /// </summary>
        public iTracer subscribe(NetPath device_vpath)
        {
            if (device_vpath == null)
                return null;
            if (device_vpath.Length == 0)
                return null;
            // The clone keeps device_vpath intact; only the copy loses its last step, which is the
            // direction from the parent toward the device.
            var father_vpath = device_vpath.clone();
            var into_father_direction = father_vpath.pop_back();
            var device = Net.getDevice(device_vpath);
            var father = Net.getDevice(father_vpath);

            System.Text.StringBuilder nam = new System.Text.StringBuilder();
            if (father == null)
            {
                nam.Append("@[").Append(device_vpath);
                nam.Append(']');
            }
            else
            {
                // An empty parent path is written as "@[]" so the label still carries the marker
                // when the parent is the root.
                nam.Append("@[").Append(father_vpath.Length == 0 ? string.Empty : father_vpath.ToString())
                    .Append("] ").Append(father.ToString()).Append(" -> ");

                if (device != null) // если соседство сетевое
                    nam.Append(device.ToString());
                else
                {
                    // возможно 2 варианта: 1)тракт при подключении 2)порт, назначенный на сокет при подключении.
                    var port = father.getSocket(into_father_direction).Edge as Net.Ports.iPortHolder;
                    if (port != null) // назначенный порт
                        nam.Append(port.ToString());
                    else nam.Append("X");
                }
            }
            return new Tracer(Net, nam.ToString(), device_vpath);
        }
        /// <summary>
        /// возвращает трассировочную карту с данного трассировщика.
        /// </summary>
        /// <returns></returns>
        public TraceMap getTraceMap()
        {
            // The same map object is cleared and refilled on every call, so a map returned earlier
            // changes when this is called again.
            map.clear();
            NetBuilder.netWalker(map, Net.MasterHub, null, 0, 0, true);
            return map;
        }

    }
}
