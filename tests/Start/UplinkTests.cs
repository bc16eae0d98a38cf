/*
 * Checks the TCP uplink that the start opens when it is given a port. A loopback listener stands
 * in for the inspector, and boot connects to it and joins the uplink facade to the root's tick
 * node. On later ticks the facade answers each line it reads with the compact serialized tree.
 * When nothing listens on the port, boot logs a warning, adds no facade and still reaches Intro.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 5, job 7: with createUplink set, the start links to the TorroNor Inspector listening on the port and
// the uplink answers it on the root's tick; with no inspector the start warns and goes on.
public class UplinkTests {
	[Fact]
	public void TheUplinkConnectsJoinsTheTickAndAnswersEachLineWithTheTree() {
		// Port 0 lets the system choose a free port, which is read back from the endpoint.
		TcpListener inspector = new TcpListener(IPAddress.Loopback, 0);
		inspector.Start();
		try {
			int port = ((IPEndPoint)inspector.LocalEndpoint).Port;
			TorroNorRoot root = PlayerScene.Boot(null, port);
			Assert.Contains("DebugLog(TorroNor Inspector initialised on uplink port " + port + ")", Application.ExternalCalls);
			Assert.NotNull(root.getChild("tick").tryGetChild("uplinkFacade"));
			using (TcpClient link = inspector.AcceptTcpClient()) {
				// A missing answer makes ReadLine fail after five seconds instead of blocking the
				// test.
				link.ReceiveTimeout = 5000;
				StreamReader answers = new StreamReader(link.GetStream());
				Engine.Step(Player.FRAME);
				// The inspector has sent nothing yet, so the uplink has sent nothing back.
				Assert.Equal(0, link.Available);
				// Two newlines form two empty lines, and each gets one answer, hence two
				// ReadLines.
				link.GetStream().Write(new byte[] { (byte)'\n', (byte)'\n' }, 0, 2);
				Scene.Run(0.1f, Player.FRAME);
				string tree = root.serialize(Neuron.SerializationFormatting.Compact);
				Assert.Equal(tree, answers.ReadLine());
				Assert.Equal(tree, answers.ReadLine());
			}
		} finally {
			// The listener is stopped even when an assert fails.
			inspector.Stop();
		}
	}

	[Fact]
	public void WithNoInspectorTheStartWarnsAndGoesOn() {
		TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		int port = ((IPEndPoint)closed.LocalEndpoint).Port;
		// Stopping right after taking the port leaves a port with nothing listening, so the
		// connect fails.
		closed.Stop();
		TorroNorRoot root = PlayerScene.Boot(null, port);
		Assert.Contains(Application.ExternalCalls, c => c.StartsWith("DebugWarning(Problem Initialising Uplink, is the inspector listening? :"));
		Assert.Null(root.tryGetChild("uplinkFacade"));
		Assert.Null(root.getChild("tick").tryGetChild("uplinkFacade"));
		Assert.Equal("Intro", Facades<FlowFacade>.Instance.CurrentLocation);
	}
}
