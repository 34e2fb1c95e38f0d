/*
 * Holds the device-management configuration for one CID. The constructor resolves a configuration
 * profile and builds a repository with one folder for it, plus an empty DMConf. load() reads that
 * repository from the store and fills the port, IP, panel and navigation lists and the service
 * configuration, then validates it, collecting errors instead of throwing them. save() writes the
 * repository back. Setting InfraTitle edits the "core" record and defers the save to the next
 * tick().
 */
namespace TELSAVEL.DM.DMS.Conf
{
    using Tormeno.Net;
    using Tormeno.Net.Desc;
    using Tormeno.Net.Desc.Profile;
    using Tormeno.Net.Driver.CFG;
    using Tormeno.Net.Libs;
    using Tormeno.Net.Log;
    using Tormeno.Net.Service;
    using Tormeno.Net.Service.DM;
    using System;
    using System.Collections.Generic;
    public class Configuration : iLogger, iSyncObject
    {
        public iRepoStore        Store          { get; }
        public int               CID            { get; }
        public iDeviceLibrary    Library        { get; }
        public Repository        Repo           { get; private set; }
        public DMConf            DMServiceConf  { get; private set; }

        public IReadOnlyList<PortConf> Ports { get { return ports;  } }
        public IReadOnlyList<IPConf> IPs { get { return ip_list; } }
        public IReadOnlyList<NavRdfIPConf> RDFIP { get { return nav_rdf_ip_list; } }

        public IReadOnlyList<IP2Conf>     IP2s           { get { return ip2_list;  } }
        public IReadOnlyList<NavComplexConf> NavComplexs { get { return navcomplex_list; } }

        public iExceptionLog<Exception> LoadExceptions { get { return exceptions; } }

        public iLogNode Logger { get; }


        /// <summary>
        /// Throws from init() when no profile matches the CID. The given log becomes the parent of
        /// a "cfg" node.
        /// </summary>
        public Configuration(iRepoStore store, int cid, iDeviceLibrary lib, iLogNode log = null)
        {
            this.Store      = store;
            this.CID        = cid;
            this.Library    = lib;
            this.Logger     = new LogNode(log, "cfg");
            init();
        }

        /// <summary>
        /// The configuration is never loaded here, so what gets saved is the repository freshly
        /// built from the profile's folder.
        /// </summary>
        public static void generateDefaultConf(iRepoStore store, int cid, iDeviceLibrary lib)
        {
            var cfg = new Configuration(store, cid, lib);
            cfg.save();
        } 

        /// <summary>
        /// Returns null when the default folder has no record with that name.
        /// </summary>
        public Instance getConfByName(string record_name)
        {
            return Repo.DefaultFolder.getRecord(record_name)?.read();
        }

        private readonly List<PortConf>         ports           = new List<PortConf>();
        private readonly List<IPConf>           ip_list         = new List<IPConf>();
        private readonly List<IP2Conf>          ip2_list        = new List<IP2Conf>();
        private readonly ExceptionLog           exceptions      = new ExceptionLog();
        private readonly List<NavComplexConf>   navcomplex_list = new List<NavComplexConf>();
        private readonly List<NavRdfIPConf>     nav_rdf_ip_list = new List<NavRdfIPConf>();

        /// <summary>
        /// The first exception thrown inside the try skips every later loading step. Validation and
        /// logging still run afterwards.
        /// </summary>
        public void load()
        {
            // Cleared first so that LoadExceptions reflects only this call, including errors the
            // converters add themselves.
            exceptions.clear();
            Logger.write(null, eLogType.Info, "Загружаю конфигурацию...");

            try
            {

                /* репозиторий должен существовать */
                Repo.load(Store);

                /* загружаем порты */
                ports.Clear();
                ConfConverter.loadPorts(Repo, ports, exceptions);

                /* загрузить список контролируемых IP-адресов */
                ConfConverter.loadIPs(Repo, ip_list, exceptions);

                /* загрузить список панелей */
                ConfConverter.loadIP2s(Repo, ip2_list, exceptions);

                /* загрузить данные по навигации */
                ConfConverter.loadNavigation(Repo, navcomplex_list, nav_rdf_ip_list, exceptions);

                /* загрузить конфигурацию DS */
                ConfConverter.load(DMServiceConf, Repo, exceptions);

                string title;

                // infra_title is written to the backing field directly, so loading does not
                // trigger the deferred save that the InfraTitle setter arms.
                ConfConverter.loadDM(Repo, out title, out infra_title);

                // An empty or missing title keeps whatever Title DMServiceConf already has.
                if (!string.IsNullOrEmpty(title))
                {
                    DMServiceConf.Title = title;
                }            

            }
            catch (Exception ex)
            {
                LoadExceptions.addException(ex);
            }

            // Logs each collected exception separately, both converter errors and the one caught
            // above.
            if (!exceptions.Empty)
            {
                Logger.write(null, eLogType.Error, "В процессе загрузки возникли следующие ошибки:");
                foreach (var ex in exceptions.Exceptions)
                    Logger.write(null, eLogType.Error, ex.ToString());
            }

            Logger.write(null, eLogType.Info, "Проверяю конфигурацию...");


            // Runs even when loading failed, so a validation error can be added on top of load
            // errors.
            try
            {
                ConfSpec spec = new ConfSpec();
                // Int32.MinValue to Int32.MaxValue effectively places no limit on palette indices.
                spec.PalleteIndexRange = new Tormeno.Net.Service.DM.Range() { Min = Int32.MinValue, Max = Int32.MaxValue };
                DMServiceConf.validate(spec);
            }
            catch (Exception ex)
            {
                Logger.write(null, eLogType.Error, "Валидация вывявила следующие поблемы: " + ex.ToString());
                LoadExceptions.addException(ex);
            }

            Logger.write(null, eLogType.Info, "Загрузка завершена");
        }

