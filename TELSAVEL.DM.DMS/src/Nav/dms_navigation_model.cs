using System;
using System.Collections.Generic;
using System.Collections;

using Tormeno.Net;
using Tormeno.Net.Log;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Driver.RCU;
using Tormeno.Net.Service.DM;
using Tormeno.Net.Service.Diag.Server;

using Instance=Tormeno.Net.Desc.Instance;
using StructInstance=Tormeno.Net.Desc.StructInstance;
using ArrayInstance=Tormeno.Net.Desc.ArrayInstance;
using BitfieldInstance=Tormeno.Net.Desc.BitfieldInstance;
using InstanceStuff=Tormeno.Net.Desc.InstanceStuff;

namespace TELSAVEL.DM.DMS.Nav {
	/// <summary>
	/// Класс пеленгатора
	/// </summary>
	public class Rdf: iRdf {
		#region Поля и свойства

		int timer;
		CallAction endpoint;

		/// <summary>
		/// Starts with link Online and state Ok but not Active, so polling runs at SearchTimeout
		/// until a caller sets Active.
		/// </summary>
		public Rdf(CallAction poll_action,iLogNode trace_log,iLogNode sys_log) {
			Address=poll_action.Address;
			endpoint=poll_action;
			endpoint.onComplete=onPollComplete;
			Logger=new LogNode(sys_log,"NavSource at "+Address.ToString());
			Model=new AirModel(new LogNode(trace_log,"NavSource at "+Address.ToString()));
			PollTimeout=100;
			SearchTimeout=10000;
			link.State=eLinkState.Online;
			// Only a link drop changes the device state here. Recovery back to Ok comes from the
			// next successful parse.
			link.onStateChanged+=(tracker => {
				if(tracker.State==eLinkState.Offline) State=eRdfState.Offline;
				});
			Active=false;
			State=eRdfState.Ok;
			}

		/// <summary>
		/// Иднентификатор устройства
		/// </summary>
		public iNetAddress Address { get; }
		/// <summary>
		/// Модель воздуха
		/// </summary>
		public AirModel Model { get; }
		/// <summary>
		/// журнал
		/// </summary>
		public iLogNode Logger { get; }
		/// <summary>
		/// Флаг активного запроса устройства
		/// </summary>
		public bool Active { get; set; }

		LinkStatus link=new LinkStatus();
		/// <summary>
		/// Состояние связи с устройством
		/// </summary>
		public iLinkState Link {
			get {return link;}}
		/// <summary>
		/// Интервал таймаута защиты приема
		/// </summary>
		public int PollTimeout { get; set; }
		/// <summary>
		/// Интервал таймаута защиты при обнаружении связи
		/// </summary>
		public int SearchTimeout { get; set; }

		/// <summary>
		/// Трасировка полученных запросом данных от Радиолокатора
		/// </summary>
		public bool TraceRawPelengData { get; set; }
		#endregion

