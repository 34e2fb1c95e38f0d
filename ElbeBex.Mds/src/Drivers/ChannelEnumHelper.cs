/*
 * Maps each ChannelEnum value to a short display label, for example Ch2 to "CH2".
 */
using System;


namespace ElbeBex.Mds.Drivers
{
    public static class ChannelEnumHelper
    {
        //=============================================================================================================
        public static string GetDisplayName(this ChannelEnum ch)
        {
            switch (ch)
            {
                case ChannelEnum.Ch1:
                    return "CH1";
                case ChannelEnum.Ch2:
                    return "CH2";
                default:
                    // Any value other than the two named members, such as a cast integer 3, throws
                    // instead of yielding a label.
                    throw new ArgumentOutOfRangeException(nameof(ch), ch, null);
            }
        }
    }
}
