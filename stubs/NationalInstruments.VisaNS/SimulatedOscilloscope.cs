// Part of the NI-VISA stand-in: the oscilloscope behind the VISA sessions, a plain simulation of a
// two-channel Tektronix scope. It keeps the settings the SCPI commands set, answers their queries
// (with headers, as the scope does by default), measures its input signals (Signals) and returns
// their waveform (WAVFrm?) sampled at the current scales. Acquisition completes at once when the
// trigger can fire; a single sequence in Normal mode whose trigger level the signal never crosses
// stays busy until TRIGger FORCe.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NationalInstruments.VisaNS
{
    public class SimulatedOscilloscope
    {
        /// <summary>Out-of-range marker the scope returns for a value it cannot measure.</summary>
        private const double NotAvailable = 9.9E37;

        private const int ChannelCount = 2;
        private const int RecordLength = 2500;
        private const int LevelsPerDivision = 25;
        private const int MaxLevel = 127;

        private static readonly string[] MeasTypes = { "FREQuency", "MEAN", "PERIod", "PK2pk", "CRMs", "MINImum", "MAXImum", "PDUty", "NDUty" };

        private readonly object _sync = new object();
        private readonly ChannelState[] _channels = new ChannelState[ChannelCount];
        private string _output;

        private bool _header;
        private double _horScale;
        private double _horPosition;
        private string _acqMode;
        private bool _acqRunning;
        private string _stopAfter;
        private string _trigMode;
        private double _trigLevel;
        private string _trigType;
        private int _edgeSource;
        private string _edgeCoupling;
        private string _edgeSlope;
        private int _pulseSource;
        private string _pulsePolarity;
        private string _pulseWhen;
        private double _pulseWidth;
        private string _measType;
        private int _measSource;
        private int _dataSource;
        private string _dataEncoding;

        /// <summary>The instruments the local resource manager finds; one scope by default.</summary>
        public static List<SimulatedOscilloscope> Instruments { get; } = new List<SimulatedOscilloscope> { new SimulatedOscilloscope() };

        public SimulatedOscilloscope(string resourceName = "USB0::0x0699::0x0368::C010001::INSTR",
                                     string identity = "TEKTRONIX,TDS 2012C,C010001,CF:91.1CT FV:v24.26")
        {
            ResourceName = resourceName;
            Identity = identity;
            Signals = Enumerable.Range(0, ChannelCount)
                .Select(i => new SimulatedSignal { Shape = i == 0 ? SignalShape.Sine : SignalShape.Dc, Amplitude = i == 0 ? 1 : 0 })
                .ToArray();
            for (var i = 0; i < ChannelCount; i++)
                _channels[i] = new ChannelState();
            Reset();
        }

        public string ResourceName { get; }

        /// <summary>The *IDN? reply: vendor, model, serial number, firmware.</summary>
        public string Identity { get; set; }

        /// <summary>Input signals: index 0 is CH1, index 1 is CH2.</summary>
        public IReadOnlyList<SimulatedSignal> Signals { get; }

        /// <summary>Factory settings (FACtory, *RST).</summary>
        public void Reset()
        {
            lock (_sync)
            {
                for (var i = 0; i < ChannelCount; i++)
                    _channels[i].Reset(i == 0);
                _header = true;
                _horScale = 500E-6;
                _horPosition = 0;
                _acqMode = "SAMPLE";
                _acqRunning = true;
                _stopAfter = "RUNSTOP";
                _trigMode = "AUTO";
                _trigLevel = 0;
                _trigType = "EDGE";
                _edgeSource = 1;
                _edgeCoupling = "DC";
                _edgeSlope = "RISE";
                _pulseSource = 1;
                _pulsePolarity = "POSITIVE";
                _pulseWhen = "EQUAL";
                _pulseWidth = 1E-3;
                _measType = "FREQUENCY";
                _measSource = 1;
                _dataSource = 1;
                _dataEncoding = "RIBINARY";
            }
        }

        //=============================================================================================================
        #region Message exchange

        /// <summary>
        /// Takes one program message: commands separated by ';'. A new message discards a reply
        /// that was not read (the scope's query-interrupted rule).
        /// </summary>
        internal void Receive(string message)
        {
            lock (_sync)
            {
                _output = null;
                var replies = new List<string>();
                foreach (var unit in SplitUnits(message))
                {
                    var reply = Execute(unit);
                    if (reply != null)
                        replies.Add(reply);
                }
                if (replies.Count > 0)
                    _output = string.Join(";", replies) + "\n";
            }
        }

        internal string TakeReply()
        {
            lock (_sync)
            {
                var reply = _output;
                _output = null;
                return reply;
            }
        }

        private static IEnumerable<string> SplitUnits(string message)
        {
            var sb = new StringBuilder();
            var quoted = false;
            foreach (var c in message)
            {
                if (c == '"')
                    quoted = !quoted;
                if (c == ';' && !quoted)
                {
                    yield return sb.ToString().Trim();
                    sb.Clear();
                    continue;
                }
                sb.Append(c);
            }
            yield return sb.ToString().Trim();
        }

        private string Execute(string unit)
        {
            if (unit.Length == 0)
                return null;

            var space = unit.IndexOfAny(new[] { ' ', '\t' });
            var header = space < 0 ? unit : unit.Substring(0, space);
            var arg = space < 0 ? "" : unit.Substring(space + 1).Trim();
            var query = header.EndsWith("?");
            header = header.TrimEnd('?').TrimStart(':');

            if (header.StartsWith("*"))
                return Common(header.ToUpperInvariant(), query);

            var keys = header.Split(':');
            var ch = 0;
            if (keys.Length == 2 && TryChannel(keys[0], out ch))
                return ChannelCommand(ch, keys[1], arg, query);

            if (Is(keys, "HEADer"))
                return Setting(query, ":HEADER", _header ? "1" : "0", () => _header = OnOff(arg) ?? _header);
            if (Is(keys, "HORizontal", "POSition") || Is(keys, "HORizontal", "MAIn", "POSition"))
                return Setting(query, ":HORIZONTAL:POSITION", Nr3(_horPosition), () => _horPosition = Number(arg) ?? _horPosition);
            if (Is(keys, "HORizontal", "SCAle") || Is(keys, "HORizontal", "MAIn", "SCAle"))
                return Setting(query, ":HORIZONTAL:SCALE", Nr3(_horScale), () => _horScale = Positive(Number(arg)) ?? _horScale);
            if (Is(keys, "SELect"))
                return query ? SelectState() : null;
            if (keys.Length == 2 && Is(keys[0], "SELect") && TryChannel(keys[1], out ch))
                return Setting(query, $":SELECT:CH{ch}", _channels[ch - 1].Selected ? "1" : "0",
                    () => _channels[ch - 1].Selected = OnOff(arg) ?? _channels[ch - 1].Selected);
            // The acquisition mode only changes the mode name written into the WFID string.
            // Samples are computed the same way in every mode, whereas the scope applies peak
            // detection or averaging to the record.
            if (Is(keys, "ACQuire", "MODe"))
                return Setting(query, ":ACQUIRE:MODE", _acqMode, () => _acqMode = Choose(arg, "SAMple", "PEAKdetect", "AVErage") ?? _acqMode);
            if (Is(keys, "ACQuire", "STATE"))
            {
                if (query)
                {
                    CompleteAcquisition();
                    return Reply(":ACQUIRE:STATE", _acqRunning ? "1" : "0");
                }
                var run = Choose(arg, "RUN", "STOP") is string s ? s == "RUN" : OnOff(arg);
                if (run.HasValue)
                {
                    _acqRunning = run.Value;
                    CompleteAcquisition();
                }
                return null;
            }
            if (Is(keys, "ACQuire", "STOPAfter"))
                return Setting(query, ":ACQUIRE:STOPAFTER", _stopAfter, () => _stopAfter = Choose(arg, "RUNSTop", "SEQuence") ?? _stopAfter);
            if (Is(keys, "BUSY") && query)
            {
                CompleteAcquisition();
                return Reply(":BUSY", IsBusy ? "1" : "0");
            }
            if (Is(keys, "TRIGger") && !query)
            {
                if (Choose(arg, "FORCe") != null && IsBusy)
                    _acqRunning = false;
                return null;
            }
            if (Is(keys, "TRIGger", "MAIn", "MODe"))
                return Setting(query, ":TRIGGER:MAIN:MODE", _trigMode, () => _trigMode = Choose(arg, "AUTO", "NORMal") ?? _trigMode);
            if (Is(keys, "TRIGger", "MAIn", "LEVel"))
                return Setting(query, ":TRIGGER:MAIN:LEVEL", Nr3(_trigLevel), () => _trigLevel = Number(arg) ?? _trigLevel);
            if (Is(keys, "TRIGger", "MAIn", "TYPe"))
                return Setting(query, ":TRIGGER:MAIN:TYPE", _trigType, () => _trigType = Choose(arg, "EDGE", "PULse", "VIDeo") ?? _trigType);
            if (Is(keys, "TRIGger", "MAIn", "EDGE", "SOUrce"))
                return Setting(query, ":TRIGGER:MAIN:EDGE:SOURCE", $"CH{_edgeSource}", () => _edgeSource = Channel(arg) ?? _edgeSource);
            if (Is(keys, "TRIGger", "MAIn", "EDGE", "COUPling"))
                return Setting(query, ":TRIGGER:MAIN:EDGE:COUPLING", _edgeCoupling,
                    () => _edgeCoupling = Choose(arg, "AC", "DC", "HFRej", "LFRej", "NOISErej") ?? _edgeCoupling);
            if (Is(keys, "TRIGger", "MAIn", "EDGE", "SLOpe"))
                return Setting(query, ":TRIGGER:MAIN:EDGE:SLOPE", _edgeSlope, () => _edgeSlope = Choose(arg, "RISe", "FALL") ?? _edgeSlope);
            if (Is(keys, "TRIGger", "MAIn", "PULse", "SOUrce"))
                return Setting(query, ":TRIGGER:MAIN:PULSE:SOURCE", $"CH{_pulseSource}", () => _pulseSource = Channel(arg) ?? _pulseSource);
            if (Is(keys, "TRIGger", "MAIn", "PULse", "WIDth", "POLarity"))
                return Setting(query, ":TRIGGER:MAIN:PULSE:WIDTH:POLARITY", _pulsePolarity,
                    () => _pulsePolarity = Choose(arg, "POSITIVe", "NEGAtive") ?? _pulsePolarity);
            if (Is(keys, "TRIGger", "MAIn", "PULse", "WIDth", "WHEN"))
                return Setting(query, ":TRIGGER:MAIN:PULSE:WIDTH:WHEN", _pulseWhen,
                    () => _pulseWhen = Choose(arg, "EQual", "NOTEqual", "INside", "OUTside") ?? _pulseWhen);
            if (Is(keys, "TRIGger", "MAIn", "PULse", "WIDth", "WIDth"))
                return Setting(query, ":TRIGGER:MAIN:PULSE:WIDTH:WIDTH", Nr3(_pulseWidth), () => _pulseWidth = Positive(Number(arg)) ?? _pulseWidth);
            if (Is(keys, "MEASUrement", "IMMed", "TYPe"))
                return Setting(query, ":MEASUREMENT:IMMED:TYPE", _measType, () => _measType = Choose(arg, MeasTypes) ?? _measType);
            if (Is(keys, "MEASUrement", "IMMed", "SOUrce") || Is(keys, "MEASUrement", "IMMed", "SOUrce1"))
                return Setting(query, ":MEASUREMENT:IMMED:SOURCE", $"CH{_measSource}", () => _measSource = Channel(arg) ?? _measSource);
            if (Is(keys, "MEASUrement", "IMMed", "VALue") && query)
                return Reply(":MEASUREMENT:IMMED:VALUE", Nr3(Measure(_measType, _measSource)));
            if (Is(keys, "DATa", "SOUrce"))
                return Setting(query, ":DATA:SOURCE", $"CH{_dataSource}", () => _dataSource = Channel(arg) ?? _dataSource);
            // The encoding is stored and reported, but Preamble always states ENCDG ASC with
            // BN_FMT RI, and Curve always sends comma-separated ASCII levels. On the scope, CURVe?
            // and WAVFrm? follow DATa:ENCdg, whose default after Reset is RIBINARY, so they return
            // a binary block there.
            if (Is(keys, "DATa", "ENCdg"))
                return Setting(query, ":DATA:ENCDG", _dataEncoding,
                    () => _dataEncoding = Choose(arg, "ASCIi", "RIBinary", "RPBinary", "SRIbinary", "SRPbinary") ?? _dataEncoding);
            if (Is(keys, "WFMPre") && query)
                return Preamble(_dataSource);
            if (Is(keys, "CURVe") && query)
                return Curve(_dataSource);
            if (Is(keys, "WAVFrm") && query)
                return Preamble(_dataSource) + ";" + Curve(_dataSource);
            if (Is(keys, "FACtory") && !query)
            {
                Reset();
                return null;
            }
            if (Is(keys, "AUTOSet") && !query)
            {
                if (Choose(arg, "EXECute") != null)
                    Autoset();
                return null;
            }

            // An unknown command is ignored; an unknown query gives no reply, so the read times out.
            return null;
        }

        private string Common(string header, bool query)
        {
            switch (header)
            {
                case "*IDN":
                    return query ? Identity : null;
                case "*RST":
                    if (!query) Reset();
                    return null;
                // *OPC? answers 1 at once, even while BUSY? still reports 1 during a single
                // sequence waiting for TRIGger FORCe. Under the IEEE 488.2 standard, *OPC? answers
                // only after pending operations finish, so code that relies on *OPC? to wait for a
                // single acquisition behaves differently against the scope.
                case "*OPC":
                    return query ? "1" : null;
                // The reply here is always 0. The standard's *ESR? returns the Standard Event
                // Status Register and clears it, so a real scope can report set bits, for example
                // the command-error bit after an unknown header or the query-error bit after an
                // unread reply is discarded.
                case "*ESR":
                    return query ? "0" : null;
                default:
                    return null;
            }
        }

        private string ChannelCommand(int ch, string key, string arg, bool query)
        {
            var state = _channels[ch - 1];
            if (Is(key, "COUPling"))
                return Setting(query, $":CH{ch}:COUPLING", state.Coupling, () => state.Coupling = Choose(arg, "AC", "DC", "GND") ?? state.Coupling);
            if (Is(key, "POSition"))
                return Setting(query, $":CH{ch}:POSITION", Nr3(state.Position), () => state.Position = Number(arg) ?? state.Position);
            if (Is(key, "SCAle") || Is(key, "VOLts"))
                return Setting(query, $":CH{ch}:SCALE", Nr3(state.Scale), () => state.Scale = Positive(Number(arg)) ?? state.Scale);
            // The probe factor is stored and reported back but is not used anywhere else. Scales,
            // measurements, the preamble and the curve all ignore it. On the scope, the probe
            // attenuation multiplies the volts it displays, measures and returns.
            if (Is(key, "PRObe"))
                return Setting(query, $":CH{ch}:PROBE", Nr3(state.Probe), () => state.Probe = Positive(Number(arg)) ?? state.Probe);
            if (Is(key, "YUNit"))
                return Setting(query, $":CH{ch}:YUNIT", $"\"{state.YUnit}\"", () =>
                {
                    var unit = arg.Trim('"').ToUpperInvariant();
                    if (unit == "V" || unit == "A")
                        state.YUnit = unit;
                });
            return null;
        }

        private string Setting(bool query, string header, string value, Action set)
        {
            if (query)
                return Reply(header, value);
            set();
            return null;
        }

        private string Reply(string header, string value)
        {
            return _header ? header + " " + value : value;
        }

        private string SelectState()
        {
            var parts = Enumerable.Range(1, ChannelCount).Select(i => $"CH{i} {(_channels[i - 1].Selected ? 1 : 0)}")
                .Concat(new[] { "MATH 0", "REFA 0", "REFB 0" });
            return _header
                ? ":SELECT:" + string.Join(";", parts)
                : string.Join(";", parts.Select(a => a.Substring(a.IndexOf(' ') + 1)));
        }

        #endregion

        //=============================================================================================================
        #region Acquisition, measurements and waveform

        private bool IsBusy => _acqRunning && _stopAfter == "SEQUENCE";

        /// <summary>A single sequence ends as soon as the trigger fires (Auto mode always does).</summary>
        private void CompleteAcquisition()
        {
            if (IsBusy && (_trigMode == "AUTO" || CanTrigger()))
                _acqRunning = false;
        }

        /// <summary>The trigger source's signal as the trigger sees it crosses the trigger level.</summary>
        private bool CanTrigger()
        {
            var source = _trigType == "PULSE" ? _pulseSource : _edgeSource;
            var signal = Displayed(source);
            if (!signal.IsPeriodic)
                return false;
            // The pulse width, the width condition (WHEN) and the polarity do not decide whether
            // the trigger fires. Any periodic square wave whose swing crosses the level counts as
            // triggerable. A VIDeo trigger type is handled exactly like an edge trigger, while the
            // scope fires those trigger types only on matching pulses or video sync.
            if (_trigType == "PULSE" && signal.Shape != SignalShape.Square)
                return false;
            // Only AC coupling is modelled, by shifting the level by the signal's mean. HFRej,
            // LFRej and NOISErej behave like DC here, whereas on the scope LF reject also blocks
            // the DC part of the signal and the rejection modes filter what the trigger sees. The
            // edge coupling is applied even when the trigger type is PULSE.
            var shift = _edgeCoupling == "AC" ? signal.Mean : 0;
            return signal.Min - shift < _trigLevel && _trigLevel < signal.Max - shift;
        }

        /// <summary>The channel's input after its coupling: GND shows 0 V, AC drops the mean.</summary>
        private SimulatedSignal Displayed(int ch)
        {
            var signal = Signals[ch - 1].Copy();
            switch (_channels[ch - 1].Coupling)
            {
                case "GND":
                    signal.Shape = SignalShape.Dc;
                    signal.Offset = 0;
                    break;
                case "AC":
                    var mean = signal.Mean;
                    signal.Offset -= mean;
                    break;
            }
            return signal;
        }

        /// <summary>Share of a period the signal has run at the trigger point (t = 0).</summary>
        private double TriggerPhase(SimulatedSignal signal, int ch)
        {
            var source = _trigType == "PULSE" ? _pulseSource : _edgeSource;
            if (source != ch || !signal.IsPeriodic || !CanTrigger())
                return 0;
            // Pulse triggers take their direction from the pulse polarity; the edge slope is read
            // only for edge triggers. For a square wave the phase is 0 on a rising edge and
            // DutyCycle / 100 on a falling one. For a sine, asin of the clamped level gives the
            // crossing. Example: with a 1 V sine, offset 0 and level 0.5 V on a falling slope,
            // asin(0.5) = π/6, giving π − π/6 = 5π/6 and a phase of 5/12.
            var rising = _trigType == "PULSE" ? _pulsePolarity == "POSITIVE" : _edgeSlope == "RISE";
            if (signal.Shape == SignalShape.Square)
                return rising ? 0 : signal.DutyCycle / 100;
            var level = _trigLevel + (_edgeCoupling == "AC" ? signal.Mean : 0);
            var angle = Math.Asin(Math.Max(-1, Math.Min(1, (level - signal.Offset) / signal.Amplitude)));
            if (!rising)
                angle = Math.PI - angle;
            var phase = angle / (2 * Math.PI);
            return phase - Math.Floor(phase);
        }

        private double LowestVisible(int ch) => (-(double)MaxLevel / LevelsPerDivision - _channels[ch - 1].Position) * _channels[ch - 1].Scale;

        private double HighestVisible(int ch) => ((double)MaxLevel / LevelsPerDivision - _channels[ch - 1].Position) * _channels[ch - 1].Scale;

        private double Clip(int ch, double value) => Math.Max(LowestVisible(ch), Math.Min(HighestVisible(ch), value));

        /// <summary>One period of the displayed signal, clipped to the digitizer's range.</summary>
        private double[] OnePeriod(int ch)
        {
            var signal = Displayed(ch);
            if (!signal.IsPeriodic)
                return new[] { Clip(ch, signal.Offset) };
            const int n = 1000;
            return Enumerable.Range(0, n).Select(i => Clip(ch, signal.ValueAt(i / (n * signal.Frequency), 0))).ToArray();
        }

        private double Measure(string type, int ch)
        {
            var signal = Displayed(ch);
            var samples = OnePeriod(ch);
            switch (type)
            {
                case "FREQUENCY":
                    return signal.IsPeriodic ? signal.Frequency : NotAvailable;
                case "PERIOD":
                    return signal.IsPeriodic ? 1 / signal.Frequency : NotAvailable;
                case "MEAN":
                    return samples.Average();
                case "PK2PK":
                    return samples.Max() - samples.Min();
                case "CRMS":
                    return Math.Sqrt(samples.Average(a => a * a));
                case "MINIMUM":
                    return samples.Min();
                case "MAXIMUM":
                    return samples.Max();
                case "PDUTY":
                    return !signal.IsPeriodic ? NotAvailable : signal.Shape == SignalShape.Square ? signal.DutyCycle : 50;
                case "NDUTY":
                    return !signal.IsPeriodic ? NotAvailable : signal.Shape == SignalShape.Square ? 100 - signal.DutyCycle : 50;
                default:
                    return NotAvailable;
            }
        }

        private double XIncrement => 10 * _horScale / RecordLength;

        private double XZero => _horPosition - 5 * _horScale;

        private string Preamble(int ch)
        {
            var state = _channels[ch - 1];
            var yMult = state.Scale / LevelsPerDivision;
            var yOff = state.Position * LevelsPerDivision;
            var coupling = state.Coupling;
            var fields = new[]
            {
                ("BYT_NR", "1"),
                ("BIT_NR", "8"),
                ("ENCDG", "ASC"),
                ("BN_FMT", "RI"),
                ("BYT_OR", "MSB"),
                ("NR_PT", RecordLength.ToString(CultureInfo.InvariantCulture)),
                ("WFID", $"\"Ch{ch}, {coupling} coupling, {Nr3(state.Scale)} {state.YUnit}/div, {Nr3(_horScale)} s/div, {RecordLength} points, {ModeName()} mode\""),
                ("PT_FMT", "Y"),
                ("XINCR", Nr3(XIncrement)),
                ("PT_OFF", "0"),
                ("XZERO", Nr3(XZero)),
                ("XUNIT", "\"s\""),
                ("YMULT", Nr3(yMult)),
                ("YZERO", Nr3(0)),
                ("YOFF", Nr3(yOff)),
                ("YUNIT", $"\"{state.YUnit}\"")
            };
            return _header
                ? ":WFMPRE:" + string.Join(";", fields.Select(a => a.Item1 + " " + a.Item2))
                : string.Join(";", fields.Select(a => a.Item2));
        }

        private string ModeName()
        {
            switch (_acqMode)
            {
                case "PEAKDETECT": return "Peak Detect";
                case "AVERAGE": return "Average";
                default: return "Sample";
            }
        }

        /// <summary>The record as ASCII digitizer levels: level = value / YMULT + YOFF, clipped to ±127.</summary>
        private string Curve(int ch)
        {
            var state = _channels[ch - 1];
            var signal = Displayed(ch);
            var phase = TriggerPhase(signal, ch);
            var levels = new string[RecordLength];
            for (var i = 0; i < RecordLength; i++)
            {
                var value = signal.ValueAt(XZero + i * XIncrement, phase);
                var level = (int)Math.Round(value / state.Scale * LevelsPerDivision + state.Position * LevelsPerDivision);
                levels[i] = Math.Max(-MaxLevel, Math.Min(MaxLevel, level)).ToString(CultureInfo.InvariantCulture);
            }
            var data = string.Join(",", levels);
            return _header ? ":CURVE " + data : data;
        }

        /// <summary>
        /// Fits the selected channels: vertical scale so the signal spans about 6 divisions around
        /// the centre, about two periods across the screen, edge trigger at the middle of the first
        /// selected channel's signal.
        /// </summary>
        private void Autoset()
        {
            double[] verticalLadder = { 2E-3, 5E-3, 1E-2, 2E-2, 5E-2, 0.1, 0.2, 0.5, 1, 2, 5 };
            double[] horizontalLadder = { 5E-9, 1E-8, 2.5E-8, 5E-8, 1E-7, 2.5E-7, 5E-7, 1E-6, 2.5E-6, 5E-6, 1E-5, 2.5E-5, 5E-5, 1E-4, 2.5E-4, 5E-4, 1E-3, 2.5E-3, 5E-3, 1E-2, 2.5E-2, 5E-2, 0.1, 0.25, 0.5, 1, 2.5, 5, 10, 25, 50 };
            var first = 0;
            for (var ch = 1; ch <= ChannelCount; ch++)
            {
                var state = _channels[ch - 1];
                if (!state.Selected)
                    continue;
                var signal = Displayed(ch);
                var span = Math.Max(Math.Abs(signal.Max), Math.Abs(signal.Min)) * 2;
                state.Scale = verticalLadder.FirstOrDefault(a => span <= 6 * a) is var s && s > 0 ? s : verticalLadder.Last();
                state.Position = 0;
                if (first == 0)
                {
                    first = ch;
                    if (signal.IsPeriodic)
                    {
                        var wanted = 2 / (signal.Frequency * 10);
                        _horScale = horizontalLadder.FirstOrDefault(a => a >= wanted) is var h && h > 0 ? h : horizontalLadder.Last();
                    }
                    _horPosition = 0;
                    _trigType = "EDGE";
                    _edgeSource = ch;
                    _trigLevel = (signal.Max + signal.Min) / 2;
                }
            }
            _acqRunning = true;
        }

        #endregion

        //=============================================================================================================
        #region Parsing helpers

        /// <summary>
        /// SCPI keyword match: the keyword may be given in full or in its short form (the
        /// mnemonic's upper-case part), in any letter case.
        /// </summary>
        private static bool Is(string keyword, string mnemonic)
        {
            var shortForm = new string(mnemonic.TakeWhile(c => !char.IsLower(c)).ToArray());
            return keyword.Equals(mnemonic, StringComparison.OrdinalIgnoreCase)
                   || keyword.Equals(shortForm, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Is(string[] keywords, params string[] mnemonics)
        {
            if (keywords.Length != mnemonics.Length)
                return false;
            for (var i = 0; i < keywords.Length; i++)
            {
                if (!Is(keywords[i], mnemonics[i]))
                    return false;
            }
            return true;
        }

        /// <summary>The argument's matching mnemonic in full upper case, or null.</summary>
        private static string Choose(string arg, params string[] mnemonics)
        {
            var match = mnemonics.FirstOrDefault(a => Is(arg.Trim(), a));
            return match?.ToUpperInvariant();
        }

        private static bool TryChannel(string keyword, out int ch)
        {
            ch = 0;
            return keyword.StartsWith("CH", StringComparison.OrdinalIgnoreCase)
                   && int.TryParse(keyword.Substring(2), NumberStyles.None, CultureInfo.InvariantCulture, out ch)
                   && ch >= 1 && ch <= ChannelCount;
        }

        private static int? Channel(string arg)
        {
            return TryChannel(arg.Trim(), out var ch) ? ch : (int?)null;
        }

        private static bool? OnOff(string arg)
        {
            switch (arg.Trim().ToUpperInvariant())
            {
                case "ON":
                case "1":
                    return true;
                case "OFF":
                case "0":
                    return false;
                default:
                    return null;
            }
        }

        private static double? Number(string arg)
        {
            return double.TryParse(arg.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : (double?)null;
        }

        private static double? Positive(double? value)
        {
            return value > 0 ? value : null;
        }

        /// <summary>Number in the scope's NR3 form, e.g. 5.0E-1.</summary>
        private static string Nr3(double value)
        {
            return value.ToString("0.0#########E0", CultureInfo.InvariantCulture);
        }

        #endregion

        private class ChannelState
        {
            public string Coupling;
            public double Position;
            public double Scale;
            public double Probe;
            public string YUnit;
            public bool Selected;

            public void Reset(bool selected)
            {
                Coupling = "DC";
                Position = 0;
                Scale = 1;
                Probe = 1;
                YUnit = "V";
                Selected = selected;
            }
        }
    }
}
