namespace Tormeno.Net.Driver.SMS
{
	/// <summary>
	/// A participant of an iChat: the user name and the echo id of the device it talks from.
	/// </summary>
	public class ChatUser
	{
		public ChatUser(string name, int echo_id)
		{
			Name = name;
			EchoID = echo_id;
		}

		public string Name { get; private set; }
		public int EchoID { get; private set; }

		public override string ToString() { return Name + "@" + EchoID; }
	}
}