		#region жизненный цикл
		eRdfState state;
		/// <summary>
		/// Состояние Радиопеленгатора
		/// </summary>
		public eRdfState State {
			get {return state;}
			set {
				if(state==value) return;
				// The value logged is the previous state, since it is written before the
				// assignment.
				Logger.write(null,eLogType.Info,String.Format("state: {0}",state.ToString()));
				state=value;
				// Change notifications are deferred: the flag is read and cleared in tick, so
				// onChanged fires on the ticking thread at most once per tick.
				changed=true; }
			}
		Rating complex_rating;
		/// <summary>
		/// Рейтинг аппаратуры
		/// </summary>
		public Rating ComplexRating {
			get { return complex_rating; }
			private set {
				if(complex_rating.Value==value.Value) return;
				Logger.write(null,eLogType.Info,String.Format("rating: {0}",complex_rating.ToString()));
				complex_rating=value;
				changed=true; }
			}
		ComplexState complex_state;
		/// <summary>
		/// Состояние аппаратуры
		/// </summary>
		public ComplexState ComplexState {
			get { return complex_state; }
			set {
				if(complex_state.Value==value.Value) return;
				Logger.write(null,eLogType.Info,String.Format("status: {0}",complex_state.ToString()));
				complex_state=value;
				changed=true; }
			}
		bool changed;
		public event Action<iRdf> onChanged;
		/// <summary>
		/// Метод, вызывающийся в главном из потоков, занимающихся обработкой трафика
		/// </summary>
		/// <param name="dt">Время, прошедшее с последнего вызова-</param>
		public void tick(int dt) {
			Model.tick(dt);
			if(changed) {
				changed=false;
				onChanged?.Invoke(this);
				}
			timer-=dt;
			if(timer>0) return;
			// Ok and active devices are polled every PollTimeout ms (100 by default). Otherwise
			// they are retried every SearchTimeout ms (10000 by default).
			timer=State!=eRdfState.Ok||!Active? SearchTimeout: PollTimeout;
			// A new poll starts only after the previous call has completed, so polls never overlap
			// even if the timer expires again first.
			if(!endpoint.Complete) return;
			endpoint.start();
			}
		void onPollComplete(iNetAction act,ResultCode rc,NetPath backpath,object tag) {
			if(!rc.Ok) {
				link.fail(rc);
				// A failed call always marks the link failed. The device is flagged incompatible
				// only for ouroboros result codes.
				if(rc.isOuroborosCode()) State=eRdfState.IncompatibleDevice; }
			else {
				link.ok();
				bool ok;
				// Any exception while parsing the reply, such as a missing item or a bad cast, is
				// treated as an incompatible device.
				try {
					ok=parse((act as CallAction).RetValue);
				} catch {
					ok=false; }
				State=ok? eRdfState.Ok: eRdfState.IncompatibleDevice;
				}
			}
		bool parse(Instance inst) {
			//
			//	Пеленга
			//
			ArrayInstance arr=InstanceStuff.asArray(inst.getItem("pelengs"));
			if(arr==null) return false;
			for(int n=0;n<arr.ItemsCount;n++) {
				StructInstance p=InstanceStuff.asStruct(arr.getItem(n));
				if(p==null) return false;
				int freq=(int)p.getItem("frequency").Value;
				// The angle arrives in hundredths of a degree: 12345 becomes 123.45°.
				float ang=(int)p.getItem("angle").Value/100.0f;
				int ch=(int)p.getItem("channel").Value;
				int lvl=(int)p.getItem("level").Value;
				if(TraceRawPelengData) Model.Logger.write(null,eLogType.Info,
					$"incoming sample: {{bearing:{ang.ToString(AirModel.NumberFormat)}°, frequency:{freq} Hz, channel:{ch}, level:{lvl} dB}}");
				Model.update(freq,ang,ch); }
			//
			//	Состояние
			//
			ComplexRating=new Rating((ComplexStatus.eRating)(int)inst.getItem("rating").Value);
			ComplexState=new ComplexState((ComplexState.eComplexState)(int)inst.getItem("state").Value);
			return true;
			}
		#endregion
		}
	/// <summary>
	/// Модель воздуха
	/// </summary>
	public class AirModel: iAirModel {
		/// <summary>
		/// Файловый формат для вещественных чисел
		/// </summary>
		public static readonly System.Globalization.NumberFormatInfo NumberFormat=new System.Globalization.NumberFormatInfo();
		public const int cChannelGranularity=1000;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="log">Экземпляр журнала</param>
		public AirModel(iLogNode log) {
			Logger=log;
			PelengTTL=700;
			RepeateOnAirEventTimeout=200;
			// Sets the separator on one shared static instance, so every AirModel built rewrites
			// the same object.
			NumberFormat.CurrencyDecimalSeparator=".";
			}

		/// <summary>
		/// Интервал устаревания пеленга
		/// </summary>
		public int PelengTTL { get; set; } // сколько ждать пеленг до сообщения "cбой связи"
		/// <summary>
		/// Интервал повторения сообщения Сигнал на частоте (мс)
		/// </summary>
		public int RepeateOnAirEventTimeout { get; set; }
		/// <summary>
		/// журнал
		/// </summary>
		public iLogNode Logger { get; }

		/// <summary>
		/// Перечислитель информации о каналах (таких, на которых был пеленг)
		/// </summary>
		public IEnumerable<KeyValuePair<int,int>> Channels {
			get {
				foreach(var slot in history)
					yield return new KeyValuePair<int,int>(slot.channel,slot.frequency); }
			}
		/// <summary>
		/// Метод получения номера канала по частоте
		/// </summary>
		/// <param name="freq">Заданная частота</param>
		/// <param name="channel_id">Выходное значение номера канала</param>
		/// <returns>Флаг обнаружения</returns>
		public bool tryGetChannelByFrequency(int freq,out int channel_id) {
			int inx;
			if(tryFindIndexByFreq(freq,out inx)) {
				channel_id=history[inx].channel;
				return true; }
			channel_id=-1;
			return false;
			}

		/// <summary>
		/// История: последние обработанные пеленги
		/// </summary>
		readonly List<Slot> history=new List<Slot>(16);  // не будем требовать больше памяти, чем потребуется для 16-ти источников
		/// <summary>
		/// Инкрементный счетчик сеансов
		/// </summary>
		ulong peleng_id_counter;
		/// <summary>
		/// Событие, которое генерируется при появлении, продолжении, и исчезновении событий на воздухе
		/// </summary>
		public event NavEvent OnEvent;

