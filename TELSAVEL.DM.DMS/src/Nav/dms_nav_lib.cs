using System;
using System.Collections.Generic;

using Tormeno.Net;
using Tormeno.Net.Log;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Service.DM;
using Tormeno.Net.Service.Diag.Server;

namespace TELSAVEL.DM.DMS.Nav {
	/// <summary>
	/// Класс Диспетчер
	/// </summary>
	public class NavDistributor: iNavListener {
		List<iNavListener> list=new List<iNavListener>();

		/// <summary>
		/// The same listener can be added twice and is then called twice. unsubscribe removes one
		/// registration per call.
		/// </summary>
		public void subscribe(iNavListener lst) {
			if(lst==null) throw new ArgumentNullException("lst");
			list.Add(lst);
			}
		public bool unsubscribe(iNavListener lst) {
			return list.Remove(lst);
			}

		#region iNavListener Members
		/// <summary>
		/// Calls listeners in subscription order on the caller's thread. An exception from one
		/// listener stops delivery to those after it.
		/// </summary>
		public void updateBearing(eNavigationEvents eve,int freq,float angle,int channel) {
			list.ForEach(it => it.updateBearing(eve,freq,angle,channel));
			}
		public void updateState(Rating rating,ComplexState state) {
			list.ForEach(it => it.updateState(rating,state));
			}
		public void updateLink(LinkState link) {
			list.ForEach(it => it.updateLink(link));
			}
		#endregion
		}
	/// <summary>
	/// Класс комплекса навигации
	/// </summary>
	public abstract class NavComplex: iSyncObject,IDisposable,iLogger {
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="svc">Экземпляр инстанса класса сервиса навигации</param>
		public NavComplex(NavService svc) {
			Service=svc;
			Logger=new LogNode(svc.NavLog,"NavComplex ");
			Output=new NavDistributor();
			kit_state_a=eNavKitState.Ok;
			kit_state_b=eNavKitState.Ok;
			}

		/// <summary>
		/// Тип навигационного комплекса
		/// </summary>
		public virtual eNavComplexType Type => eNavComplexType.Unspecifed;
		/// <summary>
		/// Сгустник имени для доступа к комплексам, пеленгаторам и навигационным линиям из кода
		/// </summary>
		public string Name {
			get {return Conf?.Name??String.Empty;}}
		/// <summary>
		/// Заголовок (для администратора)
		/// </summary>
		public string Title {
			get {return Conf?.Title??String.Empty;}}
		/// <summary>
		/// Инстанс сервиса
		/// </summary>
		public NavService Service { get; }
		/// <summary>
		/// Конфигурация комплекса
		/// </summary>
		public NavComplexConf Conf { get; protected set; }

		// navigation
		bool active;
		/// <summary>
		/// Причина
		/// </summary>
		public Cause Cause {
			get {return cause;}
			// The state the complex has reached by then is sent at once.
			set {
				cause=value;
				updateDiag();
				}
			}
		Cause cause;
		/**<summary>True, если задется вопрос приема. Не равен 'NavService.Active'
		  * </summary>*/
		public bool Active {
			get {return active;}
			// Assigning always calls activate, even with an unchanged value.
			set {
				active=value;
				activate(active);
				}
			}

		// diag
		protected abstract void activate(bool active);
		DMRating rating;
		/// <summary>
		/// Рейтинг
		/// </summary>
		public DMRating ComplexRating {
			get {return rating;}
			protected set {
				// Each diagnostic-relevant setter ignores unchanged values, so updateDiag runs
				// only on a real change.
				if(rating.Equals(value)) return;
				rating=value;
				updateDiag();
				}
			}
		eNavKitState kit_state_a;
		/// <summary>
		/// Состояние комплекта А
		/// </summary>
		public eNavKitState KitStateA {
			get {return kit_state_a;}
			protected set {
				if(kit_state_a==value) return;
				kit_state_a=value;
				Logger.write(null,eLogType.Info,String.Format("Комплект 'A' перешел в состояние {0}",kit_state_a));
				updateDiag();
				}
			}
		eNavKitState kit_state_b;
		/// <summary>
		/// Состояние комплекта B
		/// </summary>
		public eNavKitState KitStateB {
			get {return kit_state_b;}
			protected set {
				if(kit_state_b==value) return;
				kit_state_b=value;
				Logger.write(null,eLogType.Info,String.Format("Комплект 'B' перешел в состояние {0}",kit_state_b));
				updateDiag();
				}
			}

