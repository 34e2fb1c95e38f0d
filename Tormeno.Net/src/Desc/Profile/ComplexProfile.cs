/*
 * Builds a Complex from a define whose value holds cid, param and a units array, copying each
 * unit's caption, direction, kit, vid and optional flag. Any failure during building is caught and
 * kept in ParseException instead of escaping the constructor. Data and CID rethrow that exception,
 * so callers check ParseException first.
 */
using System;
using Tormeno;

using Tormeno.Net.Driver;
using Tormeno.Net.Driver.CPX;

using UDDB = Tormeno.UDDB;

namespace Tormeno.Net.Desc.Profile {
    /// <summary>Комплекс</summary>
    public class ComplexProfile {
        private Driver.CPX.Complex data;

        public ComplexProfile(iDefine def, iDeviceLibrary dbl) {
            data = new Driver.CPX.Complex();
            Define = def;

            try {
                data.CID = def.Value.Value.cid;
                data.Param.load(def.Value.Value.param);

                ArrayInstance arr = def.Value.getItem("units") as ArrayInstance;
                for (int i = 0; i < arr.ItemsCount; i++) {
                    Instance struct_item = arr.getItem(i);
                    Units.Item item = new Units.Item();
                    item.Title = struct_item.Value.caption;
                    item.Direction = struct_item.Value.direction;
                    item.Kit = (eKit)(int)struct_item.Value.kit;
                    item.VID = struct_item.Value.vid;
                    // Any nonzero optional value counts as true.
                    item.Optional = (int)struct_item.Value.optional != 0;

                    data.Units.add(item);
                }

                /* Выполним валидацию */
                byte[] unique = new byte[16];
                // Directions index a 16-slot table, so each direction may appear only once. A
                // direction outside 0..15 throws IndexOutOfRangeException, which is captured like
                // any other failure.
                foreach (Units.Item item in data.Units.Items) {
                    if (unique[item.Direction] != 0) throw new Exception("В профиле комплекса с CID:" + CID + " указанно несколько элементов с direction:" + item.Direction);
                    unique[item.Direction] = (byte)1;
                }
            } catch (Exception ex) {
                ParseException = ex;
            }
        }
        public iDefine Define { get; private set; }
        public int CID { get { return Data.CID; } }
        public Driver.CPX.Complex Data {
            get {
                if (ParseException != null) throw ParseException;
                return data;
            }
        }
        public Exception ParseException { get; private set; }
    }
}
