/*
 * Collects complex profiles from the defines that the shared ProfileManager visits during a
 * library scan, and checks them as a DSL validation step. addDefine keeps only defines whose type
 * hash equals that of ComplexPattern in the CPX interface. Profiles and getByCID first trigger the
 * manager's lazy rescan, so Manager must be set through registerProfile before they are used. The
 * validator registers a fresh manager on the singleton, reads its profiles and turns any parse
 * exception into a Failed result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tormeno;
using Tormeno.Net.Desc;

using UDDB = Tormeno.UDDB;

namespace Tormeno.Net.Desc.Profile {
    /// <summary>Класс-менеджер за описаниями Комплексов</summary>
    public class ComplexProfileManager : iProfile {
        /// <summary>
        /// Cached ComplexPattern type, set by the first test call that finds it. While it is null,
        /// every define retries the lookup and logs a warning.
        /// </summary>
        private iType type;
        private List<ComplexProfile> profiles = new List<ComplexProfile>();

        public ComplexProfileManager() {
        }
        public ProfileManager Manager { get; set; }

        public void clear() {
            profiles.Clear();
        }
        public void addDefine(iDefine def) {
            if (!test(def)) return;
            // Profiles that fail to parse are still kept and carry their ParseException.
            ComplexProfile pr = new ComplexProfile(def, Manager.Library);
            profiles.Add(pr);
        }
        public void updateComplete() {
        }

        /// <summary>Получить все профили</summary>
        public IEnumerable<ComplexProfile> Profiles {
            // lazyUpdate rescans only while the update flag is set, as it is right after
            // registerProfile.
            get {
                Manager.lazyUpdate();
                return profiles;
            }
        }
        public ComplexProfile getByCID(int cid) {
            Manager.lazyUpdate();
            // Returns the first match, or null if no profile has that CID. Profiles that failed
            // to parse are skipped during the search.
            return profiles.Find((item) => { return item.ParseException == null && item.CID == cid; });
        }

        private bool test(iDefine def) {
            if (type == null) {
                iInterface complex_if = Manager.Library.getInterface(0, WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx));
                if (complex_if == null) {
                    Manager.Logger.write(this, eLogType.Warn, "Не найден интерфейс CPX, отключаюсь.");
                    return false;
                }
                type = complex_if.Types.getItem("ComplexPattern");
                if (type == null) {
                    Manager.Logger.write(this, eLogType.Warn, "Не найден тип CPX.ComplexPattern, отключаюсь.");
                    return false;
                }
            }
            // Types are matched by hash, so any define whose type hash equals that of
            // ComplexPattern is accepted.
            return type.getTypeHash() == def.Type.getTypeHash();
        }
    }

    /// <summary>Валидатор DSL описаний комплексов из устройств</summary>
    [DSLValidator]
    public class ComplexProfileValidator : iValidator, iExceptionLogger<Exception> {
        public ComplexProfileValidator() {
            ExceptionLog = new ExceptionLog();
        }
        public iExceptionLog<Exception> ExceptionLog { get; private set; }

        public string Name { get { return "Complex profile DSL"; } }
        public eValidationTestResult test(iDeviceLibrary ctx) {
            ComplexProfileManager cpm = new ComplexProfileManager();
            // Library is set before registering so that the rescan triggered by reading Profiles
            // scans ctx. The manager stays registered on the singleton after this call returns.
            ProfileManager.Instance.Library = ctx;
            ProfileManager.Instance.registerProfile(cpm);

            // Reading Profiles runs the rescan, because registration raised UpdateRequest.
            foreach (ComplexProfile prof in cpm.Profiles) {
                if (prof.ParseException != null) ExceptionLog.addException(prof.ParseException);
            }

            // A single logged exception is enough to fail the test, whatever the other profiles
            // did.
            if (!ExceptionLog.Empty) return eValidationTestResult.Failed;
            return eValidationTestResult.Passed;
        }
    }
}
