/*
 * Moves configuration records between local typed instances and a device's configuration
 * repository, which is reached through an Urb driver. It also has helpers that turn an Instance
 * into a byte array and back. A CfgComplexDevice is prepared by Open or by CreateNew. Open
 * attaches to an existing repository and checks its card, complex id and record hash against
 * records built locally. CreateNew rebuilds the repository from those records, then applies the
 * changes and reboots the device. Both set the driver field and the Records array that the read,
 * write, save, cancel, reboot and rollback calls rely on.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    /// <summary>
    /// Extension helpers that move an Instance's serialized form through a SerialStream created
    /// with an initial size of 256.
    /// </summary>
    public static class InstanceExtentions
    {
        /// <summary>
        /// Has the instance save itself into a new stream, then copies memberStream.Length bytes
        /// out of it into an array of exactly that size.
        /// </summary>
        public static byte[] GetBytes(this Instance instance)
        {
            var memberStream = new global::Tormeno.Net.Libs.SerialStream(256);
            instance.save(memberStream);
            var res = new byte[memberStream.Length];
            memberStream.read(res, 0, memberStream.Length);
            return res;
        }

        /// <summary>
        /// Does the reverse of GetBytes: the whole array is written into a new stream and the
        /// instance loads from it. A null array throws when data.Length is read.
        /// </summary>
        public static void SetBytes(this Instance instance, byte[] data)
        {
            var memberStream = new global::Tormeno.Net.Libs.SerialStream(256);
            memberStream.write(data, 0, data.Length);
            instance.load(memberStream);
        }

        /// <summary>
        /// Creates an empty variant and fills it from the bytes, so the data must be in the layout
        /// that a variant's load reads.
        /// </summary>
        public static Instance CreateVariant(this byte[] data)
        {
            var variant = Types.variant.instantiate();
            variant.SetBytes( data);
            return variant;
        }
    }

    public class CfgComplexDevice : ICfgComplexDevice
    {
        #region Private Fields

        /// <summary>
        /// Driver bound to the device's "CFG" interface. It stays null until Open or CreateNew
        /// runs, and each operation that checks it throws "Cfg driver not initialized" while it is
        /// null.
        /// </summary>
        IUrbDriver _cfgIfc;
        /// <summary>
        /// Device entry from the map service. Its Cid is used both to build the local record set
        /// and to check the repository tag.
        /// </summary>
        DeviceInfo _deviceInfo;

        #endregion //Private Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets the is disposed.
        /// </summary>
        /// <value>
        /// The is disposed.
        /// </value>
        public bool IsDisposed { get; set; }

        /// <summary>
        /// Disposes the asynchronous.
        /// </summary>
        /// <returns></returns>
        public Task DisposeAsync()
        {
            // The flag is set before disposal starts. When no driver was ever created, an already
            // completed task is returned so that callers can always await.
            IsDisposed = true;
            return _cfgIfc?.DisposeAsync() ?? Task.FromResult(0);

        }

        public string DevicePath { get; private set; }
        public async Task Open(string virtualPath)
        {
            DevicePath = virtualPath;
            // The device is looked up before the driver is initialised, because its Cid is needed
            // for the checks below.
            _deviceInfo = await UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice(virtualPath);
            _cfgIfc = UrbNetHelper.GetUrb(UrbNetService.Instance);
            await _cfgIfc.Init(virtualPath, "CFG");
             // Gets the repository card with argument 0. The result has a result code, a tag, and
             // a card with Valid and Hash.
             this.Card = await UrbMethodHelper.CallWithArgs<CfgRepoCardResult>(_cfgIfc.Method("getRepositoryCard"), 0);
            if (Card.ResultCode.Value == ResultCodeV2Enum.UnknownFolder)
            { throw new CfgWrongRepoHashException("Complex folder not exist"); }

            // Validity is checked after the unknown-folder result code, so a missing repository
            // is not reported as an internal error.
            if (!Card.Card.Valid)
             { throw new CfgInternalDeviceException("Internal device error. Repository is invalid");}


            // By this point an unknown folder and an invalid card have already been reported, so
            // any other result code that is not Ok ends up here.
            if (Card.ResultCode.Value != ResultCodeV2Enum.Ok)
            { throw new CfgInternalDeviceException("Internal device error. Couldn't get repository card. Result code ={0}".FormatWith(Card.ResultCode.Value)); }
            // The repository tag must equal the complex id from the map. For example, a map Cid of
            // 7 with a tag of 9 raises CfgWrongRepoHashException.
            if (Card.Tag != _deviceInfo.Cid)
            { throw new CfgWrongRepoHashException("Complex id is invalid. Device complex id={0}. Repository id={1}".FormatWith(_deviceInfo.Cid, Card.Tag)); }

          
           // The record set is built from the Cid and then hashed. A device hash that differs
           // means the repository layout is not the one this code builds. Records is assigned
           // before the comparison, so it is set even when the exception is thrown.
           this.Records = CfgComplexRecordInfo.BuildComplexRecords(_deviceInfo.Cid);
           var localHash = CfgComplexRecordInfo.CalcHash(this.Records);
            if (Card.Card.Hash!= localHash )
            { throw new CfgWrongRepoHashException("Complex hash is invalid. Device hash={0}. Local hash={1}".FormatWith(Card.Card.Hash, localHash)); }
        }

        public async Task CreateNew(string virtualPath)
 
        {
            // Unlike Open, this path also takes DisplayName from the device entry.
            _deviceInfo = await UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice(virtualPath);
            this.DisplayName = _deviceInfo.DisplayName;
            _cfgIfc = UrbNetHelper.GetUrb(UrbNetService.Instance);
            await _cfgIfc.Init(virtualPath, "CFG");
            // A failure to remove is ignored so that creation goes ahead when there is no old
            // repository to remove.
            try
            { await UrbMethodHelper.CallWithArgs(_cfgIfc.Method("removeRepo"), 0); }
            catch { };
            this.Records = CfgComplexRecordInfo.BuildComplexRecords(_deviceInfo.Cid);
            // The repository is sized from the local record set. For example, 12 built records
            // pass 12 as the count, together with the Cid.
            await UrbMethodHelper.CallWithArgs(_cfgIfc.Method("createRepo"), 0, this.Records.Length, _deviceInfo.Cid, 1);
            var create = _cfgIfc.Method("create");
            // Each record is created from its descriptor plus a fresh default instance of its
            // value type, cast into the variant "data" argument. The first result that is not Ok
            // throws before Save is reached.
            foreach (var recordInfo in this.Records )
            {
                var args = create.CreateArgs();
                recordInfo.FillDescriptor(args.Value.desc);
                ((VariantInstance)args.getItem("data")).castFrom(recordInfo.ValueType.instantiate());
                var result = await UrbMethodHelper.CallWithResult<CfgResultCode>(create, args);
                if (result.Value != ResultCodeEnum.Ok)
                    throw new Exception($"Could'n create record {recordInfo}. Result code:{result}");
            }
            // Applies the new repository and then reboots, in that order. Reboot checks nothing
            // more than the driver.
            await Save();
            await Reboot();
        }

        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        public string DisplayName { get; private set; }


        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <exception cref="Exception">
        /// Cfg driver not initialized
        /// or
        /// </exception>
        public async Task Save()
        {
            if (_cfgIfc == null)
                throw new Exception("Cfg driver not initialized");
            // Commits pending changes on the device. Any result other than Ok throws.
            var result = await UrbMethodHelper.CallWithArgs<CfgResultCode>(_cfgIfc.Method("apply"));
            if (result.Value != ResultCodeEnum.Ok)
                throw new Exception("Could't apply changes. Result code:{0}".FormatWith(result.Value));
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        /// <exception cref="Exception">
        /// Cfg driver not initialized
        /// or
        /// </exception>
        public async Task Cancel()
        {
            if (_cfgIfc == null)
                throw new Exception("Cfg driver not initialized");
            // Discards pending changes through "rollback". Any result other than Ok throws.
            var result = await UrbMethodHelper.CallWithArgs<CfgResultCode>(_cfgIfc.Method("rollback"));
            if (result.Value != ResultCodeEnum.Ok)
                throw new Exception("Could't rollback changes. Result code:{0}".FormatWith(result.Value));
        }

        /// <summary>
        /// Gets or sets the card.
        /// </summary>
        /// <value>
        /// The card.
        /// </value>
        public CfgRepoCardResult Card { get; private set; }


        /// <summary>
        /// Gets the records.
        /// </summary>
        /// <value>
        /// The records.
        /// </value>
        public CfgComplexRecordInfo[] Records { get; private set; }

        /// <summary>
        /// Shared path for every write. It rejects null arguments, checks the driver, and finds the
        /// record by Id. It then fills the method's descriptor and "data" arguments and requires an
        /// Ok result code.
        /// </summary>
        async Task InternalWrite(string id, Instance value, bool withUpdate)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            if (value == null) throw new ArgumentNullException(nameof(value));

            if (_cfgIfc == null)
                throw new Exception("Cfg driver not initialized");

            // withUpdate picks the device method "update" instead of "write". The public wrappers
            // decide which one is used.
            var write = withUpdate ? _cfgIfc.Method("update") : _cfgIfc.Method("write");
            // A record is matched by Id. If two records share an Id, the first one wins.
            var descInfo = this.Records.FirstOrDefault(a => a.Id == id);
            if (descInfo == null)
                throw new Exception("Couldn't write cfg record:{0}. Descriptor not found on local db".FormatWith(id));

            var args = write.CreateArgs();

            descInfo.FillDescriptor(args.Value.desc);
            ((VariantInstance)args.getItem("data")).castFrom(value);
            var result = await UrbMethodHelper.CallWithResult<CfgResultCode>(write, args);
            if (result.Value != ResultCodeEnum.Ok)
                throw new CfgInternalDeviceException("Couldn't write cfg record:{0}. Result code:{1}".FormatWith(id, result.Value));
        }

        /// <summary>
        /// Writes the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// id
        /// or
        /// value
        /// </exception>
        /// <exception cref="System.Exception">
        /// Cfg driver not initialized
        /// or
        /// </exception>
        public Task Write(string id, Instance value)
        {
            // Public writes go through the "update" method.
            return InternalWrite(id, value, true);
        }

        /// <summary>
        /// Writes the specified identifier.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id">The identifier.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        /// <exception cref="CfgNotExistIdException"></exception>
        public Task Write<T>(string id, T value) where T:IUrbSerializable
        {
            // An unknown id raises CfgNotExistIdException here, rather than the generic exception
            // from InternalWrite. The value is serialized into a fresh instance of the record's
            // own value type.
            var descInfo = this.Records.FirstOrDefault(a => a.Id == id);
            if (descInfo == null)
                throw new CfgNotExistIdException(id);
            var variant = descInfo.ValueType.instantiate();
            value.SerializeTo(variant);
            return InternalWrite(id, variant, true);
        }

        /// <summary>
        /// Writes the without update.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public Task WriteWithoutUpdate(string id, Instance value)
        {
            // The only entry point that uses the device's "write" method instead of "update".
            return InternalWrite(id, value, false);
        }
        /// <summary>
        /// Reads the input value from untypes stream
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <exception cref="System.Exception">
        /// Cfg driver not initialized
        /// or
        /// </exception>
        public async Task<Instance> Read(string id)
        {
            
            if (id == null) throw new ArgumentNullException(nameof(id));

            if (_cfgIfc == null)
                throw new Exception("Cfg driver not initialized");
             var desc = this.Records.FirstOrDefault(a => a.Id == id);
            if (desc == null)
                throw new Exception("Couldn't write cfg record:{0}. Descriptor not found on local db".FormatWith(id));
            // The argument set and the call both come from Method("read"), and the descriptor is
            // filled from the local record.
            var args = _cfgIfc.Method("read").CreateArgs();
            desc.FillDescriptor(args.Value.desc);

            var result = await _cfgIfc.Method("read").Call(args);
            // Here the result code is read as a string and compared with "Ok". The write paths
            // compare a typed enum value instead.
            if ((string)result.Value.result_code != "Ok")
                throw new Exception("Could not read record {0}. Result code:{1}".FormatWith(id, (string)result.Value.result_code));
            // The variant "data" is cast into a fresh instance of the record's value type, so the
            // caller gets the type declared in Records.
            var res = desc.ValueType.instantiate();
            ((VariantInstance)result.getItem("data")).castTo(res);
            return res;

        }

        /// <summary>
        /// Reads the input value from untypes stream
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<T> Read<T>(string id)  where T: IUrbDeserializable, new()
        {
            // Reads the untyped instance through Read(string) and then lets a new T deserialize
            // itself from it. Failures therefore surface from Read(string).
            var res = new T();
            var old = await this.Read(id);
            res.DeserializeFrom(old );
            return res;

        }

        /// <summary>
        /// Reboots device and awaits reconnect
        /// </summary>
        /// <exception cref="Exception">
        /// Cfg driver not initialized
        /// </exception>
        public async Task Reboot()
        {
            if (_cfgIfc == null)
                throw new Exception("Cfg driver not initialized");

            // The wait is based on time alone: 2000 ms before the reboot call and 5000 ms after
            // it, seven seconds in all.
            await Task.Delay(2000);
            await _cfgIfc.Method("reboot").Call(null);
            await Task.Delay(5000);
        }

        /// <summary>
        /// Rollbacks this instance.
        /// </summary>
        /// <exception cref="Exception">
        /// Cfg driver not initialized
        /// </exception>
        public async Task Rollback()
        {
            if (_cfgIfc == null)
                throw new Exception("Cfg driver not initialized");
            var result = await _cfgIfc.Method("rollback").Call(null);
        }

        #endregion //Public Properties

    }
}
