/*
 * Option sets for channel, coupling, acquisition and trigger settings that are passed to the
 * oscilloscope driver.
 */
namespace ElbeBex.Mds.Drivers
{
    public enum AcquireModeEnum
    {
        Sample,
        Peakdetect,
        Average
    }

    /// <summary>
    /// Passed to SetAcquireState; the helper sends Run only when the trigger mode is Auto.
    /// </summary>
    public enum AcquireStateEnum
    {
        Run,
        Stop
    }

    public enum ChannelEnum
    {
        /// <summary>
        /// Channels are numbered from 1, not 0, so (int)ChannelEnum.Ch2 is 2.
        /// </summary>
        Ch1 = 1,
        Ch2 = 2
    }

    public enum ChannelUnitEnum
    {
        Volts,
        Amps
    }

    public enum CouplingEnum
    {
        Ac,
        Dc,
        Gnd
    }

    public enum MeasType
    {
        MEAN,
        PK2PK,
        FREQUENCY,
        PDUty,
        MAXIMUM,
        MINIMUM
    }

    public enum TriggerCoupling
    {
        AC,
        DC,
        HFRej,
        LFRej,
        NOISErej
    }

    public enum TriggerMode
    {
        Auto,
        Normal
    }

    public enum TriggerPolarity
    {
        POSITIVe,
        NEGAtive
    }

    public enum TriggerSlope
    {
        FALL,
        RISe
    }

    public enum TriggerType
    {
        EDGE,
        PULse
    }

    public enum TriggerWhen
    {
        EQual,
        NOTEqual,
        INside,
        OUTside
    }
}
