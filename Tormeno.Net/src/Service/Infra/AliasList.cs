/*
 * Names an infrastructure node from a remote device. It prefers the name parsed from the instance
 * card, then the virtual path with the description's title and text, and finally a VID and serial
 * title.
 */
namespace Tormeno.Net.Service.Infra {
    public class AliasList {
        public bool rename(InfraNode node, iRemoteDevice device) {
            if (device.InstanceCard != null) {
                var name = device.InstanceCard.parseName(out var path);
                if (!string.IsNullOrEmpty(name)) {
                    node.Name = name;
                    node.Title = device.InstanceCard.Name;
                    return true;
                }
            }

            node.Name = device.VirtualPath.ToString();
            if (device.Description != null) {
                node.Title = device.Description.Title;
                node.Text = device.Description.Text;
                return true;
            }

            // Returns false only when neither source names the device; for example, VID 42 with SN
            // 255 gives the title "VID:42 sn:FF".
            node.Title = "VID:" + device.Card.VID.ToString(System.Globalization.CultureInfo.InvariantCulture) + " sn:" + device.Card.SN.ToString("X");
            return false;
        }
    }
}
