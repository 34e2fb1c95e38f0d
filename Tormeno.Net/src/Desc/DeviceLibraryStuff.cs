using System;
using Tormeno.Net.Pkt;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc {
	public static class DeviceLibraryStuff {
		/// <summary>
		/// Получить тип из библиотеки по полному имени: nn.vid.type || vid.type
		/// где nn - id устройства(в строем варианте) или имя устройства
		/// vid - id интерфейса или имя интерфейса
		/// type - имя типа
		/// </summary>
		public static iType getType(this iDeviceLibrary self, string full_name)
		{
			string[] tokens = full_name.Split('.');
			// With two tokens the first is tried as a device; if no such device exists, device 0
			// is used and the first token is treated as an interface.
			if (tokens.Length == 2) {//vid.tn
									//devid.vid ->use device interface
				iDevice d = self.getDevice(tokens[0]);
				iInterface i = null;
				if (d == null) {    
					d = self.getDevice(0);
					if(d==null)
						return null;										
					i = d.getInterface(tokens[0]);			//may be i==null
				}
				else
					i = d.getInterface(255);	
				return i?.Types.getItem(tokens[1]);
			}
			if (tokens.Length == 3) {//devid.vid.tn
				iDevice d = self.getDevice(tokens[0]);
				if(d==null) return null;
				var i = d.getInterface(tokens[1]);
				return i?.Types.getItem(tokens[2]);
			}
			// Any token count other than 2 or 3 gives null.
			return null;
		}
	}
}
