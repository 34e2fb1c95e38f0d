/*
 * Names a complex type by its CID and, when built from a profile, carries that profile's settings
 * as its defaults.
 */
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;

namespace ElbeBex.UrbNet
{
    public class ComplexType
    {
        public ComplexType(ComplexProfile profile, iVirtualNet defaultNet)
        {
            // The title comes from the device that the net's library returns for the profile's
            // CID.
            DisplayName = defaultNet.Library.getDevice(profile.CID).Title;
            Cid = profile.CID;
            Default = new ComplexInfo();
            Default.DeserializeFromProfile(profile);
        }

        /// <summary>
        /// Default stays null when this constructor is used.
        /// </summary>
        public ComplexType(string title, int cid)
        {
            DisplayName = title;
            Cid = cid;
        }


        public string DisplayName { get; set; }

        public int Cid { get; set; }

        public ComplexInfo Default { get; set; }
    }
}
