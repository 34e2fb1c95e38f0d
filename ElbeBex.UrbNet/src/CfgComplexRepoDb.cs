/*
 * Provides the complex-configuration service and the record metadata it depends on.
 * CfgComplexService constructs and initialises CfgComplexFile or CfgComplexDevice objects, copies
 * values between two complexes after comparing their Card tag, version and hash, and prints a text
 * listing of all records. CfgComplexRecordInfo turns the config profile found by CID into an
 * ordered array of record descriptions, computes the CRC16 layout hash stored in Card, and writes
 * address, map and name into descriptors. CfgComplexServiceFactory returns a new service from each
 * Create call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Text;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Newtonsoft.Json;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Common;
using ElbeBex.Core.Extentions;

namespace ElbeBex.UrbNet
{
    public class CfgComplexService : ICfgComplexService
    {
        public bool IsDisposed { get; set; }
        /// <summary>
        /// Only sets the flag; the service holds no other state.
        /// </summary>
        public Task DisposeAsync()
        {

            var res = Task.Factory.StartNew(() =>
            {
                IsDisposed = true;
            });
            return res;
        }


        /// <summary>
        /// Awaiting CreateNew means the caller receives a file whose Records, Card and values are
        /// already populated, and a null fileName surfaces here as an exception from the await.
        /// </summary>
        public async Task<ICfgComplexFile> CreateNewFile(int cid, string fileName)
        {
            var res = new CfgComplexFile();
            await res.CreateNew(fileName, cid);
            return res;
        }

        public async Task<ICfgComplexDevice> CreateNewDevice(string virtualPath)
        {
            var res = new CfgComplexDevice();
            await res.CreateNew(virtualPath);
            return res;
        }

        public async Task<ICfgComplexDevice> OpenDevice(string virtualPath)
        {
            var res = new CfgComplexDevice();
            await res.Open(virtualPath);
            return res;
        }

        public async Task<ICfgComplexFile> OpenFile(string fileName)
        {
            var res = new CfgComplexFile();
            await res.Open(fileName);
            return res;
        }


        /// <summary>
        /// callbackInfo runs once the restore has finished, and the file is returned whatever the
        /// counts of new or failed records are; a null callback throws after the file has been
        /// loaded.
        /// </summary>
        public async Task<ICfgComplexFile> RestoreFromFile(string fileName, Action<RestoreFromFileInfo> callbackInfo)
        {
            var res = new CfgComplexFile();
            var info = await res.RestoreFromFile(fileName);
            callbackInfo(info);
            return res;
        }

        public async Task Copy(ICfgComplex src, ICfgComplex dest)
        {
            // The checks run in the order tag, version, hash, so the exception names the first
            // mismatch found.
            if (src.Card.Tag!=dest.Card.Tag)
            {
                throw new CfgRepositoryNotEqualsException(
                    "Couldn't copy complex records. Tags not equal:src={0}, dest={1}"
                        .FormatWith(src.Card.Tag, dest.Card.Tag));
            }

            if (src.Card.Version != dest.Card.Version)
            {
                throw new CfgRepositoryNotEqualsException(
                    "Couldn't copy complex records. Version not equal:src={0}, dest={1}"
                        .FormatWith(src.Card.Version, dest.Card.Version));
            }

            if (src.Card.Card.Hash!=dest.Card.Card.Hash)
            {
                throw new CfgRepositoryNotEqualsException(
                    "Couldn't copy complex records. Hash not equal:src={0}, dest={1}"
                        .FormatWith(src.Card.Card.Hash, dest.Card.Card.Hash));
            }

            // Records are copied one at a time in src.Records order, each read awaited before its
            // write; the instance read from src is passed to dest.Write without conversion here.
            foreach (var record in src.Records)
            {
                var val = await src.Read(record.Id);
                await dest.Write(record.Id, val);
            }
        }

        /// <summary>
        /// Builds a plain-text listing: a header with the CID and the current local time, then each
        /// record printed at padding 0 with a tab as the padding unit.
        /// </summary>
        public async Task<string> Print(ICfgComplex dest)
        {
            var sb=new StringBuilder();
            sb.AppendLine("Листинг параметров комплекса CID:"+dest.Card.Tag);
            sb.AppendLine("Дата:"+DateTime.Now);
            foreach (var recordInfo in dest.Records)
            {
                var val = await dest.Read(recordInfo.Id);
                CfgComplexRecordInfo.Print(recordInfo, val, sb, 0, "\t");
            }
            return sb.ToString();
        }
    }

    public class CfgComplexServiceFactory : ServiceFactoryBase<ICfgComplexService>
    {
        /// <summary>
        /// All four arguments are ignored; each call returns a new, stateless service.
        /// </summary>
        public override INetService Create(IUrbNetService urbNet, global::Tormeno.Net.iVirtualNet defaultNet,
            global::Tormeno.Net.iUser netUser, global::Tormeno.Net.VirtualDevice clientDevice)
        {
            return new CfgComplexService();
        }
    }


    /// <summary>
    /// One parameter of a complex, taken from a config profile record: its position, id, title
    /// path, parameter name, map and value type.
    /// </summary>
    public class CfgComplexRecordInfo
    {
        public int Index { get; private set; }


        public int RepoId { get; private set; }


        public string Id { get; private set; }


        public string[] Path { get; private set; }


        public string Title { get; private set; }


        public string ParamName { get; private set; }


        public int Map { get; private set; }


        public bool IsWeak { get; private set; }


        public bool IsReload { get; private set; }


        public iType ValueType { get; private set; }

        /// <summary>
        /// Repo id given to every record built by BuildComplexRecords, so their descriptor
        /// addresses come from Index alone.
        /// </summary>
        public const int ComplexRepoId = 0;


        internal void FillDescriptor(Instance descriptor)
        {
            // The address packs the repo id into the high byte and the index into the low byte:
            // RepoId 0 with Index 5 gives 5, RepoId 1 with Index 5 gives 0x0105 = 261. Both are
            // cut to a byte first, so Index 300 becomes 44.
            byte tag = (byte) RepoId;
            byte item = (byte) Index;
            dynamic value = descriptor.Value;
            value.address = tag << 8 | item;
            value.map = Map;
            value.name = ParamName;
        }


        internal void FillDescriptor(CfgRecordDescriptor descriptor)
        {
            // Same address packing as the overload above, written to typed properties instead of
            // dynamic fields.
            byte tag = (byte) RepoId;
            byte item = (byte) Index;
            descriptor.Address = (tag << 8 | item);
            descriptor.Map = Map;
            descriptor.Name = ParamName;
        }


        /// <summary>
        /// Finds the profile for cid and wraps its records in order with Index 0, 1, 2 and so on. A
        /// lookup failure is rethrown as CfgBuildRecordException with the cause attached; a missing
        /// profile also throws, with no inner exception.
        /// </summary>
        public static CfgComplexRecordInfo[] BuildComplexRecords(int cid)
        {
            ConfigProfile profile;
            try
            {
                var configProfile = ProfileManager.Instance.getProfile<ConfigProfileManager>();
                configProfile.Manager.UpdateRequest = true;

                profile = configProfile.getByCID(cid);
            }
            catch (Exception err)
            {
                var errMessage = String.Format("Exception occur, when build complex repository records for CID={0}", cid);
                throw new CfgBuildRecordException(errMessage, err);
            }

            if (profile == null)
                throw new CfgBuildRecordException(
                    string.Format("Could not build repository records. Profile not found for CID={0}", cid), null);

            var index = 0;
            var res = new List<CfgComplexRecordInfo>();
            foreach (var record in profile.Records)
            {
                res.Add(CreateFromConfigProfile(record, index, ComplexRepoId));
                index++;
            }
            return res.ToArray();
        }

        internal static CfgComplexRecordInfo CreateFromConfigProfile(ConfigProfile.Record record, int index, int repoId)
        {
            // Title "a/b/c" gives Path [a, b, c] and Title "c"; a title without '/' gives a
            // one-element Path equal to Title.
            var res = new CfgComplexRecordInfo
            {
                Index = index,
                RepoId = repoId,
                ValueType = record.type,
                Id = record.id,
                Path = record.title.Split('/'),
                Title = record.title.Split('/').Last(),
                IsWeak = record.weak,
                IsReload = record.reload,
                ParamName = record.param_name,
                Map = record.map
            };

            return res;
        }

        /// <summary>
        /// Lists every known profile as (CID, title) pairs; any failure is wrapped in
        /// CfgBuildRecordException.
        /// </summary>
        public static KeyValuePair<int, string>[] GetCfgTypes()
        {
            try
            {
                return ProfileManager.Instance.getProfile<ConfigProfileManager>().Profiles
                    .Select(a => new KeyValuePair<int, string>(a.CID, a.Define.Title)).ToArray();
            }
            catch (Exception err)
            {
                var errMessage = string.Format("Exception occur, when build complex profiles");
                throw new CfgBuildRecordException(errMessage, err);
            }
        }


        /// <summary>
        /// Runs CRC16 over each record in order: the low byte of Index, the low byte of each
        /// ParamName character, then Map's bits 8 to 15 and bits 0 to 7. Reordering records or
        /// changing a parameter name or map changes the result, while Id, Title and ValueType take
        /// no part; byte casts drop characters above 255 and Map bits above 15.
        /// </summary>
        internal static int CalcHash(CfgComplexRecordInfo[] items)
        {
            ushort res = 30583;
            foreach (var it in items)
            {
                res = global::Tormeno.Net.Libs.CRC16.calc(res, (byte) it.Index);
                foreach (var c in it.ParamName)
                {
                    res = global::Tormeno.Net.Libs.CRC16.calc(res, (byte) c);
                }

                res = global::Tormeno.Net.Libs.CRC16.calc(res, (byte) (it.Map >> 8));
                res = global::Tormeno.Net.Libs.CRC16.calc(res, (byte) it.Map);
            }
            return res;
        }


        /// <summary>
        /// Indents with paddingStr repeated leftpadding times, then passes the value to
        /// InstanceToJson.Print labelled with the path joined by dots (Path [a, b, c] gives
        /// "a.b.c") and one more level of padding.
        /// </summary>
        public static void Print(CfgComplexRecordInfo recordInfo, Instance value, StringBuilder sb, int leftpadding,
            string paddingStr)
        {
            for (var i = 0; i < leftpadding; i++)
            {
                sb.Append(paddingStr);
            }

            var str = string.Join(".", recordInfo.Path);

            InstanceToJson.Print(value, sb, str ,leftpadding+1,paddingStr);
        }
    }
}
