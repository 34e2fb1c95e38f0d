/*
 * Turns the records of a configuration repository's default folder into typed settings, choosing
 * what each record is by the start of its name. The list loaders each walk every record, parse a
 * numeric suffix into an index, build an entry and keep it only when it is active; a failing
 * record is logged and the walk goes on. load fills a DMConf in two passes: it first gathers
 * objects, groups, core settings, clusters and policies in any record order, then attaches devices
 * to groups and resolves cluster and policy indices by position. setup_if treats zero as "not set"
 * throughout, so a zero field keeps the existing value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.Service.DM;

namespace TELSAVEL.DM.DMS.Conf
{
    /// <summary>
    /// Name prefixes and exact names that decide which loader handles a record; matching uses
    /// StartsWith, so every record name that begins with a prefix is taken.
    /// </summary>
    public static class ConfConverter
    {
        public const string cObjectPrefix = "obj";
        public const string cGroupPrefix = "group";
        public const string cPortPrefix = "port";
        public const string cIPPrefix = "IP";
        public const string cIP2Prefix = "export";
        public const string cRDFIPPrefix = "rdfip";
        public const string cCoreName = "core";
        public const string cClustersName = "clusters";
        public const string cPoliciesName = "policies";
        public const string cPelengatorPrefix = "navcpx";

        /// <summary>
        /// Builds a port entry from each record named "port" plus a number, e.g. "port3" gives
        /// index 3; entries whose type is None are dropped, and a non-numeric suffix makes
        /// Int32.Parse throw, which is logged while the loop continues.
        /// </summary>
        public static void loadPorts(Tormeno.Net.Driver.CFG.iRepo repo, IList<PortConf> dst, Tormeno.Net.iExceptionLog<Exception> exceptions)
        {
            foreach (Tormeno.Net.Driver.CFG.Record x in repo.DefaultFolder.Records)
            {
                if (x.Descriptor.Name.StartsWith(cPortPrefix))
                {
                    try
                    {
                        // The index is the rest of the name after the prefix, so "port" with
                        // nothing after it fails to parse and goes to the log.
                        PortConf p = PortConf.make(Int32.Parse(x.Descriptor.Name.Substring(cPortPrefix.Length)), x.read());
                        if (p.Type != ePortType.None)
                        {
                            dst.Add(p);
                        }
			        }
        	        catch (Exception e)
        	        {
                        exceptions.addException(e);
        	        }
                }
            }
        }

        /// <summary>
        /// Same pattern as loadPorts for records whose names begin with the IP prefix; an entry is
        /// kept only when its embedded port has a type other than None.
        /// </summary>
        public static void loadIPs(Tormeno.Net.Driver.CFG.iRepo repo, IList<IPConf> dst, Tormeno.Net.iExceptionLog<Exception> exceptions)
        {
            foreach (Tormeno.Net.Driver.CFG.Record x in repo.DefaultFolder.Records)
            {
                if (x.Descriptor.Name.StartsWith(cIPPrefix))
                {
                    try
                    {
                        IPConf p = IPConf.make(Int32.Parse(x.Descriptor.Name.Substring(cIPPrefix.Length)), x.read());
                        if (p.Port.Type != ePortType.None)
                        {
                            dst.Add(p);
                        }
			        }
        	        catch (Exception e)
        	        {
                        exceptions.addException(e);
        	        }
                }
            }
        }

        /// <summary>
        /// Same pattern again for records whose names begin with the export prefix, keeping entries
        /// whose port type is not None.
        /// </summary>
        public static void loadIP2s(Tormeno.Net.Driver.CFG.iRepo repo, IList<IP2Conf> dst, Tormeno.Net.iExceptionLog<Exception> exceptions)
        {
            foreach (Tormeno.Net.Driver.CFG.Record x in repo.DefaultFolder.Records)
            {
                if (x.Descriptor.Name.StartsWith(cIP2Prefix))
                {
                    try
                    {
                        IP2Conf p = IP2Conf.make(Int32.Parse(x.Descriptor.Name.Substring(cIP2Prefix.Length)), x.read());
                        if (p.Port.Type != ePortType.None)
                        {
                            dst.Add(p);
                        }
			        }
        	        catch (Exception e)
        	        {
                        exceptions.addException(e);
        	        }
                }
            }
        }

        /// <summary>
        /// Sorts records into two lists in one pass: names with the complex prefix become
        /// NavComplexConf entries kept when Enabled, names with the rdfip prefix become
        /// NavRdfIPConf entries kept unless their source is Disabled.
        /// </summary>
        public static void loadNavigation(Tormeno.Net.Driver.CFG.iRepo repo, IList<NavComplexConf> dst_cpx, IList<NavRdfIPConf> dst_ip, Tormeno.Net.iExceptionLog<Exception> exceptions)
        {
            foreach (Tormeno.Net.Driver.CFG.Record x in repo.DefaultFolder.Records)
            {
                if (x.Descriptor.Name.StartsWith(cPelengatorPrefix))
                {
                    try
                    {
                        // Skips one character after the prefix before parsing, so a name made of
                        // the prefix, one separator character and "2" yields index 2; without a
                        // character there the Substring call throws and the record is logged.
                        NavComplexConf p = NavComplexConf.make(Int32.Parse(x.Descriptor.Name.Substring(cPelengatorPrefix.Length + 1)), x.read());
                        if (p.Enabled)
                        {
                            dst_cpx.Add(p);
                        }
                        continue;
			        }
        	        catch (Exception e)
        	        {
                        exceptions.addException(e);
                        continue;
        	        }
                }
                else if (x.Descriptor.Name.StartsWith(cRDFIPPrefix))
                {
                    try
                    {
                        // Here the number follows the prefix directly, e.g. "rdfip4" gives index
                        // 4.
                        NavRdfIPConf p = NavRdfIPConf.make(Int32.Parse(x.Descriptor.Name.Substring(cRDFIPPrefix.Length)), x.read());
                        if (p.Source != eNavSource.Disabled)
                        {
                            dst_ip.Add(p);
                        }
			        }
        	        catch (Exception e)
        	        {
                        exceptions.addException(e);
        	        }
                }
            }
        }

        /// <summary>
        /// Reads the two titles from the first record whose name starts with "core" and stops
        /// there; when no such record exists both outputs stay null.
        /// </summary>
        public static void loadDM(Tormeno.Net.Driver.CFG.iRepo repo, out String airport_name, out String infra_title)
        {
            airport_name = null;
            infra_title = null;
            foreach(Tormeno.Net.Driver.CFG.Record x in repo.DefaultFolder.Records)
            {
                if(x.Descriptor.Name.StartsWith(cCoreName))
                {
                    airport_name = x.read().Value.airport_title;
                    infra_title = x.read().Value.infra_title;
                    break;
                }
            }
        }

        /// <summary>
        /// Fills dm from every record; a record that throws is skipped and logged only when
        /// exceptions is not null, so a null log silently drops bad records.
        /// </summary>
        public static void load(this DMConf dm, Tormeno.Net.Driver.CFG.iRepo cfg, Tormeno.Net.iExceptionLog<Exception> exceptions)
        {
            // Devices are kept with the group name they point to, because their group record may
            // come later in the folder; linking waits until all records are read.
            List<KeyValuePair<string, DMConf.Device>> devs2assign = new List<KeyValuePair<string, DMConf.Device>>();
            List<Group> groups2assign = new List<Group>();
            // Cluster names and colours in record order; a group's cluster index is a position in
            // this list.
            List<Tuple<string, int>> assign_colors = new List<Tuple<string, int>>();
            // Default title, replaced below only by a non-empty airport title from the core
            // record.
            dm.Title = "Airport";
            // Reset before the loop so policies from an earlier load are not kept.
            dm.GroupPolicyList = new List<DMConf.GroupControlPolicy>();
            foreach (Tormeno.Net.Driver.CFG.Record r in cfg.DefaultFolder.Records)
            {
                try
                {
                    DMConf.Device dev = null;
                    Group grp = null;
                    string grp_name = null;
                    // Order of the tests matters: a record whose name starts with "obj" but is
                    // disabled falls through to the other tests, and since it matches none of them
                    // it is ignored.
                    if (tryLoadObject(r, out dev, out grp_name))
                    {
                        devs2assign.Add(new KeyValuePair<string, DMConf.Device>(grp_name, dev));
                    }
                    else if (tryLoadGroup(r, out grp))
                    {
                        groups2assign.Add(grp);
                    }
                    else if (r.Descriptor.Name == cCoreName)
                    {
                        String title = r.read().Value.airport_title;
                        if (!String.IsNullOrEmpty(title))
                        {
                            dm.Title = title;
                        }
                        // The stored value is in seconds and is scaled to milliseconds, e.g. 5
                        // becomes 5000; unlike the thresholds below, a zero here does set zero.
                        dm.RefreshTimeMs = (UInt32)(1000 * (int)r.read().Value.RefreshTimeMs);
                        #region Degradation thresold
                        // A zero threshold leaves the DMConf value as it was.
                        setup_if((int)r.read().Value.DegradationThresold, (v)=>{ dm.LinkDegradationThresold = (UInt32)v; });
                        #endregion
                        #region link-fail thresold
                        setup_if((int)r.read().Value.LinkFailThresold, (v) => { dm.LinkFailThresold = (UInt32)v; });
                        #endregion
                        dm.MetricsServer = new DMConf.MetricsService();
                        // Any non-zero value turns the service on.
                        dm.MetricsServer.Enable = (int)r.read().Value.MetricsServer.ativate != 0;
                        dm.MetricsServer.UpdateTimeoutMs = (UInt32)(1000 * (int)r.read().Value.MetricsServer.updateTimeout);
                        dm.NetTimeServer = new DMConf.NetTimeService();
                        dm.NetTimeServer.Enable = (int)r.read().Value.NetTimeServer.ativate != 0;
                        dm.NetTimeServer.UpdateTimeoutMs = (UInt32)(1000 * (int)r.read().Value.NetTimeServer.updateTimeout);
                    }
                    else if (r.Descriptor.Name == cClustersName)
                    {
                        Tormeno.Net.Desc.ArrayInstance arr = r.read() as Tormeno.Net.Desc.ArrayInstance;
                        // The loop stops at ItemsCount exactly; a null or non-array result from
                        // read() would throw on the cast and the whole clusters record goes to the
                        // log.
                        for(int i=0; i!= ((Tormeno.Net.Desc.Instance)arr).ItemsCount; ++i)
                        {
                            Tormeno.Net.Desc.Instance clstr = ((Tormeno.Net.Desc.Instance)arr).getItem(i);
                            Tuple<String, int> name_and_color = new Tuple<string, int>((String)clstr.Value.display_name, (int)clstr.Value.color);
                            assign_colors.Add(name_and_color);
                        }
                    }
                    else if(r.Descriptor.Name == cPoliciesName)
                    {
                        Tormeno.Net.Desc.ArrayInstance arr = r.read() as Tormeno.Net.Desc.ArrayInstance;
                        for(int i = 0; i != ((Tormeno.Net.Desc.Instance)arr).ItemsCount; ++i)
                        {
                            Tormeno.Net.Desc.Instance pinst = ((Tormeno.Net.Desc.Instance)arr).getItem(i);
                            // Policies get names by position: item 0 is "PolicyA", item 2 is
                            // "PolicyC"; groups point to them below with the same formula, so the
                            // order of items in this record decides which policy a group gets.
                            DMConf.GroupControlPolicy pol = new DMConf.GroupControlPolicy()
                            {
                                Name = String.Format("Policy{0}", (char)((int)'A' + i)),
                                Title = "Правило " + i
                            };
                            #region StartupTimeout
                            // Zero leaves the policy's own default for the timeout and, below, for
                            // the strategy.
                            setup_if((int)pinst.Value.startup_timeout, (v)=>{ pol.StartupTimeout = v; });
                            #endregion
                            #region Strategy
                            setup_if((int)pinst.Value.strategy, (v)=>{ pol.Strategy = (DMConf.eGroupStrategy)v; });
                            #endregion
                            dm.GroupPolicyList.Add(pol);
                        }
                    }
                }
                catch(Exception e)
                {
                    if (exceptions != null)
                    {
                        exceptions.addException(e);
                    }
                }
            }
            #region link objcts and groups
            // Every enabled device must find a group whose name equals its one-character group
            // key; if none does, this throws out of load with no logging, leaving dm partly
            // filled.
            foreach (KeyValuePair<string, DMConf.Device> i in devs2assign)
            {
                Group g = groups2assign.FirstOrDefault((b) => b.group.Name == i.Key);
                if (g == null)
                {
                    throw new Exception("Не найдена группа с именем " + i.Key);
                }
                if (g.group.DeviceList == null)
                {
                    g.group.DeviceList = new List<DMConf.Device>();
                }
                // Devices are appended in record order, and the list is created on the first
                // device.
                g.group.DeviceList.Add(i.Value);
            }
            #endregion
            // Built fresh, and only groups that received at least one device are added, so empty
            // groups never reach the output.
            dm.GroupList = new List<DMConf.Group>();
            foreach (Group g in groups2assign)
            {
                if (g.group.DeviceList != null && g.group.DeviceList.Count > 0)
                {
                    // The value 6 leaves the group without a cluster; any other value is used as a
                    // position in assign_colors, and a position past its end throws out of load.
                    if (g.cluster_index != 6)
                    {
                        g.group.Cluster = new DMConf.GroupCluster();
                        g.group.Cluster.Name = assign_colors[g.cluster_index].Item1;
                        g.group.Cluster.Color = assign_colors[g.cluster_index].Item2;
                    }
                    if (g.policy_index != 6)
                    {
                        // Rebuilds the same name the policies branch gave, e.g. index 1 gives
                        // "PolicyB"; 6 leaves GroupPolicy unset.
                        g.group.GroupPolicy = String.Format("Policy{0}", (char)((int)'A' + g.policy_index));
                    }
                    dm.GroupList.Add(g.group);
                }
            }
        }

        /// <summary>
        /// Pairs a group with the raw cluster and policy indices read from its record, which can
        /// only be resolved after every record has been seen.
        /// </summary>
        private class Group
        {
            public DMConf.Group group;
            public int cluster_index = 0;
            public int policy_index = 0;
        };

        /// <summary>
        /// Handles records named "obj" plus a suffix whose first character is the group key, e.g.
        /// "objA3" gives group name "A" and device name "A3"; returns false for other names and for
        /// records whose enabled field is zero.
        /// </summary>
        private static bool tryLoadObject(Tormeno.Net.Driver.CFG.Record rec, out DMConf.Device obj, out string group_name)
        {
            obj = null;
            group_name = null;
            if (!rec.Descriptor.Name.StartsWith(cObjectPrefix))
            {
                return false;
            }
            if ((int)rec.read().Value.enabled == 0)
            {
                return false;
            }
            // Takes exactly one character, so a name that is only "obj" throws here and the caller
            // logs it.
            group_name = rec.Descriptor.Name.Substring(cObjectPrefix.Length, 1);
            obj = new DMConf.Device();
            obj.Name = rec.Descriptor.Name.Substring(cObjectPrefix.Length);
            return loadObject(obj, rec.read());
        }

        /// <summary>
        /// Accepts any record whose name starts with "group"; the rest of the name is the group's
        /// name, e.g. "groupA" gives "A", which is what device keys are matched against.
        /// </summary>
        private static bool tryLoadGroup(Tormeno.Net.Driver.CFG.Record rec, out Group grp)
        {
            grp = null;
            if (!rec.Descriptor.Name.StartsWith(cGroupPrefix))
            {
                return false;
            }
            grp = new Group();
            grp.group = new DMConf.Group();
            grp.group.Name = rec.Descriptor.Name.Substring(cGroupPrefix.Length);
            Tormeno.Net.Desc.Instance data = rec.read();
            grp.group.Title = data.Value.display_name;
            // An empty or missing display name falls back to the group name.
            if (String.IsNullOrEmpty(grp.group.Title))
            {
                grp.group.Title = grp.group.Name;
            }
            grp.group.StateEquation = data.Value.state_equation;
            grp.cluster_index = data.Value.cluster;
            grp.policy_index = data.Value.policy;
            return true;
        }

        /// <summary>
        /// Copies common fields, environment fail actions and both supply states onto obj; it has
        /// no failure path of its own and returns true, so any problem surfaces as an exception
        /// caught in load.
        /// </summary>
        private static bool loadObject(DMConf.Device obj, Tormeno.Net.Desc.Instance data)
        {
            #region Common
            obj.Title = data.Value.display_name;
            if (String.IsNullOrEmpty(obj.Title))
            {
                obj.Title = obj.Name;
            }
            #region VID
            // VID, CID and the override fields below stay unset when the stored value is zero.
            setup_if((int)data.Value.vid, (v)=>{ obj.VID = v; });
            #endregion
            #region CID
            setup_if((int)data.Value.cid, (v) => { obj.CID = v; });
            #endregion
            obj.NetPath = data.Value.path;
            #region OverrideRefreshTimeMs
            // Seconds to milliseconds again, e.g. 2 becomes 2000.
            setup_if((int)data.Value.overrideRefreshTimeMs, (v) => { obj.OverrideRefreshTimeMs = (UInt32)(1000 * v); });
            #endregion
            #region link degradation thresold
            setup_if((int)data.Value.overrideLinkDegradationThresold, (v) => { obj.OverrideLinkDegradationThresold = (UInt32)v; });
            #endregion
            #region link-fail thresold
            setup_if((int)data.Value.overrideLinkFailThresold, (v) => { obj.OverrideLinkFailThresold = (UInt32)v; });
            #endregion
            #endregion
            Tormeno.Net.Service.DM.DMConf.Enviroment env = new Tormeno.Net.Service.DM.DMConf.Enviroment();
            // Each stored integer is cast straight to FailAction with no range check.
            env.SmokeSensorFail = (DMConf.FailAction)(int)data.Value.env.SmokeSensorFail;
            env.MovementSensorFail = (DMConf.FailAction)(int)data.Value.env.MovementSensorFail;
            env.AC1Fail = (DMConf.FailAction)(int)data.Value.env.AC1Fail;
            env.AC2Fail = (DMConf.FailAction)(int)data.Value.env.AC2Fail;
            env.LightFail = (DMConf.FailAction)(int)data.Value.env.LightFail;
            env.TempSensorFail = (DMConf.FailAction)(int)data.Value.env.TempSensorFail;
            // The temperature range is fixed at -10 to 80 whatever the record holds.
            env.TempRange = new Tormeno.Net.Service.DM.Range()
            {
                Min = -10,
                Max = 80
            };
            obj.Enviroment = env;
            obj.SupplyA = loadSupplyState(data.Value.supply1);
            obj.SupplyB = loadSupplyState(data.Value.supply2);
            return true;
        }

        /// <summary>
        /// Maps the four fail-action fields of one supply sub-record; used for both supply1 and
        /// supply2.
        /// </summary>
        private static DMConf.SupplyState loadSupplyState(Tormeno.Net.Desc.Instance data)
        {
            DMConf.SupplyState ret = new DMConf.SupplyState();
            ret.ACFail = (DMConf.FailAction)(int)data.Value.ACFail;
            ret.BatteryLow = (DMConf.FailAction)(int)data.Value.BatteryLow;
            ret.DCLow = (DMConf.FailAction)(int)data.Value.DCLow;
            ret.Supply24VFail = (DMConf.FailAction)(int)data.Value.Supply24VFail;
            return ret;
        }

        /// <summary>
        /// Calls setter only for non-zero values, so zero in the data means "keep the default" and
        /// can never be stored through this helper.
        /// </summary>
        private static void setup_if(Int32 v, Action<Int32> setter)
        {
            if (v != 0)
            {
                setter(v);
            }
        }

    }
}
