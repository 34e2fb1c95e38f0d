/*
 * Editor group for one SArincWordCustomPacket, made of three children: a send type combo box, a
 * send parameter group and an ARINC word editor with address selection. Each child reads and
 * writes the packet through getter and setter lambdas. Children raise events, and this class
 * handles them by writing the matching child's values back into Packet. A send type change first
 * writes every IUpdatable child and then tunnels the event down to the children.
 */
using ElbeBex.Mds.Drivers;
using System;
using System.Linq;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using Tormeno.Net.Desc;
using System.Collections.Generic;
using static ElbeBex.View.WindowsManagerExtentions;
using ElbeBex.View;

namespace ElbeBex.Mds
{
	public class PacketViewModel :
		ControlsGroupViewModel
		, IEventHanlde<SendTypeChangedEvent>
		, IEventHanlde<WordChangedEvent>
		, IEventHanlde<SendParamChangedEvent>
	{
		public SArincWordCustomPacket Packet { get; }

		readonly iDeviceLibrary _lib;

		readonly SendParamViewModel _sendParam;
		readonly ArincWordViewModel<SArincWordCustomPacket> _word;

		public PacketViewModel(IUddbNetService svc)
		{
			_lib = svc.DeviceLibrary;

			Packet = new SArincWordCustomPacket(svc.DeviceLibrary);
			DisplayName = Packet.GetInstance().Title;

			var sendType = new ComboBoxViewModel<SArincWordCustomPacket>
			(
				a => a.TypeSendItemProxyType().Title,
				a => (int)a.TypeSend,
				(type, a) => a.TypeSend = (EArincTypeSendEnum)type
			);

			// Items come from the packet's send type enum pairs: the text is shown and the key is
			// kept in Tag.
			var sendTypeData = Packet.TypeSendGetInstance().GetEnumKeyValue().Select(a => new ComboBoxItemViewModel
			{
				DisplayName = a.Value,
				Tag = a.Key
			});

			sendType.Items.AddRange(sendTypeData);
			// Selecting bubbles a SendTypeChangedEvent instead of writing the packet directly, so
			// the send type is written through the event handler.
			sendType.OnSelected.Subscribe(_ => this.Buble(new SendTypeChangedEvent((EArincTypeSendEnum)sendType.SelectedItem.Tag)));
			ActivateItem(sendType);

			_sendParam = new SendParamViewModel(
				a => a.ParamItemProxyType().Title,
				a => a.Param,
				(param, a) => a.Param.GetInstance().copyFrom(param.GetInstance()),
				Packet.Param
			);
			ActivateItem(_sendParam);

			// The item matching the packet's current send type is chosen, with both sides compared
			// as int.
			sendType.SelectedItem = sendType.Items.FirstOrDefault(a => (int)a.Tag == (int)Packet.TypeSend);

			_word = new ArincWordWithAddressSelectionViewModel<SArincWordCustomPacket>(
				_lib,
				a => a.Word,
				(word, a) =>
				{
					a.Word.Address = word.Address;
					a.Word.Data = word.Data;
				});

			ActivateItem(_word);

			// The word editor's initial address and data are written to the packet before every
			// child reloads from it in the loop below.
			_word.WriteChanges(Packet);

			// IgnoreNulls drops children that do not implement IUpdatable for this packet type.
			foreach (var i in Items.Select(a => a as IUpdatable<SArincWordCustomPacket>).IgnoreNulls())
				i.Update(Packet);
		}

		public void Hanlde(SendTypeChangedEvent message)
		{
			WriteChanges(Packet);
			// The packet is updated before the event reaches the children, so they see the new
			// send type.
			TunnelOnlyChilds(message);
		}

		private void WriteChanges(SArincWordCustomPacket packet)
		{
			foreach (var i in Items.Select(a => a as IUpdatable<SArincWordCustomPacket>).IgnoreNulls())
				i.WriteChanges(packet);
		}

		public void Hanlde(WordChangedEvent message)
		{
			_word.WriteChanges(Packet);
		}

		public void Hanlde(SendParamChangedEvent message)
		{
			_sendParam.WriteChanges(Packet);
		}
	}
}
