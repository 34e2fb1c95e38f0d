namespace TELSAVEL.Net.Services.Probe {
    using System;
    using System.Collections.Generic;

    using Tormeno.Net;
    using Tormeno.Net.Log;
    using Tormeno.Net.FrontEnd;
    using Tormeno.Net.URB;

    using TELSAVEL.Net.Services.Probe.Driver;
    using TELSAVEL.Net.Services.Probe.Model;
    using System.Collections;

    /// <summary>
    /// Коллектор Probe, опрашивает все Probe устройства сети и ставит им задачу сбора информации.
    /// Работает как виртуальное устройство, позволяет тестировать работу Probe без индивидуального реального устройства на каждый Probe на тестовом стенде.
    /// </summary>
    public class ProbeService:iProbeService {
		/// <summary>
		/// Construction fails if the host path has no device; the service then ticks on every
		/// network tick.
		/// </summary>
		public ProbeService(iVirtualNet net, Library probe_library, NetPath host_device){
			Net = net;
			ProbeLibrary=probe_library;
			message_interpreter = new MessageInterpreter(ProbeLibrary);
			Log = new LogSystem("ProbeCollectorService", 256);

			host=net.getDevice(host_device);
			if (host == null)
				throw new System.Exception(String.Format("Отсутствует устройсто по адресу {0} указанное в качестве хоста для ProbeService.", host_device));
			net.onTick += tick;
		}

		public LogSystem Log { get; private set; }
		
		/// <summary>
		/// Throws if the host device is not a local device.
		/// </summary>
		public iURBPoint NetEndpoint { get { return ((iLocalDevice)host).Point; } }

		void tick(int dt) { 
			foreach (var d in devices)
				d.tick(dt);
		}

		/// <summary>
		/// Сеть в которой работает сервис
		/// </summary>
		public iVirtualNet Net {
			get;
			private set;
		}

		/// <summary>
		/// Библиотека сообщений для профилей Probe
		/// </summary>
		public Library ProbeLibrary {
			get;
			set;
		}

		/// <summary>
		/// Удаляет все устройства сервиса самоликвидируясь
		/// </summary>
		public void Dispose(){
			foreach (var d in devices)
				d.Dispose();
			devices.Clear();
		}

		/// <summary>
		/// Сколько у сервиса добавлено устройств
		/// </summary>
		public int DeviceCount { get { return devices.Count; } }

		/// <summary>
		/// Все устройства доступные сервису. 
		/// </summary>
		public IEnumerable<iProbeDevice> Devices {
			get {
				foreach (var d in devices)
					yield return d;
			}
		}

		/// <summary>
		/// Устройства доступные сервису и прошедшие тест подлинности. 
		/// </summary>
		public IEnumerable<iProbeDevice> OnlineDevices{
			get{
				foreach (var d in devices)
					if (d.Online)
						yield return d;
			}
		}

		public iLogNode Logger {
			get { return Log; }
		}

		/// <summary>
		/// Добавляет устройство Probe в контроль сервиса. Нельзя добавлять Probe устройства с одинаковыми адесами.
		/// </summary>
		public iProbeDevice addDevice(NetPath path, int vid) {
			// Adding the same path with the same VID returns the existing device, so the call is
			// idempotent.
			var test=getDevice(path); 
			if (test!=null){
				if (test.VID!=vid)
					throw new System.ArgumentException("Путь "+path+" уже занят устройством с VID:"+test.VID);
				return test;
			}
			var dev=new ProbeDevice(this, path, vid, Logger);
			dev.onStateChanged+=deviceOnStateChanged;
			devices.Add(dev);
			return dev;
		}		

		void deviceOnStateChanged(ProbeDevice dev) {
			Logger.write(dev, eLogType.Info, "ProbeDevice state changed, State:" + dev.State);
		}

		/// <summary>
		/// Удаляет устроство по заданному адресу. Если такого устройства не существует или оно занято возвращает false
		/// </summary>
		public bool removeDevice(NetPath path) {
			// Only the first matching device is removed; state-change handler is detached first.
			for (int a=0; a<devices.Count; ++a)
				if (devices[a].Address.Equals(new MailAddress(path))){
					devices[a].onStateChanged-=deviceOnStateChanged;
					devices[a].Dispose();
					devices.RemoveAt(a);
					return true;
				}
			return false;
		}

		/// <summary>
		/// Получает устройство по адресу (индексу) сети. Если такого нет возвращает null.
		/// </summary>
		public iProbeDevice getDevice(NetPath path){
			foreach (var d in devices)
				if (d.Address.Equals(new MailAddress(path)))
					return d;
			return null;
		}

		iVirtualDevice host;
		MessageInterpreter message_interpreter;
		readonly List<ProbeDevice> devices=new List<ProbeDevice>();
	}
}