		/// <summary>
		/// Получить активный пеленгатор
		/// </summary>
		/// <returns>Экземпляр устройства Радиопеленгатор</returns>
		public abstract iRdf getActiveRdf();

		// diag
		eNavComplexKitStatus complex_status;
		/// <summary>
		/// Статус комплекса
		/// </summary>
		public eNavComplexKitStatus ComplexStatus {
			get { return complex_status; }
			protected set {
				if(complex_status==value) return;
				complex_status=value;
				Logger.write(null,eLogType.Info,complex_status==eNavComplexKitStatus.Off? "Выключаю": String.Format("Переключаю на комплект {0}",complex_status));
				updateDiag();
				}
			}
		// output/logging
		public NavDistributor Output { get; }
		public iLogNode Logger { get; }

		// lifecycle
		public virtual void load(NavComplexConf conf) {
			this.Conf=conf;
			// Name is appended on every load, so loading twice repeats the suffix.
			Logger.Name+=Name;
			}
		int timer1s;
		public virtual void tick(int dt) {
			timer1s+=dt;
			// With a dt of 400, tick1s fires on the third tick when the total reaches 1200 and
			// leaves 200 carried over. A total of exactly 1000 does not fire yet.
			if(timer1s>1000) {
				timer1s-=1000;
				tick1s(); }
			}
		protected abstract void tick1s();
		public override string ToString() {
			return String.Format("{0} ({1})",Name,Title);
			}
		#region IDisposable Members
		public abstract void Dispose();
		#endregion

		void updateDiag() {
			// Until a Cause is assigned, diagnostics are not sent. Changes made before then are
			// reported when it is assigned.
			if(Cause==null) return;
			BitStream bs=new BitStream();
			// Packed as 2 bits rating, 2 bits complex status, 4 bits each kit state, 12 bits in
			// all. Values wider than their slot do not fit.
			bs.push((int)rating.Value,2);
			bs.push((int)complex_status,2);
			bs.push((int)kit_state_a,4);
			bs.push((int)kit_state_b,4);
			var instance=Cause.Description.ArgType.instantiate() as Tormeno.Net.Desc.BitfieldInstance;
			instance.BitfieldValue=(int)bs.Value;
			Cause.change(rating.asCauseState(),instance,false);
			}

		/// <summary>
		/// Метод расчета состояния комплекта
		/// </summary>
		/// <param name="rdf">Инстанс устройства Радиопеленгатор</param>
		/// <returns>Возвращает состояние комплекта</returns>
		protected eNavKitState calcKitState(iRdf rdf) {
			// Checks run from link to device state to rating, so the most basic fault wins. An
			// offline link reports LinkTrouble even when the rating would also fail.
			if(rdf==null) return eNavKitState.NotSpecified;
			if(rdf.Link.State==eLinkState.Offline) return eNavKitState.LinkTrouble;
			if(rdf.State==eRdfState.Offline) return eNavKitState.LinkTrouble;
			if(rdf.State==eRdfState.IncompatibleDevice) return eNavKitState.IncompatibleDevice;
			if(rdf.ComplexState.Value!=ComplexState.eComplexState.On) return eNavKitState.DeviceOff;
			if(rdf.ComplexRating.isAlarm||rdf.ComplexRating.isFail||rdf.ComplexRating.isUnknown) return eNavKitState.RankTrouble;
			return eNavKitState.Ok;
			}
		}
	}
