/*
 * Wraps the native FTD2XX driver for a USB serial device behind a managed class. Static methods
 * list attached devices and check or generate 8-hex-digit serial numbers. Each instance owns one
 * open handle and passes reads, writes and line settings to the driver. port_handle is 0 whenever
 * no device is open, so open must succeed before the other instance calls do anything. Failures go
 * through error, which reports to the instance Tracer, or to the shared CommonTracer for static
 * calls, and closes the port after repeated consecutive failures; successful operations reset that
 * count.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Tormeno.Net.Ports
{
    public class FTDI
    {
        /// <summary>
        /// Receives the port id (the handle as text, or empty for static calls), the driver status
        /// name and a context message.
        /// </summary>
        public delegate void LogListener(string id, string error, string text);

        /// <summary>
        /// One entry of the driver's device list as filled by getDeviceInfo; opened comes from bit
        /// 0 of the device flags, and desc and sn are cut at their first zero byte.
        /// </summary>
        public class DeviceInfo
        {
            public uint location_id;
            public uint id;
            public uint type;
            public bool opened;
            public string desc;
            public string sn;
        }

        /// <summary>
        /// Values passed as dwFlags; open(string) uses OPEN_BY_SERIAL_NUMBER to tell FT_OpenEx that
        /// its first argument is a serial number string.
        /// </summary>
        [Flags]
        private enum Enumeration : uint
        {
            LIST_NUMBER_ONLY            = 0x80000000,
            LIST_BY_INDEX               = 0x40000000,
            LIST_ALL                    = 0x20000000,

            OPEN_BY_SERIAL_NUMBER       = 0x00000001,
            OPEN_BY_DESCRIPTION         = 0x00000002,
        }

        /// <summary>
        /// Members take implicit values from 0 upward, and the native calls return their code as
        /// this type. The order must therefore follow the driver's numbering, or ToString would
        /// report the wrong status name in error messages.
        /// </summary>
        private enum Status : int
        {
            FT_OK,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND, 
            FT_DEVICE_NOT_OPENED, 
            FT_IO_ERROR, 
            FT_INSUFFICIENT_RESOURCES, 
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_OTHER_ERROR
        }

        /// <summary>
        /// Sequential layout so the managed fields line up with the native structure passed by
        /// reference to FT_EE_ReadEx and FT_EE_ProgramEx; field order and types must not change.
        /// readEEPROM passes separate byte buffers for the strings instead of using the char
        /// pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FT_EEPROMData
        {
            public uint Signature1;
            public uint Signature2;
            public uint Version;
            public ushort VendorId;
            public ushort ProductId;
            public unsafe char* Manufacturer;
            public unsafe char* ManufacturerId;
            public unsafe char* Description;
            public unsafe char* SerialNumber;
            public ushort MaxPower;
            public ushort PnP;
            public ushort SelfPowered;
            public ushort RemoteWakeup;
            public byte Rev4;
            public byte IsoIn;
            public byte IsoOut;
            public byte PullDownEnable;
            public byte SerNumEnable;
            public byte USBVersionEnable;
            public ushort USBVersion;
            public byte Rev5;
            public byte IsoInA;
            public byte IsoInB;
            public byte IsoOutA;
            public byte IsoOutB;
            public byte PullDownEnable5;
            public byte SerNumEnable5;
            public byte USBVersionEnable5;
            public ushort USBVersion5;
            public byte AIsHighCurrent;
            public byte BIsHighCurrent;
            public byte IFAIsFifo;
            public byte IFAIsFifoTar;
            public byte IFAIsFastSer;
            public byte AIsVCP;
            public byte IFBIsFifo;
            public byte IFBIsFifoTar;
            public byte IFBIsFastSer;
            public byte BIsVCP;
            public byte UseExtOsc;
            public byte HighDriveIOs;
            public byte EndpointSize;
            public byte PullDownEnableR;
            public byte SerNumEnableR;
            public byte InvertTXD;
            public byte InvertRXD;
            public byte InvertRTS;
            public byte InvertCTS;
            public byte InvertDTR;
            public byte InvertDSR;
            public byte InvertDCD;
            public byte InvertRI;
            public byte Cbus0;
            public byte Cbus1;
            public byte Cbus2;
            public byte Cbus3;
            public byte Cbus4;
            public byte RIsVCP;
        }

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private unsafe static extern Status FT_ListDevices(void* pvArg1, void* pvArg2, uint dwFlags);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private unsafe static extern Status FT_ListDevices(uint pvArg1, void* pvArg2, uint dwFlags);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_Open(uint uiPort, ref uint ftHandle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private unsafe static extern Status FT_OpenEx(void* pvArg1, uint dwFlags, ref uint ftHandle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_Close(uint ftHandle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private unsafe static extern Status FT_Read(uint ftHandle, void* lpBuffer, uint dwBytesToRead, ref uint lpdwBytesReturned);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private unsafe static extern Status FT_Write(uint ftHandle, void* lpBuffer, uint dwBytesToRead, ref uint lpdwBytesWritten);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetBaudRate(uint ftHandle, uint dwBaudRate);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetDataCharacteristics(uint ftHandle, byte uWordLength, byte uStopBits, byte uParity);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetFlowControl(uint ftHandle, ushort usFlowControl, byte uXon, byte uXoff);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetDtr(uint ftHandle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_ClrDtr(uint ftHandle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetRts(uint ftHandle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_ClrRts(uint ftHandle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]       
        private static extern Status FT_GetModemStatus(uint ftHandle, ref uint lpdwModemStatus);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetChars(uint ftHandle, byte uEventCh, byte uEventChEn, byte uErrorCh, byte uErrorChEn);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_Purge(uint ftHandle, uint dwMask);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetTimeouts(uint ftHandle, uint dwReadTimeout, uint dwWriteTimeout);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_GetQueueStatus(uint ftHandle, ref uint lpdwAmountInRxQueue);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetBreakOn(uint ftHandle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetBreakOff(uint ftHandle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        static private extern Status FT_GetStatus(uint ftHandle, ref uint lpdwAmountInRxQueue, ref uint lpdwAmountInTxQueue, ref uint lpdwEventStatus);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        static private extern unsafe Status FT_SetEventNotification(uint ftHandle, uint dwEventMask, void* pvArg);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        static private extern Status FT_ResetDevice(uint ftHandle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetDivisor(uint ftHandle, char usDivisor);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        static private extern Status FT_GetLatencyTimer(uint ftHandle, ref byte pucTimer);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetLatencyTimer(uint ftHandle, byte ucTimer);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_GetBitMode(uint ftHandle, ref byte pucMode);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetBitMode(uint ftHandle, byte ucMask, byte ucEnable);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_SetUSBParameters(uint ftHandle, uint dwInTransferSize, uint dwOutTransferSize);

        /// <summary>
        /// FT_CreateDeviceInfoList builds the driver's device list and writes its count, and
        /// FT_GetDeviceInfoDetail reads entries from that list by index, so the static enumerators
        /// call the former first.
        /// </summary>
        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private unsafe static extern Status FT_CreateDeviceInfoList(uint * num_device);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private unsafe static extern Status FT_GetDeviceInfoDetail(uint inx, uint* flags, uint* type, uint* id,
            uint* loc_id, byte* sn, byte* desc, uint* handle);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private unsafe static extern Status FT_EE_ReadEx(uint handle, ref FT_EEPROMData data, 
            byte* man, byte* man_id, byte* desc, byte* sn);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private unsafe static extern Status FT_EE_ProgramEx(uint handle, ref FT_EEPROMData data,
            byte* man, byte* man_id, byte* desc, byte* sn);

        [DllImport("FTD2XX.dll", CallingConvention = CallingConvention.Winapi)]
        private static extern Status FT_CyclePort(uint handle);

        [Flags]
        public enum Event : int { RXCHAR = 0x0001, MODEM_STATUS = 0x0002, }

        /// <summary>
        /// Cast to ushort and passed unchanged to FT_SetFlowControl by setFlowControl.
        /// </summary>
        [Flags]
        public enum FlowControl : int
        {
            None            = 0x0000,
            RTS_CTS         = 0x0100,
            DTR_DSR         = 0x0200,
            XON_XOFF        = 0x0400,
        }

        [Flags]
        public enum Purge : int
        {
            RX = 1,
            TX = 2
        }

        /// <summary>
        /// WordLength values are data bit counts, while StopBits and Parity values are codes;
        /// setDataCharacteristics casts all three to byte for the driver.
        /// </summary>
        public enum WordLength : int { _8=8, _7=7, _6=6, _5=5 }
        public enum Parity : int { None=0, Odd=1, Even=2, Mark=3, Space=4 }
        public enum StopBits : int { _1=0, _1_5=1, _2=2 }

        /// <summary>
        /// Each member's value is the baud rate itself, passed unchanged to FT_SetBaudRate by the
        /// BaundRate setter.
        /// </summary>
        public enum eBaundRate : int
        {
            _300 = 300, _600 = 600, _1200 = 1200, _2400 = 2400, _4800 = 4800, _9600 = 9600,
            _14400 = 14400, _19200 = 19200, _38400 = 38400, _57600 = 57600, _115200 = 115200, 
            _230400 = 230400, _460800 = 460800, _921600 = 921600
        }

        /// <summary>
        /// Digit table for isValidSerialNumber(string): the index of a matched upper-cased
        /// character is its hex value.
        /// </summary>
        const string hex = "0123456789ABCDEF";
        /// <summary>
        /// Starts closed with handle 0; tracer may be null, and then instance errors are still
        /// counted but not reported.
        /// </summary>
        public FTDI(LogListener tracer = null)
        {
            port_handle = 0;
            error_count = 0;
            Tracer = tracer;
        }

        public override string ToString()
        {
            return "FTDI:" + port_handle;
        }

        /// <summary>
        /// Sink for errors that have no instance: the static enumeration methods and a missing
        /// driver DLL report here with an empty id.
        /// </summary>
        public static event LogListener CommonTracer;
        public LogListener Tracer { get; set; }

        /// <summary>
        /// Reports a failure and counts it. With an instance, each call adds one and any successful
        /// open, read or write resets the count. The sixth consecutive failure (count 6 &gt; 5)
        /// therefore closes the port and restarts the count, after which isOpened() is false until
        /// the caller reopens. Without an instance nothing is counted.
        /// </summary>
        static void error(FTDI this_, Status err, String txt)
        {
            if (this_ != null)
            {
                if (this_.Tracer != null)
                    this_.Tracer(this_.port_handle.ToString(), err.ToString(), txt);
                
                this_.error_count++;
                if (this_.error_count > 5)
                {
                    this_.close();
                    this_.error_count = 0;
                }
            }
            else
            {
                if (CommonTracer != null)
                    CommonTracer(string.Empty, err.ToString(), txt);
            }
        }

        /// <summary>
        /// Consecutive failures on this instance. read, write and resetDevice also raise it
        /// directly when the port is closed, which can bring a later error call over the limit
        /// sooner.
        /// </summary>
        private int error_count;
        /// <summary>
        /// Native handle from FT_Open or FT_OpenEx; 0 means closed and is the only state check the
        /// instance methods make.
        /// </summary>
        private uint port_handle;
        private static System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
        /// <summary>
        /// One struct shared by all instances and reused by every readEEPROM call, which resets its
        /// header fields first.
        /// </summary>
        private static FT_EEPROMData eeprom_data = new FT_EEPROMData();
        /// <summary>
        /// Starts true and is cleared, never set again, when a call finds the driver DLL missing;
        /// exposed through isDriverPresent.
        /// </summary>
        private static bool driver_ok = true;

        public bool isOpened() { return port_handle != 0; }

        /// <summary>
        /// Opens by position in the driver's device list. Any open handle is closed first, so a
        /// failed open leaves the instance without its previous port. The driver writes the new
        /// handle straight into port_handle.
        /// </summary>
        public bool open(int dev_inx)
        {
            Status err = Status.FT_OTHER_ERROR;
            close();
            err = FT_Open((uint)dev_inx, ref port_handle);
            if (err != Status.FT_OK)
            {
                error(this, err, "open::FT_Open(" + dev_inx + ")");
                return false;
            }

            error_count = 0;
            return true;
        }

        /// <summary>
        /// Opens by serial number. A missing driver DLL clears driver_ok and is reported through
        /// CommonTracer. Any other exception is swallowed and leaves err at FT_OTHER_ERROR, so the
        /// failure path below reports it through this instance.
        /// </summary>
        public unsafe bool open(string sn)
        {
            Status err = Status.FT_OTHER_ERROR;
            close();

            // 65 bytes hold up to 64 ASCII characters plus the terminating zero written at index
            // c.
            byte[] ass = new byte[65];
            int c = enc.GetBytes(sn, 0, sn.Length, ass, 0);
            ass[c] = 0;

            try
            {
                fixed (byte* ap = ass)
                {
                    err = FT_OpenEx(ap, (int)Enumeration.OPEN_BY_SERIAL_NUMBER, ref port_handle);
                }
            }
            catch (DllNotFoundException e)
            {
                driver_ok = false;
                error(null, Status.FT_OTHER_ERROR, e.Message);
                return false;
            }
            catch (Exception) { }

            if (err != Status.FT_OK)
            {
                error(this, err, "open::FT_OpenEx(" + sn + ")");
                return false;
            }

            error_count = 0;
            return true;
        }

        /// <summary>
        /// Closing when port_handle is already 0 does nothing except keep it 0, so repeated calls
        /// are harmless; the driver status is not checked.
        /// </summary>
        public void close()
        {
            if (port_handle != 0)
                FT_Close(port_handle);
            port_handle = 0;
        }

        /// <summary>
        /// Reads without waiting: it copies only bytes already in the driver's receive queue and
        /// returns true with reading 0 when nothing has arrived. reading receives the count
        /// actually read.
        /// </summary>
        public unsafe bool read(byte[] buff, int offset, int byte2read, ref uint reading)
        {
            reading = 0;

            if (port_handle == 0)
            {
                error_count++;
                return false;
            }
            
            // Clamps the size to the buffer end: buff of 100 bytes, offset 90 and byte2read 20
            // give 10. An offset past the end gives a negative size and returns false without any
            // error report.
            int recv_size = byte2read;
            if (offset + byte2read >= buff.Length)
                recv_size = buff.Length - offset;
            if (recv_size < 0)
                return false;

            Status err = Status.FT_OTHER_ERROR;
            uint rx_stat = 0;
            err = FT_GetQueueStatus(port_handle, ref rx_stat);
            if (err != Status.FT_OK)
            {
                error(this, err, "read::GetQueueStatus()");
                return false;
            }

            if (rx_stat > 0)
            {
                fixed (byte* recv_p = buff)
                {
                    // Capped again by the queue size: recv_size 10 with 4 bytes queued reads 4.
                    if (recv_size > rx_stat) recv_size = (int)rx_stat;
                    err = FT_Read(port_handle, recv_p + offset, (uint)recv_size, ref reading);
                    if (err != Status.FT_OK)
                    {
                        error(this, err, "read::FT_Read()");
                        return false;
                    }
                }
            }

            // Reaching here, including the empty-queue case, counts as success and resets the
            // failure count.
            error_count = 0;
            return true;
        }

        /// <summary>
        /// Clamps the size the same way as read, and a negative result returns false. There is no
        /// queue check here; writing receives the count the driver reports as sent.
        /// </summary>
        public unsafe bool write(byte[] buff, int offset, int byte2write, ref uint writing)
        {
            writing = 0;
            if (port_handle == 0)
            {
                error_count++;
                return false;
            }
            int send_size = byte2write;
            if (offset + byte2write >= buff.Length)
                send_size = buff.Length - offset;
            if (send_size < 0)
                return false;

            Status err = Status.FT_OTHER_ERROR;
            fixed (byte* send_p = buff)
            {
                err = FT_Write(port_handle, send_p + offset, (uint)send_size, ref writing);
                if (err != Status.FT_OK)
                {
                    error(this, err, "read::FT_Read()");
                    return false;
                }
                error_count = 0;
            }
            return true;
        }

        /// <summary>
        /// Returns the raw driver result without passing failures through error.
        /// </summary>
        public bool resetDevice()
        {
            if (port_handle == 0)
            {
                error_count++;
                return false;
            }
            return FT_ResetDevice(port_handle) == Status.FT_OK;
        }

        /// <summary>
        /// Discards the driver's receive queue, and purge_TXBBuff does the same for the transmit
        /// queue; neither changes error_count.
        /// </summary>
        public bool purge_RXBBuff()
        {
            if (port_handle == 0)
                return false;
            return FT_Purge(port_handle, (uint)Purge.RX) == Status.FT_OK;
        }

        public bool purge_TXBBuff()
        {
            if (port_handle == 0)
                return false;
            return FT_Purge(port_handle, (uint)Purge.TX) == Status.FT_OK;
        }

        /// <summary>
        /// Write-only; it is ignored while the port is closed, and the driver status is discarded.
        /// </summary>
        public eBaundRate BaundRate
        {
            set
            {
                if (port_handle == 0)
                    return;
                FT_SetBaudRate(port_handle, (uint)value);
            }
        }

        /// <summary>
        /// Passes the read and write timeouts to the driver unchanged.
        /// </summary>
        public bool setTimeout(uint read, uint write)
        {
            if (port_handle == 0)
                return false;
            return FT_SetTimeouts(port_handle, read, write) == Status.FT_OK;
        }

        public bool setDataCharacteristics(WordLength len, StopBits stop, Parity parity)
        {
            if (port_handle == 0)
                return false;
            return FT_SetDataCharacteristics(port_handle, (byte)len, (byte)stop, (byte)parity) == Status.FT_OK;
        }

        public bool setFlowControl(FlowControl flow, byte uXon, byte uXoff)
        {
            if (port_handle == 0)
                return false;
            return FT_SetFlowControl(port_handle, (ushort)flow, uXon, uXoff) == Status.FT_OK;
        }

        /// <summary>
        /// Fills rxsize and txsize from FT_GetStatus and discards the event status output.
        /// </summary>
        public bool getQueueStatus(ref uint rxsize, ref uint txsize)
        {
            uint dummy = 0;
            if (port_handle == 0)
                return false;
            return FT_GetStatus(port_handle, ref rxsize, ref txsize, ref dummy) == Status.FT_OK;
        }

        /// <summary>
        /// The getter starts at 2, which it returns if the driver does not overwrite it. Neither
        /// accessor checks the handle or the driver status.
        /// </summary>
        public byte LatencyTimer
        {
            get
            {
                byte ret = 2;
                FT_GetLatencyTimer(port_handle, ref ret);
                return ret;
            }
            set
            {
                byte change = value;
                FT_SetLatencyTimer(port_handle, change);
            }
        }

        /// <summary>
        /// Write-only: true asserts the line and false clears it, with no handle or status check.
        /// </summary>
        public bool DTR
        {
            set 
            {
                if (value)
                    FT_SetDtr(port_handle);
                else
                    FT_ClrDtr(port_handle);
            }
        }

        /// <summary>
        /// Same pattern as DTR for the RTS line.
        /// </summary>
        public bool RTS
        {
            set
            {
                if (value)
                    FT_SetRts(port_handle);
                else
                    FT_ClrRts(port_handle);
            }
        }

        /// <summary>
        /// Each modem line getter queries the whole status word and tests one bit (CTS 0x10, DSR
        /// 0x20, RI 0x40, DCD 0x80). status starts at 0, so a query that writes nothing reads as
        /// false.
        /// </summary>
        public bool CTS { get { uint status = 0; FT_GetModemStatus(port_handle, ref status); return (status & 0x10) != 0; } }
        public bool DSR { get { uint status = 0; FT_GetModemStatus(port_handle, ref status); return (status & 0x20) != 0; } }
        public bool RI { get { uint status = 0; FT_GetModemStatus(port_handle, ref status); return (status & 0x40) != 0; } }
        public bool DCD { get { uint status = 0; FT_GetModemStatus(port_handle, ref status); return (status & 0x80) != 0; } }

        /// <summary>
        /// Reads the device EEPROM strings into four 64-byte buffers and trims each at its first
        /// zero byte. A ref argument is only overwritten when the caller passes a non-null string,
        /// so passing null skips that field.
        /// </summary>
        public unsafe bool readEEPROM(ref string man, ref string man_id, ref string desc, ref string sn)
        {
            if (port_handle == 0)
                return false;

            Status err = Status.FT_OTHER_ERROR;

            byte[] _man = new byte[64];
            byte[] _man_id = new byte[64];
            byte[] _desc = new byte[64];
            byte[] _sn = new byte[64];

            fixed (byte* ptr_man = _man, ptr_man_id = _man_id, ptr_desc = _desc, ptr_sn = _sn)
            {
                // The header fields are set before every call because the static struct keeps
                // whatever the previous call left in it.
                eeprom_data.Signature1 = 0;
                eeprom_data.Signature2 = 0xffffffff;
                eeprom_data.Version = 2;

                err = FT_EE_ReadEx(port_handle, ref eeprom_data, ptr_man, ptr_man_id, ptr_desc, ptr_sn);
                if (err != Status.FT_OK)
                {
                    error(this, err, "readEEPROM::FT_EE_ReadEx()");
                    return false;
                }

                if (man != null) man = enc.GetString(_man, 0, getStringLength(_man));
                if (man_id != null) man_id = enc.GetString(_man_id, 0, getStringLength(_man_id));
                if (desc != null) desc = enc.GetString(_desc, 0, getStringLength(_desc));
                if (sn != null) sn = enc.GetString(_sn, 0, getStringLength(_sn));
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the driver's device list and returns its size. A result of 0 means either no
        /// device or a failure; failures and exceptions are reported through CommonTracer.
        /// </summary>
        public static unsafe uint getPluggedDeviceCount()
        {
            Status err = Status.FT_OTHER_ERROR;

            uint device_num;
            try
            {
                err = FT_CreateDeviceInfoList(&device_num);
                if (err != Status.FT_OK)
                {
                    error(null, err, "getDeviceList::FT_CreateDeviceInfoList()");
                    return 0;
                }
            }
            catch (Exception e)
            {
                error(null, Status.FT_OTHER_ERROR, e.Message);
                return 0;
            }

            return device_num;
        }

        /// <summary>
        /// Returns one DeviceInfo per listed device. It returns null when there is no device or on
        /// any failure, including a failure on a single entry, so null alone does not tell an empty
        /// list from an error.
        /// </summary>
        public static unsafe DeviceInfo[] getDeviceInfo()
        {
            Status err = Status.FT_OTHER_ERROR;

            uint device_num;
            try
            {
                err = FT_CreateDeviceInfoList(&device_num);
                if (err != Status.FT_OK)
                {
                    error(null, err, "getDeviceInfo::FT_CreateDeviceInfoList()");
                    return null;
                }
            }
            catch (Exception e)
            {
                error(null, Status.FT_OTHER_ERROR, e.Message);
                return null;
            }

            if (device_num == 0)
                return null;

            uint dev_type, dev_id, dev_loc, dev_flags, dev_handle;
            DeviceInfo[] arr = new DeviceInfo[device_num];
            // Both buffers are reused for each entry, and the strings are copied out before the
            // next call overwrites them.
            byte[] _sn = new byte[64];
            byte[] _desc = new byte[64];

            try
            {
                fixed (byte* psn = _sn, pdesc = _desc)
                {
                    for (uint inx = 0; inx < device_num; inx++)
                    {
                        err = FT_GetDeviceInfoDetail(inx, &dev_flags, &dev_type,
                            &dev_id, &dev_loc, psn, pdesc, &dev_handle);

                        if (err != Status.FT_OK)
                        {
                            error(null, err, "getDeviceInfo::FT_GetDeviceInfoDetail()");
                            return null;
                        }

                        DeviceInfo it_ = new DeviceInfo();
                        it_.opened = (dev_flags & 1) != 0;
                        it_.type = dev_type;
                        it_.id = dev_id;
                        it_.location_id = dev_loc;
                        it_.desc = enc.GetString(_desc, 0, getStringLength(_desc));
                        it_.sn = enc.GetString(_sn, 0, getStringLength(_sn));
                        arr[inx] = it_;
                    }
                }
            }
            catch (Exception e)
            {
                error(null, Status.FT_OTHER_ERROR, e.Message);
                return null;
            }

            return arr;
        }

        /// <summary>
        /// Reads one entry of the list built by the latest FT_CreateDeviceInfoList call, so an
        /// enumerator has to run first for inx to mean anything. Returns string.Empty on failure.
        /// </summary>
        public static unsafe string getDeviceSN(uint inx)
        {
            Status err = Status.FT_OTHER_ERROR;
            string sn_str;
            uint handle, type, id, loc_id, flags;
            byte[] _sn = new byte[64];
            byte[] _desc = new byte[64];

            try
            {
                fixed (byte* psn = _sn, pdesc = _desc)
                {
                    err = FT_GetDeviceInfoDetail(inx, &flags, &type, &id,
                        &loc_id, psn, pdesc, &handle);

                    if (err != Status.FT_OK)
                    {
                        error(null, err, "getDeviceID::FT_GetDeviceInfoDetail()");
                        return string.Empty;
                    }

                    // Takes exactly the first 8 bytes, the length isValidSerialNumber reads. A
                    // shorter serial keeps trailing zero characters, which
                    // isValidSerialNumber(string) stops at.
                    sn_str = enc.GetString(_sn, 0, 8);
                }
            }
            catch (Exception e)
            {
                error(null, Status.FT_OTHER_ERROR, e.Message);
                return string.Empty;
            }
            return sn_str;
        }

        /// <summary>
        /// Stops at the first unopened device with a valid serial, because the visitor returns
        /// false after recording it. index and sn_out stay 0 and null when none matches. The return
        /// value is true whenever enumeration finished, even with no match, so callers should test
        /// sn_out.
        /// </summary>
        public static bool searchValidDevice(ref int index, ref string sn_out)
        {
            int inx2 = 0;
            string sn2 = null;
            bool ret = searchValidDevice((inx, sn) => { inx2 = inx; sn2 = sn; return false; });
            index = inx2;
            sn_out = sn2;
            return ret;
        }

        /// <summary>
        /// Walks the driver's device list and calls deviceVisitor(index, serial) for each device
        /// not already opened whose first 8 serial bytes pass isValidSerialNumber. A false return
        /// from the visitor stops the walk. Returns false when listing fails, no device is attached
        /// or an exception occurs, and a missing DLL also clears driver_ok.
        /// </summary>
        public static unsafe bool searchValidDevice(Func<int, string, bool> deviceVisitor)
        {
            Status err = Status.FT_OTHER_ERROR;

            try
            {
                uint device_num;
                err = FT_CreateDeviceInfoList(&device_num);
                if (err != Status.FT_OK)
                {
                    error(null, err, "searchValidDevice::FT_CreateDeviceInfoList()");
                    return false;
                }

                if (device_num == 0)
                    return false;

                uint dev_type, dev_id, dev_loc, dev_flags, dev_handle;
                // One 128-byte buffer: the serial number goes into the first 64 bytes and the
                // description into the second 64.
                byte[] work = new byte[2 * 64];

                fixed (byte* psn = work)
                {
                    for (uint inx = 0; inx < device_num; inx++)
                    {
                        err = FT_GetDeviceInfoDetail(inx, &dev_flags, &dev_type,
                            &dev_id, &dev_loc, psn, psn + 64, &dev_handle);

                        if (err != Status.FT_OK)
                        {
                            error(null, err, "enumerateAllValidDevice::FT_GetDeviceInfoDetail()");
                            return false;
                        }

                        // Bit 0 of the flags marks a device that is already opened, and those
                        // devices are skipped.
                        if ((dev_flags & 1) == 0)
                        {
                            string sn_str = enc.GetString(work, 0, 8);

                            if (isValidSerialNumber(sn_str))
                                if (!deviceVisitor((int)inx, sn_str))
                                    break;
                        }
                    }
                }
            }
            catch (DllNotFoundException e)
            {
                driver_ok = false;
                error(null, Status.FT_OTHER_ERROR, e.Message);
                return false;
            }
            catch (Exception e)
            {
                error(null, Status.FT_OTHER_ERROR, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the index of the first zero byte, or the full length when there is none, so a
        /// completely filled 64-byte field is read whole.
        /// </summary>
        static int getStringLength(byte[] arr)
        {
            int len = arr.Length;
            for (int inx = 0; inx < arr.Length; inx++)
                if (arr[inx] == 0)
                {
                    len = inx;
                    break;
                }

            return len;
        }

        public static bool isDriverPresent { get { return driver_ok; } }

        /// <summary>
        /// Parses up to 8 hex digits, ignoring case and stopping early at a NUL, then checks the
        /// number with the numeric overload; any other character returns false. Example: "6C000041"
        /// gives 0x6C000041, which passes. Fewer digits fill only the low bits: "41" gives 0x41,
        /// whose top byte 0 fails the check.
        /// </summary>
        public static bool isValidSerialNumber(string str)
        {
            uint code = 0;
            int len = str.Length;
            if (len > 8) len = 8;
            for (int inx = 0; inx < len; inx++)
            {
                if (str[inx] == 0) break;
                char c = char.ToUpper(str[inx]);
                bool found = false;
                for (uint hex_inx = 0; hex_inx < 16; hex_inx++)
                {
                    if (c == hex[(int)hex_inx])
                    {
                        code = (code << 4) | hex_inx;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return false;
            }

            return isValidSerialNumber(code);
        }

        /// <summary>
        /// The top byte is a checksum of the low 24 bits. Those bits are split into four 6-bit
        /// groups, which are added to 0x6a with byte wraparound. Example 0x6C000041: the groups
        /// 0x01, 0x01, 0 and 0 give 0x6a + 2 = 0x6C, which equals the top byte.
        /// </summary>
        public static bool isValidSerialNumber(uint sn)
        {
            byte chk = (byte)(sn >> 24);
            sn &= 0xffffff;
            byte cc = 0x6a;
            for (int inx = 0; inx < 4; inx++)
                cc += (byte)((sn >> (inx * 6)) & 0x3f);

            return chk == cc;
        }

        /// <summary>
        /// Builds a number that passes isValidSerialNumber: it XORs the upper and lower 32 bits of
        /// the current time's binary form, keeps 24 bits and puts the same checksum in the top
        /// byte. Two calls with the same clock value return the same number.
        /// </summary>
        public static uint generateSerialNumber()
        {
            long bin = DateTime.Now.ToBinary();
            uint code = (uint)((bin >> 32) ^ (bin & 0xffffffff));
            code &= 0xffffff;
            byte cc = 0x6a;
            for (int inx = 0; inx < 4; inx++)
                cc += (byte)((code >> (inx * 6)) & 0x3f);

            code |= ((uint)cc << 24);
            return code;
        }
    }
}
