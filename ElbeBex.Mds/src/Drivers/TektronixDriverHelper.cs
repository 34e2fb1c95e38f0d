/*
 * Extension methods that push a group of settings to the oscilloscope driver in a fixed order,
 * awaiting each call before starting the next. SetCommonParameters sets coupling, the volts unit,
 * probe factor 1, trigger mode and level, and sample acquisition; SetPositionParameters sets
 * horizontal and vertical scale and position. Both end by restarting acquisition, but only when
 * the trigger mode is Auto; in Normal mode the acquire state is left as it was.
 */
using System.Threading.Tasks;
using CommonKit;


namespace ElbeBex.Mds.Drivers
{
    public static class TektronixDriverHelper
    {
        //=============================================================================================================
        public static async Task SetCommonParameters(this TektronixDriver     driver,
                                                     ChannelEnum    channel,
                                                     CouplingEnum   coupling,
                                                     TriggerMode    trigger,
                                                     double         triggerLevel = 0)
        {
            await driver.SetCoupling(channel, coupling);
            await driver.SetChannelUnit(channel, ChannelUnitEnum.Volts);
            await driver.SetProbeAttenFactor(channel, 1);
            await driver.SetTriggerMode(trigger);
            await driver.SetTriggerLevel(triggerLevel);
            await driver.SetAcquireMode(AcquireModeEnum.Sample);
           
            if (trigger == TriggerMode.Auto)
                await driver.SetAcquireState(AcquireStateEnum.Run);

        }


        //=============================================================================================================
        public static async Task SetPositionParameters(this TektronixDriver     driver,
                                                       ChannelEnum    channel, 
                                                       double         horScale, 
                                                       double         horPos,
                                                       double         vertScale,
                                                       double         vertPos = 0)
        {
            await driver.SetHorizontalScale(horScale);
            await driver.SetHorizontalPosition(horPos);
            await driver.SetVerticalScale(channel, vertScale);
            // The driver receives vertPos divided by vertScale: vertPos 0.5 with vertScale 0.25
            // sends 2, and the default vertPos 0 sends 0. A vertScale of 0 gives Infinity, or NaN
            // when vertPos is also 0.
            await driver.SetVerticalPosition(channel, vertPos/vertScale);
            // The mode is read back from the instrument rather than passed in, so this follows
            // whatever trigger mode was set last.
            var mode = await driver.GetTriggerMode();
    
            if (mode == TriggerMode.Auto)
                await driver.SetAcquireState(AcquireStateEnum.Run);

        }
    }
}
