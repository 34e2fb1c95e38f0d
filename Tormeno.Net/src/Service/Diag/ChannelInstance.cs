/*
 * Holds the live state of one diagnostic channel. The constructor creates a CauseInstance for each
 * cause in the channel model and indexes it by cause ID, and lookups and filtering run over that
 * index.
 */
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.Desc;
using Tormeno.Net.Service.Diag;

namespace Tormeno.Net.Service.Diag
{
    public class ChannelInstance
    {
        public ChannelInstance(Model.Channel ch)
        {
            Type = ch;
            foreach(var e in ch.Causes)
            {
                var c = new CauseInstance(this, e);
                // Dictionary.Add throws if two causes in the model share an ID, so cause IDs must
                // be unique within a channel.
                causes.Add(c.Type.ID, c);
            }
        }

        public Model.Channel Type { get; }

        private Dictionary<int, CauseInstance> causes = new Dictionary<int, CauseInstance>();
        public IEnumerable<CauseInstance> Causes { get { return causes.Values; } }

        public CauseInstance getCause(int id)
        {
            CauseInstance res;
            if (causes.TryGetValue(id, out res))
                return res;
            return null;
        }

        public CauseInstance getCause(string name)
        {
            return causes.Values.FirstOrDefault(c => c.Type.Name == name);
        }

        /// <summary>
        /// Appends to dest each cause that passes the filter's include and exclude masks, and
        /// returns the count added by this call, not dest's total.
        /// </summary>
        public int filter(iFilter f, List<CauseInstance> dest)
        {
            int result = 0;
            var fi = f.AttributesInclude;
            var fx = f.AttributesExclude;
            foreach(var e in causes.Values)
            {
                if (!e.filter(fi, fx))
                    continue;
                dest.Add(e);
                ++result;
            }

            return result;
        }
    }
}
