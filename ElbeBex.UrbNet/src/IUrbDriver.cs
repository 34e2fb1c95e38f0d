/*
 * Declares the enums and interfaces through which drivers and services of the network layer are
 * reached. They cover a generic driver of named methods and properties used by DynamicInterface,
 * device-specific drivers, configuration and dump services, and services that publish changes as
 * IObservable streams. Most interfaces combine INetService with the IAsyncDisposable declared
 * here, whose DisposeAsync returns a Task and whose IsDisposed reports whether disposal was
 * requested. Nearly all device operations return a Task, so callers await them or block on them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using ElbeBex.Core.Common;

namespace ElbeBex.UrbNet
{
    /// <summary>
    /// No values are given, so the members are 0 through 4 in order and default(ComplexStateEnum)
    /// is Off. Inserting a member renumbers every later one, which matters wherever these values
    /// are stored or compared as integers.
    /// </summary>
    public enum ComplexStateEnum
    {
        Off,
        On,
        On1Action,
        On2Action,
        OffAction
    }

    /// <summary>
    /// Disconnected is 0, so it is the default value.
    /// </summary>
    public enum ConnectionStateEnum
    {
        Disconnected,
        Downgrade,
        Connected,
    }

    public enum DeviceMapEventType
    {
        AddDevice,
        RemoveDevice,
        InfoUpdated
    }

    /// <summary>
    /// Channel1 is 0 and Channel2 is 1, so the numeric value is the channel number minus one.
    /// </summary>
    public enum FFMChannelNumberEnum
    {
        Channel1,
        Channel2
    }

    /// <summary>
    /// Search is 0 and so is the default. Unknown is 7, the last value, not the default.
    /// </summary>
    public enum FFMCommissioningStateEnum
    {
        Search,
        Capture,
        Absence,
        LowSignal,
        Calibr,
        CalibrFail,
        Finish,
        Unknown,
    }

    /// <summary>
    /// Kit1 is 0 and Kit2 is 1. Every IDME2Driver query except Init takes one of them, so each kit
    /// is read separately.
    /// </summary>
    public enum DME2Kit
    {
        Kit1,
        Kit2,
    }

    /// <summary>
    /// None is 0, so an unset DMEStatus reads as None.
    /// </summary>
    public enum DMEStatus
    {
        None,
        Ok,
        Warning,
        NotWork,
        Alarm,
    }

    /// <summary>
    /// Inside this namespace the name IAsyncDisposable binds to this interface and not to any
    /// System type of that name, because types of the enclosing namespace take precedence over
    /// using imports.
    /// </summary>
    public interface IAsyncDisposable
    {
        /// <summary>
        /// Dispose has been called
        /// </summary>
        bool IsDisposed { get; }
        /// <summary>
        /// Dispose the object
        /// </summary>
        /// <returns></returns>
        Task DisposeAsync();
    }

    /// <summary>
    /// Create returns the general INetService, built from the network service, a default virtual
    /// net, a user and a client device. ServiceType is an ordinary Type property next to it.
    /// </summary>
    public interface INetServiceFactory : IAsyncDisposable
    {
        Type ServiceType { get; }
        INetService Create(
            IUrbNetService urbNet, 
            iVirtualNet defaultNet,
            iUser netUser,
            VirtualDevice clientDevice);
    }

    /// <summary>
    /// Adds DisposeOnceAsync on top of DisposeAsync. Four services below derive from it:
    /// IEventService, IDeviceMapService, IUddbInfoService and IInfraDeviceMapService.
    /// </summary>
    public interface INetSingletonService : INetService, IAsyncDisposable
    {
        Task DisposeOnceAsync();
    }
    /// <summary>
    /// Needed, together with a parameterless constructor, by the new() constraint of
    /// ICfgComplex.Read&lt;T&gt;.
    /// </summary>
    public interface IUrbDeserializable
    {
        void DeserializeFrom(Instance inst);
    }

    /// <summary>
    /// DynamicInterface expects Methods to hold the names that Method accepts, since it checks
    /// Methods.Contains before calling Method. It calls Property(name) for any member name, without
    /// consulting Properties.
    /// </summary>
    public interface IUrbDriver : INetService, IAsyncDisposable
    {
        string Title { get; }
        string Description { get; }
        Task Init(string devicePath, string ifcName);
        /// <summary>
        /// Same as Init, with an extra int vid argument.
        /// </summary>
        Task InitNotExist(string devicePath, string ifcName, int vid);
        IEnumerable<string> Methods { get; }
        IUrbMethod Method(string name);
        IEnumerable<string> Properties { get;}
        string VirtualPath { get; }
        IUrbProperty Property(string name);
    }

    public interface IRtcDriver : INetService, IAsyncDisposable
    {
        Task Init(string devicePath);
        Task<DateTime> ReadDateTime();
        Task WriteDateTime(DateTime dateTime);
        Task<RtcCard> ReadRtcCard();
    }

    /// <summary>
    /// Status and Connection are observables of the same types as the LastStatus and
    /// LastConnectionState snapshots. IsPollActive can be both read and set.
    /// </summary>
    public interface IRcuDriver : INetService, IAsyncDisposable
    {
        Task Init(string devicePath, TimeSpan timeout);
        string DevicePath { get; }
        IObservable<ComplexStatus> Status { get; }
        ComplexStatus LastStatus { get; }
        IObservable<ConnectionStateEnum> Connection { get; }
        ConnectionStateEnum LastConnectionState { get; }
        Task<ComplexStatus> ReadStatus();
        bool IsPollActive { get; set; }
        Task<bool> ChangeSettingsMode(bool enable);
        /// <summary>
        /// The default false is compiled into callers that use this interface type. An
        /// implementation's own default applies only to calls made through the class type.
        /// </summary>
        Task<bool> Switch(SwitchCommand cmd, bool waitDeviceSwitched = false);
    }

    /// <summary>
    /// The type listings are synchronous and return arrays; Read, Write and Reboot are
    /// asynchronous.
    /// </summary>
    public interface ICpxDriver : INetService, IAsyncDisposable
    {
        Task Init(string devicePath);
        ComplexType[] GetComplexTypes();
        Task<ComplexInfo> Read();
        Task Write(ComplexInfo value);
        DeviceTypeInfo[] GetDeviceTypes();
        Task Reboot();
    }
    
    /// <summary>
    /// Every member is asynchronous and moves a CfgDump between a device path and a file path.
    /// </summary>
    public interface ICfgDumpService : INetService, IAsyncDisposable
    {
        Task<CfgDump> LoadDumpFromDevice(string devicePath);
        Task<CfgDump> LoadDumpFromFile(string filePath);
        Task SaveDumpToFile(string filePath, CfgDump dump);
        Task SaveDumpToDevice(string devicePath, CfgDump dump);
        Task BackupToFile(string devicePath, string fileName);
        Task RestoreFromFile(string devicePath, string filePath);
    }
    
    /// <summary>
    /// Read and Write each come in a raw Instance form and a typed form. The typed Write requires
    /// IUrbSerializable; the typed Read requires IUrbDeserializable and a parameterless
    /// constructor. Entries are addressed by string id.
    /// </summary>
    public interface ICfgComplex : IAsyncDisposable
    {
        string DisplayName { get; }
        Task Save();
        Task Cancel();
        CfgRepoCardResult Card { get; }
        CfgComplexRecordInfo[] Records { get; }
        Task Write(string id, Instance value);
        Task Write<T>(string id, T value) where T: IUrbSerializable;
        Task<Instance> Read(string id);
        Task<T> Read<T>(string id) where T: IUrbDeserializable, new();
    }


    /// <summary>
    /// IAsyncDisposable is already inherited through ICfgComplex; listing it again adds no members.
    /// </summary>
    public interface ICfgComplexFile : ICfgComplex, IAsyncDisposable
    {
        Task Open(string file);
        Task CreateNew(string filePath, int cid);
    }

    /// <summary>
    /// Adds WriteWithoutUpdate next to the inherited Write, plus Reboot and Rollback, and exposes
    /// the device path as a property.
    /// </summary>
    public interface ICfgComplexDevice : ICfgComplex, IAsyncDisposable
    {
        string DevicePath { get; }
        Task Open(string virtualPath);
        Task CreateNew(string virtualPath);
        Task WriteWithoutUpdate(string id, Instance value);
        Task Reboot();
        Task Rollback();

    }

    /// <summary>
    /// Hands out file-backed or device-backed configurations. Copy and Print take the shared
    /// ICfgComplex base, so they accept either kind, including one of each.
    /// </summary>
    public interface ICfgComplexService : INetService, IAsyncDisposable
    {
        Task<ICfgComplexFile> CreateNewFile(int cid, String fileName);
        Task<ICfgComplexDevice> CreateNewDevice(string virtualPath);
        Task<ICfgComplexDevice> OpenDevice(string virtualPath);
        Task<ICfgComplexFile> OpenFile(string fileName);
        /// <summary>
        /// Besides the returned file object, progress details are passed to the supplied Action as
        /// RestoreFromFileInfo values.
        /// </summary>
        Task<ICfgComplexFile> RestoreFromFile(string fileName, Action<RestoreFromFileInfo> callbackInfo);
        Task Copy(ICfgComplex src, ICfgComplex dest);
        Task<string> Print(ICfgComplex subject);
    }

    /// <summary>
    /// Init takes a device path; ReadKitStat is the only read.
    /// </summary>
    public interface IPCDriver : INetService, IAsyncDisposable
    {
        Task Init(string devicePath);
        Task<KitStat> ReadKitStat();
    }

    /// <summary>
    /// GetItems returns a snapshot, and the three observables report later additions, updates and
    /// removals. Items are addressed by string id. GetAvalablePorts is synchronous.
    /// </summary>
    public interface IIndicationPanelService : INetService, IAsyncDisposable
    {
        Task<IndicationPanelStateInfo[]> GetItems();
        Task Remove(string id);
        IObservable<IndicationPanelStateInfo> OnItemAdd { get; }
        IObservable<IndicationPanelStateInfo> OnItemUpdate { get; }
        IObservable<IndicationPanelStateInfo> OnItemRemove { get; }
        Task<IndicationPanelStateInfo> AddNew();
        Task RunTest(string id);
        Task SetSerialPort(string id, string serialPortName);
        Task SetDirection1Device(string id, string devicePath);
        Task SetDirection2Device(string id, string devicePath);
        string[] GetAvalablePorts();
        Task LoadSettings(IndicationPanelServiceSettings settings);
        Task<IndicationPanelServiceSettings> SaveSettings();
    }


    /// <summary>
    /// INetService and IAsyncDisposable already come through INetSingletonService, so listing them
    /// again adds nothing. GetMessages filters with a predicate and pages with skip and count;
    /// MessageCount returns a long.
    /// </summary>
    public interface IEventService : INetSingletonService, INetService, IAsyncDisposable
    {
        Task AddListenDevice(string path);
        Task<string[]> ListenDevices();        
        IObservable<string> ListenDeviceAdded { get; }
        IObservable<string> ListenDeviceRemoved { get; }
        Task RemoveListenDevice(String path);
        EventMessage[] GetMessages(Func<EventMessage, bool> filter, int skip, int count);
        IObservable<EventMessage> OnMessages { get; }
        void ClearBuffer();
        long MessageCount();
    }
    
    /// <summary>
    /// GetDevices and GetDevice are snapshots, while OnDeviceMapChanged reports changes as
    /// DeviceMapEvent values.
    /// </summary>
    public interface IDeviceMapService : INetSingletonService, INetService, IAsyncDisposable
    {
        Task RefeshDevices();
        Task<DeviceInfo[]> GetDevices();
        Task<DeviceInfo> GetDevice(string virtualPath);
        IObservable<DeviceMapEvent> OnDeviceMapChanged { get; }
        Task RefreshDevice(string virtualPath);
    }
    
    /// <summary>
    /// Both queries take a virtual path; interface items additionally take an interface name.
    /// </summary>
    public interface IUddbInfoService : INetSingletonService, INetService, IAsyncDisposable
    {
        Task<DeviceInterfaceInfo[]> GetDeviceInterfaces(string virtualPath);
        Task<InterfaceElementInfo[]> GetInterfaceItems(string virtualPath, string interfaceName);
    }

    /// <summary>
    /// Configuration is grouped into matching Read and Write pairs, each taking and returning the
    /// same type.
    /// </summary>
    public interface IFFM2Driver : INetService, IAsyncDisposable
    {
        Task Init(string virtualPath);
        Task<FFMChRtt> GetChannelRtt();
        Task<FFMMagPar> ReadMAGConfig();
        Task WriteMAGConfig(FFMMagPar value);
        Task<FFMDdmPar> ReadDDMConfig();
        Task WriteDDMConfig(FFMDdmPar value);
        Task<FFMSdmPar> ReadSDMConfig();
        Task WriteSDMConfig(FFMSdmPar value);
        Task<FFMSettingsFreq> ReadFerqConfig();
        Task WriteFreqConfig(FFMSettingsFreq value);
        /// <summary>
        /// Returns FFMSigConfig, the same type SwitchSig takes.
        /// </summary>
        Task<FFMSigConfig> IsSigEnabled();
        Task SwitchSig(FFMSigConfig value);
        // определение рабочего канала
        Task<FFMChannelNumberEnum> GetWorkChannel();
        Task SetWorkChannel(FFMChannelNumberEnum channelNumber);
        // одна проверка
        Task<int> GetTimeToCheckAlarm();
        Task SetTimeToCheckAlarm(int timeSec);
        // Период калибровки
        Task<int> GetCalibrPeriod();
        Task SetCalibrPeriod(int timeSec);
        // Ввод в эксплуатацию
        Task StartCommissioning();
        Task<FFMCommissioningStateEnum> GetCommissioningState();
    }

    /// <summary>
    /// Init receives an ICfgComplexDevice and an IRcuDriver besides the path. Per-channel calls
    /// take an int antId, and ReadAllLimits returns every channel's limits as one array.
    /// </summary>
    public interface IILSDriver2 : INetService, IAsyncDisposable
    {
        Task Init(string virtualPath, ICfgComplexDevice cfg, IRcuDriver rcu);
        int GetChannelsCount();
        string GetChannelDisplayName(int antId);
        Task<MonDevChannelRtt[]> GetSDMRtt();
        Task<MonDevChannelRtt[]> GetDDMRtt();
        Task<MonDevChannelRtt[]> GetMAGRtt();
        Task<ChannelLimitsData> ReadLimits(int antId);
        Task<ChannelLimitsData[]> ReadAllLimits();
        Task WriteLimits(int antId, ChannelLimitsData data);        
    }

    /// <summary>
    /// Adds four RTT reads, all returning LocModRttData, to everything IILSDriver2 declares.
    /// </summary>
    public interface ILOCDriver2 : IILSDriver2
    {
        Task<LocModRttData> GetLocModWideActiveRtt();
        Task<LocModRttData> GetLocModNarrowActiveRtt();
        Task<LocModRttData> GetLocModWidePassiveRtt();
        Task<LocModRttData> GetLocModNarrowPassiveRtt();
    }

    /// <summary>
    /// Keeps two separate sets, Layout and Rest. Each has add, update and remove observables plus a
    /// snapshot getter.
    /// </summary>
    public interface IInfraDeviceMapService : INetSingletonService, INetService, IAsyncDisposable
    {
        Task RefeshDevices();
        IObservable<InfraNodeModel> LayoutOnAdd { get; }
        IObservable<InfraNodeModel> LayoutOnUpdate { get; }
        IObservable<InfraNodeModel> LayoutOnRemove { get; }
        Task<InfraNodeModel[]> GetLayoutDevices();
        IObservable<InfraNodeModel> RestOnAdd { get; }
        IObservable<InfraNodeModel> RestOnUpdate { get; }
        IObservable<InfraNodeModel> RestOnRemove { get; }
        Task<InfraNodeModel[]> GetRestlistDevices();
        Task<IReadOnlyList<string>> GetDeviceFullName(string infoVirtualPath);
    }
    

    /// <summary>
    /// Connect takes the virtual path where other drivers use Init. CanReadWriteUserConfig is a
    /// bool property declared next to ReadUserConfig and WriteUserConfig.
    /// </summary>
    public interface IMarkerDriver : INetService, IAsyncDisposable
    {
        Task<MarkerConfigParam> ReadConfig();
        Task WriteConfig(MarkerConfigParam config);
        Task<MarkerRealTimeTelemetry> ReadTelemetry();
        Task<MarkerPowerSupply> ReadPowerSupply();
        Task Connect(string virtualPath);
        Task<MarkerErrorState> GetErrorState();
        // Версия прошивки    
        MarkerVersion Version { get; }
        // Описывает допустимые значения режимов работы
        IEnumerable<KeyValuePair<MarkerWorkModeEnum, string>> GetWorkModeItems();
        bool CanReadWriteUserConfig { get; }
        Task<ModulationManipulationConfig> ReadUserConfig();
        Task WriteUserConfig(ModulationManipulationConfig value);
    }

    /// <summary>
    /// Init takes an IRcuDriver, a poll delay and limits. The three telemetry members are
    /// synchronous and return sequences of IRttStream.
    /// </summary>
    public interface IDMEDriver : INetService, IAsyncDisposable
    {
        Task Init(string devicePath, IRcuDriver rcuDriver, TimeSpan pollDeley, DMEDriverLimits limits);
        bool IsPollActive { get; set; }
        IEnumerable<IRttStream> TransmitterTelemetry();
        IEnumerable<IRttStream> ImpulsTelemetry();
        IEnumerable<IRttStream> DelayAnswerTelemetry();
    }
    
    /// <summary>
    /// Init takes an ICfgComplex rather than a device-specific configuration type.
    /// </summary>
    public interface IDME2Driver : INetService, IAsyncDisposable
    {
        Task Init(string virtualPath, ICfgComplex cfg);
        /// <summary>
        /// Измерения мощности
        /// </summary>
        /// <param name="kit"></param>
        /// <returns></returns>
        Task<DME2PowerTelemetry> GetPowerRtt(DME2Kit kit);
        /// <summary>
        /// Измерения параметров зондирующих импульсов
        /// </summary>
        /// <param name="kit"></param>
        /// <returns></returns>
        Task<DME2ImpulseParams> GetImpulseRtt(DME2Kit kit);
        /// <summary>
        /// Измерение характиристик навигационного приемника
        /// </summary>
        /// <param name="kit"></param>
        /// <returns></returns>
        Task<int> GetTrancieverRating(DME2Kit kit);
        /// <summary>
        /// Измерение параметров работы комплекта
        /// </summary>
        /// <param name="kit"></param>
        /// <returns></returns>
        Task<DME2KitParam> GetKitParam(DME2Kit kit);
        /// <summary>
        /// Измерение задержки срабатывания на ответный сигнал
        /// </summary>
        /// <param name="kit"></param>
        /// <returns></returns>
        Task<DME2ReplyDelay> GetReplyDelayRtt(DME2Kit kit);
        /// <summary>
        /// Измерения эффективности работы комплекта
        /// </summary>
        /// <param name="kit"></param>
        /// <returns></returns>
        Task<DME2Efficiency> GetEfficiencyRtt(DME2Kit kit);
        /// <summary>
        /// Опрос состояния каждого из комплектов
        /// </summary>
        /// <param name="kit"></param>
        /// <returns></returns>
        Task<DME2Status> GetState(DME2Kit kit);
        /// <summary>
        /// Измерения параметров системы электропитания комплекта
        /// </summary>
        /// <param name="kit"></param>
        /// <returns></returns>
        Task<DME2PowerSupply> GetPowerSupply(DME2Kit kit);
        /// <summary>
        /// Установка параметров работы комплектов
        /// </summary>
        /// <param name="kit"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        Task SetKitParam(DME2Kit kit, DME2KitParam value);        
    }

    /// <summary>
    /// Releases through System.IDisposable synchronously, unlike the services here, which use the
    /// asynchronous IAsyncDisposable.
    /// </summary>
    public interface IPacketObserver : IObservable<PacketTraceInfo>, IDisposable
    {
        string Destination { get; }
        string Name { get; }
    }

    /// <summary>
    /// CreatePacketTracer takes a destination string and returns an observer that exposes
    /// Destination and Name.
    /// </summary>
    public interface IPacketTracerService : INetService, IAsyncDisposable
    {
        Task<string[]> GetTraceDestination();
        Task<IPacketObserver> CreatePacketTracer(string destination);
        Task<HubStatistic> GetStatistic();
    }

}
