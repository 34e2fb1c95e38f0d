/*
 * Copies a frequency and two nested settings between an Instance and these properties, handing
 * carr_cfg to FFMBounds and freq_corr to FFMFreqCorr.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    //urb_fd modem freq config
    public class FFMFreqConfig : IUrbType
    {
        public FFMFreqConfig()
        {
            CarrCfg = new FFMBounds();
            FreqCorr = new FFMFreqCorr();
        }
        public int Freq { get; set; }
        public FFMBounds CarrCfg { get; set; }
        public FFMFreqCorr FreqCorr { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            Freq = inst.Value.freq;
            // New objects are built before reading, so nothing set on the previous ones carries
            // over.
            CarrCfg = new FFMBounds();
            CarrCfg.DeserializeFrom(inst.Value.carr_cfg);
            FreqCorr = new FFMFreqCorr();
            FreqCorr.DeserializeFrom(inst.Value.freq_corr);
        }

        public void SerializeTo(Instance inst)
        {
            inst.Value.freq = Freq;
            // A null nested object is skipped, leaving that part of the instance unchanged.
            if(CarrCfg != null)
                CarrCfg.SerializeTo(inst.Value.carr_cfg);
            if(FreqCorr != null)
                FreqCorr.SerializeTo(inst.Value.freq_corr);
        }
    }
}
