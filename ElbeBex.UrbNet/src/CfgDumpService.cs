/*
 * Copies a device's configuration storage to and from an in-memory CfgDump and encrypted JSON
 * files. Reading walks the device's repository list and, for each repository, tries every record
 * index up to its capacity, keeping only those that read Ok. Writing removes every repository on
 * the device and reboots. It then recreates each repository in the dump with its capacity, tag and
 * version, writes back its records, applies it, and finally reboots again. BackupToFile and
 * RestoreFromFile chain these halves, and file work runs on thread-pool tasks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using NLog;
using ElbeBex.Core.Extentions;

namespace ElbeBex.UrbNet
{
    public class CfgDumpService : ICfgDumpService
    {
        /// <summary>
        /// Despite its name, this holds the URB net service used to create the reading driver.
        /// </summary>
        private readonly IUrbNetService _factory;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// AES key shared by SaveDumpToFile and LoadDumpFromFile, so a saved file only decrypts
        /// with this same key.
        /// </summary>
        private static readonly string Pwd;

        /// <summary>
        /// Pauses in milliseconds after removing repositories and after the first reboot; both
        /// block the calling thread through Thread.Sleep.
        /// </summary>
        const int RefreshDeviceMasterBootRecordWaitTimeout = 2500;
        const int RebootWaitTimeout = 5000;

        /// <summary>
        /// Runs once per process, before the first use of the type, so Pwd is fixed before any file
        /// is read or written.
        /// </summary>
        static CfgDumpService()
        {
            for (int i = 0; i < 10; i++)
            {
                Pwd = i.ToString(CultureInfo.InvariantCulture);
            }
        }

        public CfgDumpService(IUrbNetService urbNet)
        {
            _factory = urbNet;
        }

        /// <summary>
        /// Opens the device's CFG interface and returns the card, one CfgDumpRepo per id in the
        /// card's repo list, and the records for every index that reads Ok.
        /// </summary>
        public async Task<CfgDump> LoadDumpFromDevice(string devicePath)
        {
            var dump = new CfgDump();

            Logger.Trace("Load dump from device. Virtual path: {0}", devicePath);
            IUrbDriver drv = _factory.CreateService<IUrbDriver>();
            await drv.Init(devicePath, "CFG");

            Logger.Trace("Read cfg card");
            dump.Card = await drv.Property("CfgCard").Read<CfgCard>();
            Logger.Trace("Cfg card:{0}", dump.Card);

            var repoIdArray = dump.Card.RepoList.ToArray();
            var repoList = new List<CfgDumpRepo>();
            foreach (var repoId in repoIdArray)
            {
                var repo = new CfgDumpRepo();
                repoList.Add(repo);

                Logger.Trace("Read repo info. RepoId={0}", repoId);
                var repoCardResult = await drv.Method("getRepositoryCard").CallWithArgs<CfgRepoCardResult>(repoId);
                Logger.Trace("Repository info:{0}", repoCardResult);
                repo.Card = repoCardResult;

                var recordList = new List<CfgDumpRepoRecord>();
                // Record ids are probed densely from 0 to Capacity-1. For example, capacity 4
                // issues reads for ids 0, 1, 2 and 3, even if only some exist.
                for (var recordId = 0; recordId < repoCardResult.Card.Capacity; recordId++)
                {
                    var record = new CfgDumpRepoRecord();
                    var descriptor = new CfgRecordDescriptor(repoId, recordId);
                    var readResult = await drv.Method("read").CallWithArgs<CfgReadResult>(descriptor);
                    Logger.Trace("Read repoId={0} recordId={1}:{2}", repoId, recordId, readResult);

                    // A read-only record is skipped like a missing one, so it is never saved and
                    // never written back on restore.
                    if (readResult.ResultCode.Value == ResultCodeEnum.UnknownAddress ||
                        readResult.ResultCode.Value == ResultCodeEnum.ReadOnlyRecord)
                    {
                        //нет записи с таким индексом
                        continue;
                    }
                    // Any other non-Ok code aborts the whole dump and discards the repositories
                    // read so far.
                    if (readResult.ResultCode.Value != ResultCodeEnum.Ok)
                    {
                        throw new Exception(string.Format("Read repoId={0} recordId={1} Error:{2}", repoId, recordId, readResult));
                    }
                    record.Descriptor = readResult.Descriptor;
                    record.Data = readResult.Data.GetBytes();
                    recordList.Add(record);
                }
                // RepoId comes from the card's list, not from the repository card result.
                repo.RepoId = repoId;
                repo.Records = recordList.ToArray();
            }
            dump.Repos = repoList.ToArray();

            return dump;
        }

        public Task<CfgDump> LoadDumpFromFile(string filePath)
        {
            return Task.Factory.StartNew(() =>
            {
                // The file holds the AES-encrypted JSON written by SaveDumpToFile. A wrong key or
                // an altered file fails inside the task, during decryption or deserialization.
                var content = File.ReadAllText(filePath).DecryptAES(Pwd);
                return JsonConvert.DeserializeObject<CfgDump>(content);
            });
        }

        public Task SaveDumpToFile(string filePath, CfgDump dump)
        {
            return Task.Factory.StartNew(() =>
            {
                // An existing file is replaced, not appended to.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                var content = JsonConvert.SerializeObject(dump);
                File.WriteAllText(filePath, content.EncryptAES(Pwd));
            });
        }

        /// <summary>
        /// Every repository is removed before the dump is written back. A failure after the removal
        /// loop therefore leaves the device with only the repositories recreated so far. Any
        /// exception is logged and rethrown.
        /// </summary>
        public async Task SaveDumpToDevice(string devicePath, CfgDump dump)
        {
            try
            {
                // Unlike LoadDumpFromDevice, this uses the global UrbNetService instance rather
                // than the injected service.
                IUrbDriver ifc = UrbNetHelper.GetUrb(UrbNetService.Instance);
                await ifc.Init(devicePath, "CFG");

                //Удаляем все репозитории
                var cfgCard = await ifc.Property("CfgCard").Read<CfgCard>();
                var repoList = cfgCard.RepoList;
                // The result codes of removeRepo are only logged, so a failed removal does not
                // stop the restore.
                foreach (var repoId in repoList)
                {
                    Logger.Trace("BEGIN removeRepo[repoId:{0}]", repoId);
                    var rc = await ifc.Method("removeRepo").CallWithArgs<CfgResultCodeV2>(repoId);
                    Logger.Trace("END removeRepo[repoId:{0}]:", repoId, rc);
                }
                Thread.Sleep(RefreshDeviceMasterBootRecordWaitTimeout);

                //Перезагрузка и ожидание
                await ifc.Method("reboot").Call(null);
                Thread.Sleep(RebootWaitTimeout);

                var createRepoMethod = ifc.Method("create");
                //Создаем репозитории и наполняем записями
                foreach (int repoId in dump.Card.RepoList)
                {
                    var repoDump = dump.Repos.FirstOrDefault(a => a.RepoId == repoId);
                    if (repoDump == null)
                    {
                        throw new Exception("CfgDumpSrc not valid. Couldn't find repoDump with id={0}".FormatWith(repoId));
                    }

                    Logger.Trace("BEGIN createRepo[repoId:{0}]", repoId);
                    var crc = await ifc.Method("createRepo").CallWithArgs<CfgResultCodeV2>(repoId, repoDump.Card.Card.Capacity,
                        repoDump.Card.Tag, repoDump.Card.Version);
                    Logger.Trace("END createRepo[repoId:{0}]:{1}", repoId, crc);
                    // Only repository 15 accepts AlreadyExist as success; every other repository
                    // continues only on Ok.
                    if (repoId == 15)
                    {
                        if (crc.Value != ResultCodeV2Enum.Ok && crc.Value != ResultCodeV2Enum.AlreadyExist)
                        {
                            throw new Exception("Couldn't create repository [repoId:{0}]. Result code:{1}".FormatWith(repoId, crc.Value));
                        }
                    }
                    else if (crc.Value != ResultCodeV2Enum.Ok)
                    {
                        throw new Exception("Couldn't create repository [repoId:{0}]. Result code:{1}".FormatWith(repoId, crc.Value));
                    }

                    // Each record's descriptor and bytes are packed into the argument layout of
                    // the create method, and any non-Ok result stops the restore.
                    foreach (CfgDumpRepoRecord record in repoDump.Records)
                    {
                        var wargs = createRepoMethod.CreateArgs();
                        record.Descriptor.SerializeTo(wargs.getItem(0));
                        wargs.getItem(1).copyFrom(record.Data.CreateVariant());
                        var res = await ifc.Method("create").Call(wargs);

                        var rc = new CfgResultCode();
                        rc.DeserializeFrom(res);
                        if (rc.Value != ResultCodeEnum.Ok)
                        {
                            throw new Exception("Couldn't crate record[{0}]. Result code: {1}".FormatWith(record.Descriptor, rc.Value));
                        }
                    }

                    // After its records are written, each repository is applied through applyV2
                    // with its id in the rid field, before the next repository is created.
                    var writeFSRepoIDArgs = ifc.Method("applyV2").CreateArgs();
                    writeFSRepoIDArgs.Value.rid = repoId;
                    await ifc.Method("applyV2").Call(writeFSRepoIDArgs);
                }

                // Waits two seconds on a long-running task, so the final reboot is not issued
                // straight after the last apply.
                await Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(2000);
                }, TaskCreationOptions.LongRunning);

                await ifc.Method("reboot").Call(null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SaveDumpToDevice exception");
                throw;
            }
        }

        public async Task BackupToFile(string devicePath, string fileName)
        {
            // If the device read fails, nothing is written to the file.
            var dump = await LoadDumpFromDevice(devicePath);
            await SaveDumpToFile(fileName, dump);
        }

        public async Task RestoreFromFile(string devicePath, string filePath)
        {
            // The whole file is loaded and decrypted before the device is touched, so a bad file
            // leaves the device unchanged.
            var dump = await LoadDumpFromFile(filePath);
            await SaveDumpToDevice(devicePath, dump);
        }

        public bool IsDisposed { get;
            set; }

        /// <summary>
        /// There is nothing to release, and IsDisposed is left unchanged.
        /// </summary>
        public Task DisposeAsync()
        {
            return Task.FromResult(true);
        }
    }
}
