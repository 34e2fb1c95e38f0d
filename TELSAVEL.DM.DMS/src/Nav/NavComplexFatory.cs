/*
 * Works out from a complex's configuration which kind of navigation complex it describes, and
 * builds that complex. parse decides the kind from two entries, BaseRdf and ReserveRdf, each
 * written as "socket" or "socket.suffix". make instantiates the matching class and loads it.
 * findBinding reports the socket names without building anything. resolveDMSocket and
 * resolveDevice turn one entry into a device, and resolveDMSocket also builds a remote call for
 * it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Tormeno.Net.FrontEnd;
using TELSAVEL.DM.DMS.Conf;
using C = Tormeno.Net;
using Tormeno.Net.Gears;
using Tormeno.Net.Service.DM;

namespace TELSAVEL.DM.DMS.Nav
{
    public class NavComplexFatory
    {
        #region enums

        private enum eComplexType
        {
            Invalid,
            Single,
            Duo,
            Complex
        }

        #endregion

        #region public

        /// <summary>
        /// Name of the remote method called through the CallAction built in resolveDMSocket.
        /// </summary>
        public const string cNav_pollPeleng_method_name = "pollPeleng";

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public static NavComplex make(NavService svc, NavComplexConf conf)
        {
            NavComplex instance = null;

            switch (parse(conf))
            {
                case eComplexType.Invalid:
                    throw new Exception(string.Format("Не распознана структура комплекса для пенетратора {0}", conf.Name));

                case eComplexType.Single:
                    instance = new NavComplexSingle(svc);
                    break;

                case eComplexType.Duo:
                    instance = new NavComplexDuo(svc);
                    break;

                case eComplexType.Complex:
                    instance = new NavComplexUsual(svc);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            instance.load(conf);

            return instance;
        }

        /// <summary>
        /// For a Usual complex, cp receives the socket of the first non-blank entry and both finder
        /// outputs are null. The suffix is discarded in every case.
        /// </summary>
        public static eNavComplexType findBinding(NavComplexConf conf, out string rdf_a, out string rdf_b, out string cp)
        {

            string _;
            switch (parse(conf))
            {
                case eComplexType.Invalid:
                    throw new Exception(string.Format("Не распознана структура комплекса для пенетратора {0}", conf.Name));

                case eComplexType.Single:
                    split(string.IsNullOrWhiteSpace(conf.BaseRdf) ? conf.ReserveRdf : conf.BaseRdf, out rdf_a, out _);
                    rdf_b = null;
                    cp = null;
                    return eNavComplexType.Uno;

                case eComplexType.Duo:
                    split(conf.BaseRdf, out rdf_a, out _);
                    split(conf.ReserveRdf, out rdf_b, out _);
                    cp = null;
                    return eNavComplexType.Duo;

                case eComplexType.Complex:
                    split(string.IsNullOrWhiteSpace(conf.BaseRdf) ? conf.ReserveRdf : conf.BaseRdf, out cp, out _);
                    rdf_a = null;
                    rdf_b = null;
                    return eNavComplexType.Usual;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region private

        /// <summary>
        /// Examples: "R1" with a blank reserve gives Single; "R1" with "R2" gives Duo; "R1.a" with
        /// "R1.b" gives Complex. "R1.a" with "R2", or "R1" with "R1", gives Invalid.
        /// Whitespace-only entries count as blank.
        /// </summary>
        private static eComplexType parse(NavComplexConf conf)
        {
            if (string.IsNullOrWhiteSpace(conf.BaseRdf) && string.IsNullOrWhiteSpace(conf.ReserveRdf))
                return eComplexType.Invalid;

            if (!string.IsNullOrWhiteSpace(conf.BaseRdf) && string.IsNullOrWhiteSpace(conf.ReserveRdf))
                return eComplexType.Single;

            if (string.IsNullOrWhiteSpace(conf.BaseRdf) && !string.IsNullOrWhiteSpace(conf.ReserveRdf))
                return eComplexType.Single;


            string base_name;
            string reserve_name;
            string base_suffix;
            string reserve_suffix;
            split(conf.BaseRdf, out base_name, out base_suffix);
            split(conf.ReserveRdf, out reserve_name, out reserve_suffix);

            if (base_name != reserve_name && string.IsNullOrWhiteSpace(base_suffix) && string.IsNullOrWhiteSpace(reserve_suffix))
                return eComplexType.Duo;


            return base_name == reserve_name && !string.IsNullOrWhiteSpace(base_suffix) && !string.IsNullOrWhiteSpace(reserve_suffix)
                       ? eComplexType.Complex
                       : eComplexType.Invalid;
        }

        private static void split(string str, out string sock,out string sufx)
        {
            // Only the first dot matters: "R1.a.b" gives socket "R1" and suffix "a", and the rest
            // is dropped. Text without a dot gives a null suffix.
            string[] parts = str.Split('.');
            if (parts.Length == 1)
            {
                sock = parts[0];
                sufx = null;
            }
            else
            {
                sock = parts[0];
                sufx = parts[1];
            }
        }

        /// <summary>
        /// Finds the device at the socket and builds a Nav-interface client to the device's network
        /// path. The client is pointed at this DM's own point, and its pollPeleng call is returned.
        /// Throws if the device or the call cannot be found.
        /// </summary>
        public static void resolveDMSocket(NavService svc, string str, out CallAction act, out Device dev)
        {
            string sck;
            string sfx;
            split(str, out sck, out sfx);
            dev = svc.DM.getObjet(Handle.make(sck))?.Device;
            if (dev == null) 
                throw new Exception(string.Format("Не найден пеленгатор в позиции {0}", sck));

            // The suffix is appended with no separator: suffix "a" addresses NetPath + "a".
            C.MailAddress addr = C.AddressFactory.create(string.IsNullOrWhiteSpace(sfx) ? dev.Conf.NetPath : dev.Conf.NetPath + sfx);
            iRemoteClientInterface ifc = C.VirtualNetStuff.makeCustomRemoteInterfaceForce(svc.DM.Net, addr, C.WellKnownStuff.getInterfaceID(C.WellKnownInterface.Nav), C.SystemUser.Instance);
            ifc.Interface.Point = svc.DM.Self.Point;
            act = ifc.callAction(cNav_pollPeleng_method_name);
            if (act == null) 
                throw new Exception(string.Format("Не удалось создать CallAction для интерфейса {0} и метода {1}", C.WellKnownStuff.getInterfaceName(C.WellKnownInterface.Nav), cNav_pollPeleng_method_name));
        }
        /// <summary>
        /// Performs the same device lookup as resolveDMSocket but builds no remote call.
        /// </summary>
        public static void resolveDevice(NavService svc, string str, out Device dev)
        {
            string sck;
            string sfx;
            split(str, out sck, out sfx);
            dev = svc.DM.getObjet(Handle.make(sck))?.Device;
            if (dev == null)
                throw new Exception(string.Format("Не найдено устройство в позиции {0}", sck));
        }
        #endregion
    }
}
