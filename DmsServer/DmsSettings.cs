using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using TELSAVEL.DM.DMS;

namespace DmsServer
{
    /// <summary>
    /// The server's settings file (dms.settings.json beside the program): where the device
    /// descriptions and the stores are, the DMS device's place on the net, its serial number, role,
    /// the URB ports it opens (their listening addresses) and its caps values. Relative paths are
    /// taken from the folder of the settings file.
    /// </summary>
    public class DmsSettings
    {
        public const string cFileName = "dms.settings.json";

        public class Port
        {
            public int Direction { get; set; }
            public ePortType Type { get; set; }
            public string Option { get; set; }
            public int Priority { get; set; } = 127;
            public string Title { get; set; }

            public PortConf toPortConf()
            {
                return new PortConf(Direction) { Type = Type, Option = Option, Priority = Priority, Title = Title };
            }
        }

        /// <summary>A folder of .ifc/.dev sources, or of a compiled &lt;Language&gt;.uddb image.</summary>
        public string Uddb { get; set; } = "uddb";
        public string Language { get; set; } = "ru";
        public string NetName { get; set; } = "dms";
        /// <summary>Direction of the net's master hub the DMS device is bound to.</summary>
        public int Direction { get; set; } = 15;
        /// <summary>0: DM derives one from the clock.</summary>
        public int SerialNumber { get; set; }
        public eRole Role { get; set; } = eRole.Active;
        /// <summary>Folder of the CFG, history and trace stores.</summary>
        public string DataDir { get; set; } = "data";
        public int TickMs { get; set; } = 20;
        public int TraceServiceListeningEcho { get; set; } = 1;
        public List<Port> Ports { get; set; } = new List<Port>();
        public Dictionary<int, string> Caps { get; set; } = new Dictionary<int, string>();

        /// <summary>Folder the relative paths are taken from.</summary>
        [JsonIgnore]
        public string BaseDir { get; set; } = AppContext.BaseDirectory;

        public string resolve(string path)
        {
            return Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(BaseDir, path));
        }

        public IReadOnlyList<PortConf> makePortList()
        {
            return Ports.Select(p => p.toPortConf()).ToList();
        }

        public static DmsSettings load(string file)
        {
            var options = new JsonSerializerOptions
            {
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            };
            options.Converters.Add(new JsonStringEnumConverter());
            var s = JsonSerializer.Deserialize<DmsSettings>(File.ReadAllText(file), options);
            s.BaseDir = Path.GetDirectoryName(Path.GetFullPath(file));
            return s;
        }
    }
}
