// Stand-in for NationalInstruments.VisaNS.ResourceManager: the local VISA resource manager. Its
// resources are the simulated instruments of SimulatedOscilloscope.Instruments; FindResources
// matches their resource names with a VISA expression and Open starts a session to one of them.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NationalInstruments.VisaNS
{
    public class ResourceManager
    {
        private static readonly ResourceManager Local = new ResourceManager();

        private ResourceManager()
        {
        }

        public static ResourceManager GetLocalManager()
        {
            return Local;
        }

        /// <summary>
        /// Resource names matching a VISA expression: '?' is any one character, '*' repeats the
        /// character before it, [..] is a character set; "?*" matches every resource.
        /// </summary>
        public string[] FindResources(string expression)
        {
            var regex = new Regex("^" + ToRegex(expression) + "$", RegexOptions.IgnoreCase);
            return SimulatedOscilloscope.Instruments
                .Select(a => a.ResourceName)
                .Where(a => regex.IsMatch(a))
                .ToArray();
        }

        public MessageBasedSession Open(string resourceName)
        {
            var instrument = SimulatedOscilloscope.Instruments
                .FirstOrDefault(a => a.ResourceName.Equals(resourceName, StringComparison.OrdinalIgnoreCase));
            if (instrument == null)
                throw new ArgumentException($"VISA resource '{resourceName}' not found.", nameof(resourceName));
            return new MessageBasedSession(resourceName, instrument);
        }

        private static string ToRegex(string expression)
        {
            var sb = new StringBuilder();
            foreach (var c in expression)
            {
                switch (c)
                {
                    case '?': sb.Append('.'); break;
                    case '*': sb.Append('*'); break;
                    case '+': sb.Append('+'); break;
                    case '[': sb.Append('['); break;
                    case ']': sb.Append(']'); break;
                    default: sb.Append(Regex.Escape(c.ToString())); break;
                }
            }
            return sb.ToString();
        }
    }
}
