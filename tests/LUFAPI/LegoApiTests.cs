using System.Net;
using System.Net.Sockets;
using System.Threading;
using LUFAPI.application;
using LUFAPI.net.stateservice;
using TorroNor;
using UnityEngine;
using Xunit;

namespace Tests.LUFAPI {
  // The game's side of the services: slot switching (LUFSettings) and retries (LegoAPI.Fail).
  public class LegoApiTests {
    static string Slot(string name, string gameId, string url) {
      return "<node name=\"" + name + "\"><node name=\"gameId\" value=\"" + gameId + "\"/>"
        + (url == null ? "" : "<node name=\"stateServicesURL\" value=\"" + url + "\"/>") + "</node>";
    }

    [Fact]
    public void ApplySwitchesTheSlotTheNextRequestUses() {
      LUFSettings common = new LUFSettings(Neuron.generate(Slot("c", "common", "http://127.0.0.1:1/state")), "COMMON-KEY");
      LUFSettings parlour = new LUFSettings(Neuron.generate(Slot("p", "parlour", null)), "PARLOUR-KEY");

      common.apply();
      Assert.Equal("common", ApplicationSettings.STATESERVICE_GAME_ID);
      Assert.Equal("COMMON-KEY", ApplicationSettings.STATESERVICE_XOR_KEY);
      parlour.apply();
      Assert.Equal("parlour", ApplicationSettings.STATESERVICE_GAME_ID);
      Assert.Equal("PARLOUR-KEY", ApplicationSettings.STATESERVICE_XOR_KEY);
      Assert.Equal("http://127.0.0.1:1/state", ApplicationSettings.STATESERVICE_URL);
    }

    [Fact]
    public void AFailingRequestIsSentThreeTimesBeforeItsFailCallback() {
      Engine.Reset();
      AStateServiceRequest.IsSignedIn = false;
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      // a service whose every answer fails to decrypt
      HttpListener service = new HttpListener();
      service.Prefixes.Add("http://127.0.0.1:" + port + "/");
      service.Start();
      int sent = 0;
      new Thread(() => {
        try {
          while (true) {
            HttpListenerContext ctx = service.GetContext();
            Interlocked.Increment(ref sent);
            ctx.Response.OutputStream.Write(new byte[] { (byte)'!' }, 0, 1);
            ctx.Response.Close();
          }
        } catch (HttpListenerException) {}
      }) { IsBackground = true }.Start();

      NeuronFactoryStore.add<TorroNorRoot>("root");
      Facades<TorroNorRoot>.Register((TorroNorRoot)Neuron.generate("<root><node name=\"config\">"
        + Slot("stateServiceCommonConfiguration", "common", "http://127.0.0.1:" + port + "/state")
        + Slot("stateServiceParlourConfiguration", "parlour", "http://127.0.0.1:" + port + "/state") + "</node></root>"));
      LegoAPI api = new LegoAPI();
      int failed = 0;
      api.checkLogIn(() => {}, () => failed++);
      StateServerTests.RunUntil(() => failed > 0);
      service.Stop();

      Assert.Equal(3, sent);
      Assert.Equal(1, failed);
      Assert.Equal(ESignedIn.NOT_SIGNED_IN, api.isSignedIn);
    }
  }
}
