using System.Net.Sockets;
using TorroNor;

namespace DtUplink
{
	/// <summary>
	/// Link to the TorroNor Inspector. It connects to host:port (host defaults to localhost) when
	/// created and throws when nothing listens there. It joins the root's tick list through a
	/// default relay="tick" child; on each tick it answers every line the inspector has sent since
	/// the last tick with the compact XML of the uplink's parent tree, one line per answer.
	/// </summary>
	public class UplinkFacade : NeuronEx
	{
		private TcpClient _client;

		public UplinkFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters)
		{
			merge("<node relay=\"tick\"/>");
			Neuron host = tryGetChild("host");
			try
			{
				_client = new TcpClient(host != null ? host.Text : "localhost", (int)getNumber("port"));
			}
			catch
			{
				// The base constructor already attached this node; a failed uplink leaves no trace.
				kill();
				throw;
			}
		}

		public override void onMessage(Neuron messageItem, Neuron resultItem)
		{
			base.onMessage(messageItem, resultItem);
			if (messageItem.getName() == "tick")
			{
				Exchange();
			}
		}

		private void Exchange()
		{
			int available = _client.Available;
			if (available == 0)
			{
				return;
			}
			NetworkStream stream = _client.GetStream();
			byte[] received = new byte[available];
			int count = stream.Read(received, 0, available);
			for (int i = 0; i < count; i++)
			{
				if (received[i] == '\n')
				{
					byte[] reply = System.Text.Encoding.UTF8.GetBytes(getParent().serialize(Neuron.SerializationFormatting.Compact) + "\n");
					stream.Write(reply, 0, reply.Length);
				}
			}
		}
	}
}