        public void save()
        {
            Logger.write(null, eLogType.Info, "Сохраняю конфигурацию.");
            Repo.save(Store);
        }

        public void dumpConf(iPrinter dst=null)
        { 
            // With no printer given, the dump goes to this configuration's logger at Info level.
            if(dst==null)
                dst = new LogPrinter(Logger, eLogType.Info);

            dst.writeLine("--- Дамп конфигурации ---");
            dst.begin("Сетевые порты:", true);
            if(ports.isEmpty())
                dst.writeLine("пусто");
            else
                foreach(var port in ports)
                    dst.writeLine(String.Format("{0}: {1} {2} {3} - {4}", port.Direction, port.Type, port.Option, port.Priority, port.Title));
            dst.end();

            dst.begin("Объекты:", true);
            // Counts devices across all groups. "пусто" is printed when the total is zero, which
            // includes groups that exist but hold no devices.
            int device_count = 0;
            
            if(DMServiceConf.GroupList != null)
            {
                foreach(var group in DMServiceConf.GroupList)
                {
                    dst.begin(string.Format("Группа {0} - {1}", group.Name, group.Title), true);
                    foreach (var ctr in group.DeviceList)
                    {
                        dst.writeLine(String.Format("Объект {0} - {1} [{2}]", ctr.Name, ctr.Title, ctr.NetPath));
                        device_count++;
                    }
                    dst.end();
                }
            }

            if (device_count == 0)
                dst.writeLine("пусто");
            dst.end();

            dst.begin("Навигация:", true);
            // The counter is reused here to count navigation complexes.
            device_count = 0;

            foreach(var cmp in navcomplex_list)
            {
                dst.writeLine(String.Format("Пеленгатор {0} - {1}", cmp.Title, cmp.Title));
                dst.writeLine(String.Format("    Основной комплект: {0}", cmp.BaseRdf));
                dst.writeLine(String.Format("    Резервный комплект: {0}", cmp.ReserveRdf));
                device_count++;
            }

            if (device_count == 0)
                dst.writeLine("пусто");
            dst.end();

            dst.writeLine("-----------------------");
        }

        /* private implemetation */
        private void init()
        {
            var cprofile_manager = new ConfigProfileManager();
            ProfileManager.Instance.Library = this.Library; 
            ProfileManager.Instance.registerProfile(cprofile_manager);

            // The profile for this CID decides what folder the repository gets. Without one, the
            // configuration cannot be built.
            var cprofile = cprofile_manager.getByCID(CID);
            if (cprofile == null)
                throw new Exception(string.Format("Не найден профиль конфигурации для CID:{0}", CID));


            // The repository starts with the single profile folder. load() must run before its
            // records hold stored data.
            Repo          = new Repository(Store, null);
            Repo.addFolder(new Folder(cprofile));
            DMServiceConf = new DMConf();
        }

        /// <summary>
        /// Set by the InfraTitle setter and consumed by tick(), so several edits between ticks
        /// produce one save.
        /// </summary>
        private bool    deffered_flush;
        private string  infra_title;
        public string InfraTitle { 
            get { return infra_title;  } 
            // If the repository is missing or has no "core" record, the assignment is silently
            // ignored. Otherwise the record is read, changed and written back in memory, and the
            // store is updated on the next tick.
            set {
                if(Repo != null)
                 { 
                    var core_record = Repo.DefaultFolder.getRecord("core");
                    if (core_record != null)
                    {
                        deffered_flush = true;
                        var core_inst = core_record.read();
                        core_inst.Value.infra_title = value;
                        core_record.write(core_inst);
                    }
                 }
            }
        }

        /// <summary>
        /// Saves at most once per call and clears the flag before saving, so a failing save is not
        /// retried automatically.
        /// </summary>
        public void tick(int dt)
        {
            if (deffered_flush)
            {
                deffered_flush = false;
                save();
            }
        }

    }



}
