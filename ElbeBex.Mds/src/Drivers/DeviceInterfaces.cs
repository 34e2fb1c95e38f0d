/*
 * Contracts for the instruments: a combined service exposing one generator and one oscilloscope,
 * each with a connection state, an observable of state changes and a serial-number query, and a
 * text channel that must be opened before it can write, read or query.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonKit;

namespace ElbeBex.Mds.Drivers
{
    public interface IAscdComplexService : IDisposable
    {
        Net.Services.Mds.IAscd Ascd         { get; }
        IGenerator             Generator    { get; }
        IOscilloscope          Oscilloscope { get; }
    }


    public interface IGenerator : IDisposable
    {
        string DeviceName { get; }
        ConnectionState State { get; }
        IObservable<ConnectionState> DeviceOnState { get; }
        Net.Services.Gspn1.Cuba.IGspn1 Driver { get; }
        Task<string> GetSerialNumber();
    }


    public interface IOscilloscope : IDisposable
    {
        ConnectionState State { get; }
        IObservable<ConnectionState> DeviceOnState { get; }
        /// <summary>
        /// Exposes the concrete TektronixDriver, the type that the TektronixDriverHelper extension
        /// methods extend.
        /// </summary>
        TektronixDriver Driver { get; }
        string DeviceName { get; }
        Task<string> GetSerialNumber();
        Task<string> GetModel();
    }


    /// <summary>
    /// VisaInterface implements this; its Write, read and Query methods throw unless
    /// IsOpenConnection is true, so the task from Open has to complete first.
    /// </summary>
    public interface ITextInterface : IDisposable
    {
        Task Open(DeviceInfo deviceInfo, ProgressCallback progress = null);
        Task Refresh(ProgressCallback progress = null);
        DeviceInfo DeviceInfo { get; }
        void Close();
        Task<IEnumerable<DeviceInfo>> GetAvailableDevices(ProgressCallback progress = null);
        Task<IEnumerable<string>> GetAvailableResources(ProgressCallback progress = null);
        Task Write(string response);
        Task<string> ReadString();
        Task<byte[]> ReadByteArray();
        Task<string> Query(string query);
        bool IsOpenConnection { get; }
    }
}
