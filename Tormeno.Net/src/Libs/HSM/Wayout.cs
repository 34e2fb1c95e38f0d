/*
 * A plain named exit with Site and Target frames, plus helpers that add a pin to a scene builder
 * by name and find a frame's wayout by name.
 */
namespace Tormeno.Net.Libs.HSM
{
    public class Wayout : iWayout, iNamed
    {
        public Wayout(string name, iFrame site = null, iFrame target = null)
        {
            Name = name;
            Site = site;
            Target = target;
        }

        public string Name { get; set; }
        public iFrame Site { get; set; }
        public iFrame Target { get; set; }
    }

    public static class HSMStuff
    {
        public static void addWayout(this iSceneBuilder self, string pin_name, bool def = false)
        {
            self.addWayout(new Pin(pin_name), def);
        }
        public static iWayout getWayout(this iFrame frame, string name)
        {
            // Scans Wayouts in order; the first name match wins, and null comes back when none
            // matches.
            foreach(iWayout it in frame.Wayouts)
            {
                if(it.Name == name) { return it; }
            }
            return null;
        }
    }
}
