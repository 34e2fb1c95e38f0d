/*
 * A ready sender with a float priority sends through a transmitter. The transmitter passes data
 * with a message id to a subscription handler, which supplies the address and handle and receives
 * the replies.
 */
namespace Tormeno.Net.Service.Push.Server
{
	//общается с транзмиттером
	public interface iSender
	{
		bool IsReadyToSend { get; }
		float Priority { get; }

		bool send(iTransmiter tr);
	}
	//общается со счетчиком
	public interface iTransmiter
	{
		void transmit(iSubscriptionHandler s, int mid, byte[] data);
	}
	//общается с подпиской
	public interface iSubscriptionHandler
	{
		iNetAddress DestinationAddress { get; }
		int SubscriptionHandle { get; }
		bool checkPassword(int psw);
		eResultCode control(eAction act, int arg);

		void onReply(int mid, ResultCode rc);
	}
}
