// Part of the NI-VISA stand-in: the signal fed to one input of the simulated oscilloscope
// (SimulatedOscilloscope.Signals). Tests and runs set it; the scope measures and samples it.
using System;

namespace NationalInstruments.VisaNS
{
    public enum SignalShape
    {
        Dc,
        Sine,
        Square
    }

    public class SimulatedSignal
    {
        /// <summary>Waveform shape.</summary>
        public SignalShape Shape { get; set; } = SignalShape.Sine;

        /// <summary>Peak amplitude in volts: a sine or square swings Offset ± Amplitude.</summary>
        public double Amplitude { get; set; }

        /// <summary>Frequency in hertz.</summary>
        public double Frequency { get; set; } = 1000;

        /// <summary>DC offset in volts (the level of a Dc signal).</summary>
        public double Offset { get; set; }

        /// <summary>Share of each period a square wave spends high, in percent.</summary>
        public double DutyCycle { get; set; } = 50;

        internal SimulatedSignal Copy()
        {
            return (SimulatedSignal)MemberwiseClone();
        }

        internal bool IsPeriodic => Shape != SignalShape.Dc && Amplitude > 0 && Frequency > 0;

        internal double Mean => Shape == SignalShape.Square ? Offset + Amplitude * (2 * DutyCycle / 100 - 1) : Offset;

        internal double Max => Shape == SignalShape.Dc ? Offset : Offset + Amplitude;

        internal double Min => Shape == SignalShape.Dc ? Offset : Offset - Amplitude;

        /// <summary>
        /// Value at time t (seconds); phase is the share of a period (0..1) the signal has run at
        /// t = 0.
        /// </summary>
        internal double ValueAt(double t, double phase)
        {
            if (!IsPeriodic)
                return Offset;

            var cycles = Frequency * t + phase;
            var frac = cycles - Math.Floor(cycles);
            return Shape == SignalShape.Sine
                ? Offset + Amplitude * Math.Sin(2 * Math.PI * frac)
                : Offset + (frac < DutyCycle / 100 ? Amplitude : -Amplitude);
        }
    }
}
