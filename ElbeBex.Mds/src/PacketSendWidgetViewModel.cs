/*
 * Widget that edits a custom ARINC word packet through PacketViewModel and sends it through IMds.
 * While a send runs, the button is disabled and then re-enabled in finally. A TimeoutException and
 * any other exception are shown as two distinct error dialogs.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using Tormeno.Net.Desc;
using ElbeBex.View;

namespace ElbeBex.Mds
{
	public class PacketSendWidgetViewModel : WidgetViewModel
	{
		readonly IMds _mds;
		readonly PacketViewModel _packet;

		bool _isInProgress = false;
		readonly SwitchButtonViewModel _button;

		public PacketSendWidgetViewModel(IMds mds, IUddbNetService svc)
		{
			_mds = mds;
			_packet = new PacketViewModel(svc);

			DisplayName = "Простая посылка";

			ActivateItem(_packet);

			_button = new SwitchButtonViewModel
			{
				DisplayName = ""
			};
			_button.Button.DisplayName = "Отправить";
			// A button click calls SendPacketAsync directly, whereas Click starts it on a
			// background task.
			_button.Button.OnClick.Subscribe(_ => SendPacketAsync());

			ActivateItem(_button);

			Width = 4;
		}

		private async void SendPacketAsync()
		{
			// Lock
			SetInProgress(true);

			try
			{
				// The lambda copies the edited packet into the packet instance supplied by
				// SendCustomArincWords. With ConfigureAwait(false), the catch and finally blocks
				// can run off the calling thread.
				await _mds.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(_packet.Packet.GetInstance())).ConfigureAwait(false);
			}
			catch (TimeoutException ex)
			{
				IoC.Get<IWindowManager>().ShowError("Ошибка", "Устройство не отвечает", ex);
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при отправки пакета", ex);
			}
			finally
			{
				SetInProgress(false);
			}
		}

		/// <summary>
		/// _isInProgress is only written here, and the button's enabled state is its inverse.
		/// </summary>
		private void SetInProgress(bool value)
		{
			_isInProgress = value;
			_button.IsEnabled = !value;
		}

		public void Click()
		{
			Task.Factory.StartNew(SendPacketAsync, TaskCreationOptions.LongRunning);
		}
	}
}
