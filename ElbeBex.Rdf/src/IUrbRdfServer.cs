/*
 * Declares the enumerations and interfaces for export drivers and V3 peleng data. ISPelengAdvV3
 * nests a peleng list of ISPelengSliceV3 items together with alarm, switch, MuDu and self-control
 * state, and each data interface offers a Clone that returns its own interface type.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Net.Services;


namespace ElbeBex.Rdf
{     
    public enum Arp95Type 
    {
        Arp1,
        Arp2,
        Arp3,
    }    
    
    public enum ExportDataEventEnum 
    {
        Begin,
        Change,
        End,
    }    
    
    public enum EExportState 
    {
        Ok,
        Alarm,
        LinkFail,
    }    
    
    public enum EAlarmStateEnum 
    {
        EasNorm,
        EasWarning,
        EasAlarm,
    }    
    
    public enum ESwitchStateEnum 
    {
        EssOff,
        EssOn,
    }    
    
    public enum EUrbMuDuEnum 
    {
        EmdMu,
        EmdDu,
    }    
    
    public enum SelfControlStateEnum 
    {
        NotRunning,
        Running,
    }
    
    /// <summary>
    /// Covers serial-port setup, start on a buffered flow with an Instance of parameters, stop,
    /// per-reading data tagged with an event kind, link state, and an int tick step.
    /// </summary>
    public interface IIExportDriver 
    {
        void ChargePort(System.IO.Ports.SerialPort p);
        void Start(iBufferedFlow port, Instance param);
        void Stop();
        void Data(double peleng, double frequency, int channel, ExportDataEventEnum eve);
        void State(EExportState state);
        void Tick(int dtMs);
    }
    
    /// <summary>
    /// Length is settable while the indexer is get-only, so slices are edited in place through
    /// their own setters.
    /// </summary>
    public interface IAPelengListV3
    {
        IAPelengListV3 Clone();
        int Length {get;set;}
        ISPelengSliceV3 this[int index] {get;}
    }
    
    public interface ISPelengAdvV3
    {
        ISPelengAdvV3 Clone();
        IAPelengListV3 Peleng {get;}
        EAlarmStateEnum IntegralEvaluation {get;set;}
        ESwitchStateEnum SwitchState {get;set;}
        EUrbMuDuEnum MuDu {get;set;}
        SelfControlStateEnum SelfControlState {get;set;}
    }
    
    public interface ISPelengSliceV3
    {
        ISPelengSliceV3 Clone();
        long Age {get;set;}
        long Freq {get;set;}
        long Peleng {get;set;}
        long ChannelNumber {get;set;}
    }
}   
