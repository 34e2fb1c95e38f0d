/*
 * Declares a chat connection contract. Messages go out through sayAll, sayUser and sayPrivate.
 * User arrivals, departures and incoming messages are reported through three events.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Driver.SMS
{
	public interface iChat : IDisposable
	{
		string UserName { get; set; }
		bool Online { get; set; }
		int EchoID { get; }
		IEnumerable<ChatUser> AllUsers { get; }
		void sayAll(string msg);
		void sayUser(ChatUser recipient, string msg);
		void sayPrivate(ChatUser recipient, string msg);
		ChatUser getUser(string name);
		event Action<ChatUser> OnUserAdd;
		event Action<ChatUser> OnUserRemove;
		event Action<ChatUser, string, bool> OnIncomingMessage;
	}
}
