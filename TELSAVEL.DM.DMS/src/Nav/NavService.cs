/*
 * Owns a DM's navigation complexes. load builds one complex per enabled configuration entry, binds
 * each to its diagnostic cause, and subscribes each navigation exporter to the complex named as
 * its source. Failures for a complex or an exporter are collected in LoadExceptions instead of
 * aborting load. Any collected failure sets State to LoadingFail, which stops tick from driving
 * complexes. The export manager must be loaded first, or there are no exporters to subscribe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net;
using TELSAVEL.DM.DMS.Conf;
using TELSAVEL.DM.DMS.Export;
using C = Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Log;
using Tormeno.Net.Service.Diag.Server;

namespace TELSAVEL.DM.DMS.Nav
{
    public enum eNavServiceState
    {
        NotConfigured,
        LoadingFail,
        Work,
        Disposed
    }

    public class NavService : iSyncObject, IDisposable
    {
        private eRole role;
        private readonly List<NavComplex> sources = new List<NavComplex>();

        #region public

        public NavService(DM host)
        {
            DM = host;
            NavLog = new LogNode(host.Dependencies.NavLogChannel, "Nav");
            NavTraceLog = new LogNode(host.Dependencies.NavTraceLogChannel, "NavTrace");
            LoadExceptions = new ExceptionLog();
            State = eNavServiceState.NotConfigured;

            
        }

        public void Dispose()
        {
            foreach (NavComplex nc in sources)
                nc.Dispose();
            sources.Clear();
            State = eNavServiceState.Disposed;
        }

        public DM DM { get; private set; }

        public IReadOnlyList<NavComplex> Sources { get { return sources; } }

        public eNavServiceState State { get; private set; }

        public eRole Role
        {
            get { return role; }
            // Setting the same role again does nothing, and any role other than Active deactivates
            // every complex. Complexes created by a later load are untouched until the role
            // changes.
            set
            {
                if (value == role) return;

                role = value;

                foreach (var nc in sources)
                    nc.Active = role == eRole.Active;
            }
        }

        public C.Log.iLogNode NavLog { get; private set; }

        public C.Log.iLogNode NavTraceLog { get; private set; }
        
        public ExceptionLog LoadExceptions { get; private set; }

        #region Жизенный цикл

        /// <summary>
        /// A missing diagnostic channel or per-complex cause throws straight out of load; only
        /// errors from building a complex are collected. Cause names are "ndcNavComplex" plus the
        /// ID, so ID 3 looks up "ndcNavComplex3".
        /// </summary>
        public void load(Configuration conf)
        {
            const string channel_name = "dcNavigation";
            const string dl_ind_cause_name = "ndcNavComplex";

            var diag_ifc = DM.DiagServer.Map.Channels.FirstOrDefault(c => c.Name == channel_name);
            if (diag_ifc == null) throw new Exception("Не найденно описание канала диагностики "+channel_name);
            
            
            //Создаем вс комплексы
            foreach (var nc in conf.NavComplexs)
            {
                if (nc.Enabled)
                {
                    string inst_cause_name = dl_ind_cause_name + nc.ID;
                    Cause inst_cause = diag_ifc.Causes.FirstOrDefault(c => c.Name == inst_cause_name);
                    if (inst_cause == null) throw new Exception(string.Format("Не найденно описание диагностики {0} в канале {1}",inst_cause_name,channel_name));
                    
                    try
                    {
                        NavComplex complex = NavComplexFatory.make(this, nc);
                        sources.Add(complex);
                        complex.Cause = inst_cause;
                    }
                    catch (Exception e)
                    {
                        LoadExceptions.addException(new Exception(string.Format("Ошибка при загрузке навигационного комплекса {0}: - {1}",nc, e.Message), e));
                    }
                }
            }

            foreach (var exporter in DM.ExportManager.NavExporters)
            {
                if (exporter.Source != eNavSource.Disabled)
                {
                    // The exporter's source enum name is matched against complex names.
                    var complex = getObject(exporter.Source.ToString());
                    if (complex == null)
                    {
                        LoadExceptions.addException(new Exception(string.Format("Ошибка при настройке экспорта {0} #{1}. В качестве источника указан отсутствующий пеленгационный комплекс {2}", exporter, exporter.ID, exporter.Source)));
                        continue;
                    }
                    complex.Output.subscribe(exporter);
                }
            }

            // A single failure marks the whole service LoadingFail, and tick then skips every
            // complex, including those that loaded without error.
            State = LoadExceptions.Empty ? eNavServiceState.Work : eNavServiceState.LoadingFail;
        }

        public void tick(int dt)
        {
            if (State != eNavServiceState.Work) return;

            foreach (var nc in sources)
            {
                nc.tick(dt);
            }
        }
        /// <summary>
        /// Linear search. When names repeat, the first complex added wins.
        /// </summary>
        public NavComplex getObject(string name)
        {
            foreach (var nc in sources)
            {
                if (nc.Name == name) return nc;
            }
            return null;
        }
        #endregion
        #endregion


    }



}
