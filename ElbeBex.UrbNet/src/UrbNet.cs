/*
 * Declares the shared vocabulary of this network layer: enumerations for result codes, kit, marker
 * and panel states, ratings and modes, plus interfaces for remote methods, properties and
 * services. The method and property interfaces each offer an untyped form that passes Instance
 * objects and typed forms constrained to IUrbSerializable for values sent and IUrbDeserializable
 * for values returned. IUrbNetService covers loading, ports, service registration and creation,
 * and IVorDriver extends INetService with an Init taking a path and an IRcuDriver.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    /// <summary>
    /// Members take implicit values from zero, so Ok is 0 and ReadOnlyRecord is 6; inserting or
    /// reordering members shifts the number of every member after it.
    /// </summary>
    public enum ResultCodeEnum
    {
        Ok,
        UnknownAddress,
        UnknownName,
        TypeMissmath,
        VeryLongRecord,
        BadRecordCrc,
        ReadOnlyRecord,
    }

    /// <summary>
    /// Also starts with Ok at 0 and ends with ToBigFolder at 5, so the same raw number means
    /// different results depending on which of the two enums it is read as.
    /// </summary>
    public enum ResultCodeV2Enum
    {
        Ok,
        UnknownFolder,
        AlreadyExist,
        IncorectFolderID,
        ToManyFolder,
        ToBigFolder
    }

    public enum SwitchCommand { SwitchOn1, SwitchOn2, SwitchOff }

    public enum KitStateEnum
    {
        Off,
        Active,
        Reserve
    }

    public enum KitTypeEnum
    {
        Kit1,
        Kit2,
        Common,
        Ignore
    }

    public enum MessageClassEnum
    {
        Error,
        Warning,
        Info,
        Trace,
        Debug
    }

    public enum IndicationPanelState
    {
        Off,
        Error,
        Warning,
        Ok,
        Unknown
    }

    public enum ModeEnum
    {
        RemoteControl,
        Service,
        LocalControl,
        Debug
    }

    public enum RatingEnum
    {
        None,
        Ok,
        Warning,
        Fail,
        Alarm
    }

    public enum InfraModelNodeType
    {
        Complex,
        Group,
        Device
    }

    /// <summary>
    /// Unknown comes first, so default(MarkerVersion) is Unknown; MarkerVer3 is 1 and MarkerVer2 is
    /// 2, so numeric order does not follow the version number.
    /// </summary>
    public enum MarkerVersion
    {
        Unknown,
        MarkerVer3,
        MarkerVer2
    }

    public enum ReservTypeEnum
    {
        Hot,
        Cold
    }


    public enum ManipulationEnum
    {
        Dot,
        DotDash,
        Dash
    }

    public enum MarkerWorkModeEnum
    {
        InsideMarker,
        NearMarker,
        MiddleMarker,
        FarMarker,
        UserType
    }

    public enum ModulationFrequencyEnum
    {
        Freq400Hz,
        Freq1300Hz,
        Freq3000Hz
    }

    public enum MarkerCompatibilityEnum
    {
        Par,
        Parsec,
        Dm
    }

    public enum InterfaceElementType
    {
        Method,
        Property
    }

    /// <summary>
    /// Returns nothing, so any output goes into the Instance passed in by the caller.
    /// </summary>
    public interface IUrbSerializable
    {
        void SerializeTo(Instance inst);
    }

    public interface IUrbMethod: IDisposable
    {
        MethodInfo Info { get; }
        bool IsBusy { get; }
        bool IsDisposed { get; }
        /// <summary>
        /// args defaults to null, so Call() needs no argument; the two-parameter overload also
        /// needs TResult to have a public parameterless constructor because of new().
        /// </summary>
        Task<Instance> Call(Instance args = null);
        Task<Instance> Call<TArg>(TArg arg) where TArg: IUrbSerializable;
        Task<TResult> Call<TArg, TResult>(TArg arg) where TArg: IUrbSerializable where TResult: IUrbDeserializable, new();
        Instance CreateArgs();
        Instance CreateReturn();
    }

    public interface IVorDriver : INetService, IAsyncDisposable
    {
        Task Init(string virtualPath, IRcuDriver rcu);
        Task<VorChLimit> ReadBounds();
        Task WriteBounds(VorChLimit bounds);
        Task<VorMonDevRtt> ReadMonDevRtt();
        Task<VorModRtt> ReadVorModRtt();
        Task<VorAmpRtt> ReadAmpRtt();
    }

    public interface IUrbNetService: IAsyncDisposable
    {
        Dispatcher Dispatcher { get; }
        Task Load(UrbNetSettings settings, Action<DbInfo> infoCallback = null);
        iVirtualNet VirtualNet { get; }
        iVirtualDevice VirtualDevice { get; }
        iUser CurrentUser { get; }
        bool IsLoad { get; }
        Task<string> AddPort(PortSettings settings);
        void RemovePort(PortSettings settings);
        Task<PortInfo[]> GetPorts();
        void RegisterService(INetServiceFactory service);
        /// <summary>
        /// T has no constraint, so any type can be requested at compile time.
        /// </summary>
        T CreateService<T>();
        uint GenerateSerialNumber();
        IObservable<Exception> OnUnhandledException { get; }
        void Update(PortSettings settings);
    }

    public interface IUrbProperty: IDisposable
    {
        PropertyInfo Info { get; }
        bool IsBusy { get; }
        bool IsDisposed { get; }
        Task<Instance> Read();
        /// <summary>
        /// ReadSimple is limited to value types, while WriteSimple accepts any T.
        /// </summary>
        Task<T> Read<T>() where T: IUrbDeserializable, new();
        Task<T> ReadSimple<T>() where T: struct;
        /// <summary>
        /// value defaults to null, so Write() can be called without a value.
        /// </summary>
        Task Write(Instance value = null);
        Task WriteSimple<T>(T value);
        Task Write<T>(T value) where T: IUrbSerializable;
        Instance CreateValue();
    }
}
