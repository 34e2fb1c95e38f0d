/*
 * Sends radio direction-finder state and target events to a serial device speaking one of the
 * ARP-95 protocol variants. A settings change goes through InternalUpdateCustomSettings: it stops
 * the current driver and closes the port, then TryConnect opens the configured port, picks a
 * driver for the protocol type and starts it on a SerialStream. Tick drives the driver and maps
 * success or failure into IsConnected and Description, sending exceptions to an error sampler.
 * State changes and target begin, update and end events are converted and forwarded when a driver
 * exists; target frames are ignored.
 */
using System;
using System.IO.Ports;
using NLog;
using ElbeBex.Core.Extentions;

namespace ElbeBex.Rdf
{
    public class Arp95RdfExporter : BaseRdfExporter<Arp95Settings>
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        private Arp95Settings _settings;
        private SerialPort _serialPort;
        private IIExportDriver _exporter;
        /// <summary>
        /// Receives each Tick exception; it is built with a five-second span and OnError, which
        /// logs a count together with the last exception.
        /// </summary>
        private readonly ErrorSampleStream _errorCollector = new ErrorSampleStream(TimeSpan.FromSeconds(5), OnError);

        public Arp95RdfExporter(RdfExportSettings settings)
        {
            Type = RdfExportType.Arp95;
            // Defaults are in place before the incoming settings are applied.
            _settings = new Arp95Settings();
            Update(settings);
        }

        private static void OnError(int count, Exception ex)
        {
            Logger.Error(ex, $"'{count}' tick error. Last error:{ex.Message}");
        }

        public override void Tick(TimeSpan interval)
        {
            try
            {
                var milliseconds = interval.TotalMilliseconds;
                // With no driver, Tick leaves IsConnected and Description as TryConnect set them,
                // for example the port-not-selected message.
                if (_exporter == null)
                {
                    return;
                }
                // The interval is truncated to whole milliseconds, so 1500.9 ms is passed as 1500.
                _exporter.Tick((int) milliseconds);
                IsConnected = true;
                // A successful tick clears any earlier error text.
                Description = null;
            }
            catch (Exception ex)
            {
                IsConnected = false;
                Description = ex.Message;
                _errorCollector.OnError(ex);
            }
        }

        protected override void InternalHandle(RdfTargetFrame rdfTargetFrame)
        {
        }

        protected override void InternalHandle(RdfState rdfTargetFrame)
        {
            _exporter?.State(ConvertState(rdfTargetFrame));
        }

        private EExportState ConvertState(RdfState rdfTargetFrame)
        {
            // Disconnection overrides the reported state, so a disconnected finder that reports
            // Normal still sends LinkFail.
            if (rdfTargetFrame.ConnectionState == RdfConnectionState.Disconnected)
            {
                return EExportState.LinkFail;
            }
            switch (rdfTargetFrame.State)
            {
                // Only Normal maps to Ok; Unknown, Warning and Error all become Alarm, and any
                // other value throws.
                case RdfStateEnum.Unknown:
                    return EExportState.Alarm;
                case RdfStateEnum.Normal:
                    return EExportState.Ok;
                case RdfStateEnum.Warning:
                    return EExportState.Alarm;
                case RdfStateEnum.Error:
                    return EExportState.Alarm;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void InternalHandle(RdfTargetAction rdfTargetFrame)
        {
            // Forwards the target's direction, frequency and channel number together with the
            // converted event.
            _exporter?.Data(rdfTargetFrame.Target.Direction, rdfTargetFrame.Target.Frequency, rdfTargetFrame.Target.ChannelNumber, ConvertEvent(rdfTargetFrame.Action));
        }

        private ExportDataEventEnum ConvertEvent(RdfTargetActionEnum action)
        {
            switch (action)
            {
                case RdfTargetActionEnum.Begin:
                    return ExportDataEventEnum.Begin;
                case RdfTargetActionEnum.Update:
                    return ExportDataEventEnum.Change;
                case RdfTargetActionEnum.End:
                    return ExportDataEventEnum.End;
                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
        }

        protected override void InternalUpdateCustomSettings(Arp95Settings settings)
        {
            // The old driver and port are shut down before the new settings replace the old ones
            // and a new connection is tried.
            Disconnect();
            _settings = settings;
            TryConnect();
        }

        private void TryConnect()
        {
            try
            {
                // A blank or whitespace port name leaves the exporter disconnected with a message,
                // and no port or driver is created.
                if (string.IsNullOrWhiteSpace(_settings.SerialPort))
                {
                    IsConnected = false;
                    Description = RS.Arp95RdfExporter_TryConnect_PortNotSelected;
                    return;
                }
                _serialPort = new SerialPort(_settings.SerialPort);

                switch (_settings.Type)
                {
                    // Arp1 and Arp3 both use Arp951, with different constructor flags; Arp2 uses
                    // Arp952.
                    case Arp95Type.Arp1:
                        _exporter = new Arp951(false, false, false);
                        break;
                    case Arp95Type.Arp2:
                        _exporter = new Arp952();
                        break;
                    case Arp95Type.Arp3:
                        _exporter = new Arp951(true, true, false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // The port goes to the driver before the baud rate is set and the port is opened.
                // If Open fails, the catch runs with the driver already assigned.
                _exporter.ChargePort(_serialPort);
                _serialPort.BaudRate = _settings.BaudRate;
                _serialPort.Open();
                Description = RS.Arp95RdfExporter_TryConnect_ConnectedTo.FormatWith(_serialPort.PortName);
                IsConnected = true;
              
                // The driver starts only after the port is open and IsConnected is true.
                _exporter.Start(new SerialStream(_serialPort), null);
            }
            catch (Exception ex)
            {
                // Any failure in this method, including an unknown protocol type, becomes a
                // disconnected state with the exception message as Description; nothing is
                // rethrown.
                IsConnected = false;
                Description = ex.Message;
            }
        }


        private void Disconnect()
        {
            // IsConnected is cleared only when a port exists, and close or dispose errors are
            // logged rather than thrown.
            _exporter?.Stop();
            if (_serialPort != null)
            {
                try
                {
                    _serialPort.Close();
                    _serialPort.Dispose();
                }
                catch (Exception exc)
                {
                    Logger.Error(exc, "Error to dispose exporter");
                }
                finally
                {
                    IsConnected = false;
                }
            }
        }

        public override void Dispose()
        {
            // The sampler is disposed first, then the base class, and the port and driver last.
            _errorCollector.Dispose();
            base.Dispose();
            Disconnect();
        }

        protected override Arp95Settings InternalGetCustomSettings()
        {
            return _settings;
        }
    }
}
