/*
 * Abstract base for one property or method entry in the attribute editor. Each entry owns an event
 * broker linked to the parent it was given. A user value change raises HasChanges, and an accept
 * event calls AcceptChanges. Periodic refresh is one timer subscription calling Update. Enabling
 * replaces any running timer, while DisableRefresh and Dispose stop it. The remaining members are
 * bindable flags, a shortened display name and a filter hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.AttrEditor
{
	/// <summary>
	/// Представленте элемента на вкладке Атрибуты - свойство или метод
	/// </summary>
	public abstract class AttrElementBase : Screen, IEventable
	{
		public const int MaxShortNameLength = 23;
		public const int ShortNameFirstLength = 15;
		public const string ShortNameSeparator = "...";
		/// <summary>
		/// 23 - 15 - 3 = 5 characters kept from the end of a shortened name.
		/// </summary>
		public readonly int ShortNameEndLength = MaxShortNameLength - ShortNameFirstLength - ShortNameSeparator.Length  ;

		protected AttrElementBase(IEventable parent)
		{
			_parent = parent;
			//  события с этого уровня. Параметры должны использоваться как строки поиска при фильтрация
			//  но не как данные для построениня или обновления дочерних элементов
			Broker = new DefaultEventBroker(() => _parent, GetEventItems);
			Broker.OnEvent.OfType<ValueChangedByUserEvent>().Subscribe((r) => HasChanges = true);
			Broker.OnEvent.OfType<AcceptChangesEvent>().Subscribe((r) => AcceptChanges());
		}

		private readonly IEventable _parent;
		private IDisposable _timerSubscribe;
		private bool _isRefreshEnabled;
		private bool _isBusy;
		private string _shortDisplayName;
		private string _groupName;
		private bool _hasChanges;
		private bool _isPined;
		private ElementType _elementType;
		private string _description;

		protected abstract IEnumerable<IEventable> GetEventItems();

		public IEventBroker Broker { get; private set; }

		/// <summary>
		/// вкл/выкл
		/// </summary>
		public bool IsRefreshEnabled
		{
			get { return _isRefreshEnabled; }
			set
			{
				if (value.Equals(_isRefreshEnabled)) return;
				_isRefreshEnabled = value;
				NotifyOfPropertyChange(() => IsRefreshEnabled);
			}
		}

		public string Name { get; set; }

		public ElementType ElementType
		{
			get { return _elementType; }
			set
			{
				if (Equals(value, _elementType)) return;
				_elementType = value;
				NotifyOfPropertyChange(() => ElementType);
			}
		}

		public string FilterText { get; set; }

		/// <summary>
		/// Turning refresh on from here always uses the 1-second period.
		/// </summary>
		public void SwitchRefresh()
		{
			if (IsRefreshEnabled)
			{
				DisableRefresh();
			}
			else
			{
				Refresh1Sec();
			}
		}

		public void Refresh1Sec()
		{
			EnableRefesh(TimeSpan.FromSeconds(1));
		}

		public void Refresh5Sec()
		{
			EnableRefesh(TimeSpan.FromSeconds(5));
		}

		public void Refresh30Sec()
		{
			EnableRefesh(TimeSpan.FromSeconds(30));
		}


		/// <summary>
		/// Disposing the old subscription first keeps at most one timer per entry. The first tick
		/// comes after 1 ms, so Update runs almost at once and then once per period, on the timer's
		/// scheduler rather than the caller's thread.
		/// </summary>
		public virtual void EnableRefesh(TimeSpan time)
		{
			if (_timerSubscribe != null)
			{
				_timerSubscribe.Dispose();
			}
			_timerSubscribe =
				System.Reactive.Linq.Observable.Timer(TimeSpan.FromMilliseconds(1), time)
					.Subscribe((a) => Update());
			IsRefreshEnabled = true;
		}

		/// <summary>
		/// Also works when no timer was ever started. The flag is cleared either way.
		/// </summary>
		public void DisableRefresh()
		{
			if (_timerSubscribe != null)
			{
				_timerSubscribe.Dispose();
			}

			IsRefreshEnabled = false;
		}

		/// <summary>
		/// Names up to 23 characters are returned unchanged. Longer ones keep the first 15 and last
		/// 5 characters around "...". A 30-character name therefore becomes 15 + 3 + 5 = 23
		/// characters. The window sorts entries by this value.
		/// </summary>
		public string ShortDisplayName
		{
			get
			{
				return DisplayName.Length <= MaxShortNameLength ? DisplayName :
					(DisplayName.Substring(0, ShortNameFirstLength)) + ShortNameSeparator +
				(DisplayName.Substring(DisplayName.Length - ShortNameEndLength, ShortNameEndLength));
			}
		}

		public string Description
		{
			get { return _description; }
			set
			{
				if (value == _description) return;
				_description = value;
				NotifyOfPropertyChange(() => Description);
			}
		}

		public string GroupName
		{
			get { return _groupName; }
			set
			{
				if (value == _groupName) return;
				_groupName = value;
				NotifyOfPropertyChange(() => GroupName);
			}
		}

		public bool HasChanges
		{
			get { return _hasChanges; }
			set
			{
				if (value.Equals(_hasChanges)) return;
				_hasChanges = value;
				NotifyOfPropertyChange(() => HasChanges);
			}
		}

		public bool IsPined
		{
			get { return _isPined; }
			set
			{
				if (value.Equals(_isPined)) return;
				_isPined = value;
				NotifyOfPropertyChange(() => IsPined);
			}
		}

		/// <summary>
		/// Toggles the pin. A pinned tab is not replaced when another entry is selected.
		/// </summary>
		public void Pin()
		{
			IsPined = !IsPined;
		} 

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				if (value.Equals(_isBusy)) return;
				_isBusy = value;
				NotifyOfPropertyChange(() => IsBusy);
			}
		}

		/// <summary>
		/// Обновить показания атрибута
		/// </summary>
		public abstract void Update();

		public abstract void AcceptChanges();

		public virtual void Dispose()
		{
			// отключаем обновление
			DisableRefresh();
		}

		/// <summary>
		/// Фильтер совпадения по строке поиска
		/// </summary>
		/// <param name="filterText"></param>
		/// <returns></returns>
		public virtual bool Filter(string filterText)
		{
			return true;
		}
	}
}
