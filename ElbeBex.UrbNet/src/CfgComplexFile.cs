/*
 * Holds one complex configuration as a map from record id to typed value and stores it as
 * AES-encrypted JSON. CreateNew, Open or RestoreFromFile builds the record list for a CID from the
 * config profile, fills Card and populates _values. Read and Write then work on that map, and Save
 * writes it back to the path set at creation or opening. Open rejects a file whose stored hash or
 * value count disagrees with the current profile, while RestoreFromFile accepts such files and
 * reports which records were parsed, new or failed. Changes to Records, Card and _values are made
 * under _lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;


namespace ElbeBex.UrbNet
{
    /// <summary>
    /// Shape of a saved complex before encryption: the profile CID, the layout hash from CalcHash,
    /// and each record's value as a string keyed by record id.
    /// </summary>
    public class CfgFileFormat
    {
        public int Cid { get; set; }
        public int Hash { get; set; }

        public Dictionary<string,string> Values { get; set; }
    }

	public class CfgComplexFile:ICfgComplexFile
	{
	    private readonly object _lock = new object();
	    /// <summary>
	    /// Key string passed to EncryptAES in Save and to DecryptAES in Open and RestoreFromFile;
	    /// it is static, so every instance uses the same value.
	    /// </summary>
	    private static readonly string Sync;
	    private readonly Dictionary<string, Instance> _values = new Dictionary<string, Instance>();


	    static CfgComplexFile()
	    {
	        // Each pass overwrites Sync, so only the value from the final iteration is kept.
	        for (var i = 0; i < 10; i++)
	        {
	            Sync = i.ToString(CultureInfo.InvariantCulture);
	        }
	    }


        /// <summary>
        /// Path that Save writes to; CreateNew and Open set it.
        /// </summary>
        private string _existFilePath;

        public Task CreateNew(string fileName, int cid)
        {
            // The null check runs inside the task, so a null fileName surfaces as a faulted task
            // when awaited rather than as an immediate throw.
            var res = Task.Factory.StartNew(() =>
            {
                if (fileName == null)
                {
                    throw new ArgumentNullException("fileName");
                }
                _existFilePath = fileName;

                lock (_lock)
                {
                    // The profile's record order fixes each record's Index, which feeds both the
                    // hash and the descriptor addresses.
                    Records = CfgComplexRecordInfo.BuildComplexRecords(cid);
                    var hash = CfgComplexRecordInfo.CalcHash(Records);
                    Card = new CfgRepoCardResult
                    {
                        ResultCode = new CfgResultCodeV2
                        {
                            Value = ResultCodeV2Enum.Ok
                        },
                        Tag = cid,
                        Version = 1,
                        Card = new CfgRepCard
                        {
                            Capacity = Records.Length,
                            Hash = hash,
                            Records = Records.Length,
                            SimpleMode = false,
                            Valid = true
                        }
                    };

                    foreach (var rec in Records)
                    {
                        // Each record starts with a fresh default instance of its type; Add throws
                        // if the id is already present, whether from an earlier load on this
                        // instance or a repeated id in the profile.
                        _values.Add(rec.Id, rec.ValueType.instantiate());
                    }
                }

            });
            return res;
        }

        public async Task Open(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            _existFilePath = fileName;
            var format = JsonConvert.DeserializeObject<CfgFileFormat>(File.ReadAllText(fileName).DecryptAES(Sync));
            // A file with no Values entry is treated as holding none, which then fails the count
            // check below unless the profile has no records.
            format.Values = format.Values ?? new Dictionary<string, string>();
            DisplayName = fileName;

            lock (_lock)
            {
                Records = CfgComplexRecordInfo.BuildComplexRecords(format.Cid);
                var hash = CfgComplexRecordInfo.CalcHash(Records);
                // The stored hash must match the hash of the profile's current layout, so any
                // change to indexes, parameter names or maps makes older files fail here, while
                // RestoreFromFile still loads them.
                if (format.Hash != hash)
                {
                    throw new CfgWrongRepoTypeException("Complex hash is invalid. File hash={0}. Db hash={1}"
                        .FormatWith(format.Hash, hash));
                }

                // Equal counts do not guarantee equal keys: if the file holds an id the profile
                // lacks, the lookup below throws KeyNotFoundException.
                if (format.Values.Count != Records.Length)
                {
                    throw new CfgWrongRepoTypeException(
                        "Complex records count not equals: file={0}, db={1}"
                            .FormatWith(format.Values.Count, Records.Length));
                }
                Card = new CfgRepoCardResult
                {
                    ResultCode = new CfgResultCodeV2
                    {
                        Value = ResultCodeV2Enum.Ok
                    },
                    Tag = format.Cid,
                    Version = 1,
                    Card = new CfgRepCard
                    {
                        Capacity = Records.Length,
                        Hash = format.Hash,
                        Records = Records.Length,
                        SimpleMode = false,
                        Valid = true
                    }
                };
                foreach (var rec in Records)
                {
                    var val = rec.ValueType.instantiate();
                    var valstr = format.Values[rec.Id];
                    // An exception from parse ends the load with _values holding only the records
                    // added before it.
                    val.parse(valstr);
                    _values.Add(rec.Id, val);
                }
            }

        }

        #region implementation of AsyncDisposable


        public bool IsDisposed { get; set; }
        /// <summary>
        /// Only sets the flag; nothing in this class checks IsDisposed.
        /// </summary>
        public Task DisposeAsync()
        {
            var res = Task.Factory.StartNew(() =>
            {
                IsDisposed = true;
            });
            return res;
        }

        #endregion


        #region implementation of iCfgRepoFile

        public string DisplayName { get; private set; }


        public Task Save()
        {
            var res = Task.Factory.StartNew(() =>
            {
                lock (_lock)
                {
                    // The whole file is rewritten from _values each time, so a failure after this
                    // delete leaves no file at the path.
                    if (File.Exists(_existFilePath)) File.Delete(_existFilePath);


                    var fileData = new CfgFileFormat
                    {
                        Cid = Card.Tag,
                        Hash = Card.Card.Hash,
                        Values = new Dictionary<string, string>()
                    };

                    foreach (var kvPair in _values)
                    {
                        // Values are stored as ToString output; Open and RestoreFromFile feed
                        // these strings back into parse.
                        fileData.Values.Add(kvPair.Key, kvPair.Value.ToString());
                    }

                    var str = JsonConvert.SerializeObject(fileData, Formatting.Indented)
                        .EncryptAES(Sync);
                    File.WriteAllText(_existFilePath, str);
                }
            });
            return res;
        }

        public Task Cancel()
        {
            // Nothing is undone; returns an already completed task.
            return Task.FromResult(true);
        }

        public CfgRepoCardResult Card { get; private set; }

        public CfgComplexRecordInfo[] Records { get; private set; }

        #endregion

        public Task Write(string id, Instance value)
        {
            var res = Task.Factory.StartNew(() =>
            {
                lock (_lock)
                {
                    // The indexer replaces an existing value or adds a new id without consulting
                    // Records; the typed overload below is the one that validates the id.
                    _values[id] = value;
                }
            });
            return res;
        }

        public Task Write<T>(string id, T value) where T : IUrbSerializable
        {
            // The id must be in Records; the value is serialized into a fresh instance of that
            // record's declared type before being stored.
            var desc = Records.FirstOrDefault(a => a.Id == id);
            if (desc == null)
            {
                throw new CfgNotExistIdException(id);
            }

            var target = desc.ValueType.instantiate();
            value.SerializeTo(target);
            return Write(id, target);
        }


        public Task<Instance> Read(string id)
        {
            // A missing id makes the indexer throw KeyNotFoundException, which surfaces as a
            // faulted task.
            return Task.Factory.StartNew(() => _values[id]);
        }

        public async Task<T> Read<T>(string id) where T : IUrbDeserializable, new()
        {
            // T is built with its parameterless constructor and then fills itself from the stored
            // instance.
            var res = new T();
            var desc = await Read(id);
            res.DeserializeFrom(desc);
            return res;
        }

        /// <summary>
        ///     Пробует прочитать БД заново из указанного файла. 
        /// </summary>
        public Task<RestoreFromFileInfo> RestoreFromFile(string fileName)
        {
            // The method is not async, so reading, decrypting or JSON errors are thrown directly
            // to the caller; unlike Open, the file's hash and value count are never checked.
            var content = File.ReadAllText(fileName)
                            .DecryptAES(Sync);

            var res = new RestoreFromFileInfo();

            var format = JsonConvert.DeserializeObject<CfgFileFormat>(content);
            format.Values = format.Values ?? new Dictionary<string, string>();
            DisplayName = fileName;

            lock (_lock)
            {
                Records = CfgComplexRecordInfo.BuildComplexRecords(format.Cid);
                var hash = CfgComplexRecordInfo.CalcHash(Records);
                // Card takes the freshly computed hash rather than format.Hash, so a later Save
                // writes a hash that Open accepts for the current profile.
                Card = new CfgRepoCardResult
                {
                    ResultCode = new CfgResultCodeV2
                    {
                        Value = ResultCodeV2Enum.Ok
                    },
                    Tag = format.Cid,
                    Version = 1,
                    Card = new CfgRepCard
                    {
                        Capacity = Records.Length,
                        Hash = hash,
                        Records = Records.Length,
                        SimpleMode = false,
                        Valid = true
                    }
                };

                foreach (var rec in Records)
                {
                    var val = rec.ValueType.instantiate();

                    // Each current profile record is matched by id; ids present only in the file
                    // are ignored.
                    if (format.Values.ContainsKey(rec.Id))
                    {
                        var valstr = format.Values[rec.Id];
                        try
                        {
                            val.parse(valstr);
                            res.SuccessRecords.Add(rec);
                        }
                        catch (Exception err)
                        {
                            // A value that fails to parse is recorded with its exception, and the
                            // instance is still stored below so Read finds the id.
                            res.ParseError.Add(new KeyValuePair<CfgComplexRecordInfo, Exception>(rec, err));
                        }
                    }
                    else
                    {
                        // A record with no saved value keeps its default instance and is reported
                        // as new.
                        res.NewRecords.Add(rec);
                    }
                    _values.Add(rec.Id, val);
                }
            }
            return Task.FromResult(res);
        }
	}
}