		/// <summary>
		/// Точка входа новых данных в модель воздуха
		/// </summary>
		/// <param name="freq">Частота</param>
		/// <param name="angle">Угол пеленга</param>
		/// <param name="channel_id">Номер канала ВЧ</param>
		public void update(int freq,float angle,int channel_id) {
			int inx;
			if(tryFindIndexByFreq(freq,out inx)) {
				Slot slot=history[inx];
				slot.update_timestamp=timestamp;
				slot.frequency=freq;
				slot.channel=channel_id;
				slot.angle=angle; }
			else { // создаём новый сеанс и генерируем событие о нём
				// History is capped at cMaxHistorySize. Because the check is > rather than >=, up
				// to 33 slots can exist before the oldest by creation time is dropped with a Fall
				// event.
				if(history.Count>cMaxHistorySize) removeOldest();
				Slot slot=new Slot {
					id=peleng_id_counter++,
					creation_timestamp=timestamp,
					update_timestamp=timestamp,
					onAirTimer=0,
					frequency=freq,
					channel=channel_id,
					angle=angle
					};
				history.Add(slot);
				rise(slot); }
			}

		/// <summary>
		/// Вычисляемый период событий в воздухе
		/// </summary>
		/// <param name="dt">Кванта времени</param>
		public void tick(int dt) {
			// The model clock advances only by tick. Slots created and updated between ticks share
			// the same timestamp.
			if(dt==0) return;
			timestamp+=dt;
			for(int n=0;n<history.Count;n++) {
				Slot slot=history[n];
				// A source not updated for PelengTTL ms (700 by default) falls. For example, last
				// updated at 1000, it falls on the first tick where the clock reaches 1700.
				if(timestamp-slot.update_timestamp>=PelengTTL) { // пора список воспоминаний чистить
					fall(slot);
					// removeAt moves the last slot into index n, so n is stepped back to check
					// that moved slot. At n==0 no step back happens, and the moved slot is skipped
					// until the next tick.
					removeAt(n);
					if(n>0) n--; }
				else { // пора пеленг воспроизводить
					slot.onAirTimer+=dt;
					if(slot.onAirTimer>=RepeateOnAirEventTimeout) {
						// Subtracting rather than zeroing keeps the OnAir rhythm: with the 200 ms
						// default and dt of 150, events fire at 300, 450, 600 rather than
						// drifting.
						slot.onAirTimer-=RepeateOnAirEventTimeout;
						OnEvent?.Invoke(eNavigationEvents.OnAir,slot.frequency,slot.angle,slot.channel);
						}
					}
				}
			}
		bool tryFindIndexByFreq(int freq,out int index) {
			for(int n=0;n<history.Count;n++)
				if(AirModel.isEqualFrequency(freq,history[n].frequency)) {
					index=n;
					return true; }
			index=-1;
			return false;
			}

		void rise(Slot s) {
			Logger.write(null,eLogType.Info,String.Format("rise #{0} {{bearing:{1}°, frequency:{2} Hz, channel:{3} }}",s.id,s.angle.ToString(NumberFormat),s.frequency,s.channel));
			OnEvent?.Invoke(eNavigationEvents.Rise,s.frequency,s.angle,s.channel);
			}
		void fall(Slot s) {
			// Duration rounds up to whole seconds: 2500 ms shows as ~3 s and 0 ms as ~1 s.
			Logger.write(null,eLogType.Info,String.Format("fall #{0} {{bearing:{1}°, frequency:{2} Hz, channel:{3}, duration: ~{4} s}}",s.id,s.angle.ToString(NumberFormat),s.frequency,s.channel,(timestamp-s.creation_timestamp)/1000+1));
			OnEvent?.Invoke(eNavigationEvents.Fall,s.frequency,s.angle,s.channel);
			}
		void removeOldest() {
			long oldest=Int64.MaxValue;
			int inx=-1,n=0;
			foreach(var s in history) {
				if(s.creation_timestamp<oldest) {
					oldest=s.creation_timestamp;
					inx=n; }
				n++;
				}
			if(inx<0) return;
			fall(history[inx]);
			removeAt(inx);
			}
		/// <summary>
		/// Сеанс "слушания" отдельного источника излучения
		/// </summary>
		class Slot {
			public int frequency;
			public float angle;
			public int channel; // номера каналов ВЧ сквозные (а не соответсвуют подсчетам внутри CMU)
			// технические данные
			public ulong id;
			public long creation_timestamp;
			public long update_timestamp;
			public int onAirTimer;
			}
		/// <summary>
		/// Removal is O(1) by swapping in the last slot, so history order is not preserved and
		/// nothing may rely on slot positions.
		/// </summary>
		void removeAt(int inx) {
			history[inx]=history[history.Count-1];
			history.RemoveAt(history.Count-1);
			}
		public const  int cMaxHistorySize=32;
		/// <summary>
		/// Метод сравниния частот
		/// </summary>
		/// <param name="freq_a">Первая частота</param>
		/// <param name="freq_b">Вторая частота</param>
		/// <param name="eps">Точность сравнения</param>
		/// <returns>Возвращает флаг равны ли частоты в пределах точности</returns>
		public static bool isEqualFrequency(int freq_a,int freq_b,int eps=cChannelGranularity) {return Math.Abs(freq_a-freq_b)<eps; }
		long timestamp; // вот тут в клоке и награанулированность не нужна - храним в мс, но считаем относительно
		}
	}
