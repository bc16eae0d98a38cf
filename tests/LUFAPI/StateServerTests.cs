using System;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using LUFAPI.application;
using LUFAPI.events;
using LUFAPI.net.friends;
using LUFAPI.net.stateservice;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests.LUFAPI {
  // The LUFAPI requests against the stand-in server, stepping engine frames until each answers.
  public class StateServerTests : IDisposable {
    const string COMMON_KEY = "YOUR-COMMON-STATE-GAME-ID", PARLOUR_KEY = "YOUR-PARLOUR-STATE-GAME-ID";
    StateServer server = new StateServer();

    public StateServerTests() {
      Engine.Reset();
      AStateServiceRequest.IsSignedIn = false;
      AStateServiceRequest.clearCache();
      server.AddGame("common", COMMON_KEY);
      server.AddGame("parlour", PARLOUR_KEY);
      server.User = "tester";
      server.Start(0);
      string friends = "http://127.0.0.1:" + server.Port + "/friends/";
      ApplicationSettings.Instance.tokenUrl = friends + "token";
      ApplicationSettings.Instance.balanceUrl = friends + "balance";
      ApplicationSettings.Instance.depositUrl = friends + "deposit";
      ApplicationSettings.Instance.withdrawUrl = friends + "withdraw";
      Slot("common", COMMON_KEY);
    }

    public void Dispose() {
      server.Stop();
    }

    void Slot(string gameId, string key) {
      ApplicationSettings.Instance.gameId = gameId;
      ApplicationSettings.Instance.ssURL = "http://127.0.0.1:" + server.Port + "/state";
      ApplicationSettings.STATESERVICE_XOR_KEY = key;
    }

    internal static void RunUntil(Func<bool> done) {
      Stopwatch clock = Stopwatch.StartNew();
      while (!done()) {
        Assert.True(clock.ElapsedMilliseconds < 10000, "no answer");
        Engine.Step(0.02f);
        Thread.Sleep(1);
      }
    }

    static StateServiceEventData Run(AStateServiceRequest request) {
      StateServiceEventData reply = null;
      request.setListeners(e => reply = e, e => reply = e, null, null);
      request.execute();
      RunUntil(() => reply != null);
      return reply;
    }

    static FriendsEventData Run(AFriendsRequest request) {
      FriendsEventData reply = null;
      request.setListeners(e => reply = e, e => reply = e, null, null);
      request.execute();
      RunUntil(() => reply != null);
      return reply;
    }

    static string SignIn() {
      string answer = null;
      IsUserSignedIn check = new IsUserSignedIn();
      check.setListeners(null, e => answer = "failed", e => answer = e.getVal("username"), e => answer = "");
      check.execute();
      RunUntil(() => answer != null);
      return answer;
    }

    [Fact]
    public void SignInNamesTheServersUserOrNobody() {
      Assert.Equal("tester", SignIn());
      Assert.True(AStateServiceRequest.IsSignedIn);

      AStateServiceRequest.IsSignedIn = false;
      server.User = null;
      Assert.Equal("", SignIn());
    }

    [Fact]
    public void SaveThenLoadKeepsEachSlotApart() {
      XmlDocument save = new XmlDocument();
      save.LoadXml("<save><FreestylePets>Cat</FreestylePets></save>");
      Slot("parlour", PARLOUR_KEY);
      Assert.Equal("", Run(new SaveState(save, 0, 0)).ErrorText);
      AStateServiceRequest.clearCache();

      Assert.Equal("&lt;save&gt;&lt;FreestylePets&gt;Cat&lt;/FreestylePets&gt;&lt;/save&gt;", Run(new GetState(0, 0)).getVal("save"));
      Slot("common", COMMON_KEY);
      Assert.Equal("", Run(new GetState(0, 0)).getVal("save"));
      server.User = "other";
      Slot("parlour", PARLOUR_KEY);
      Assert.Equal("", Run(new GetState(0, 0)).getVal("save"));
    }

    [Fact]
    public void WithdrawBeyondTheBalanceIsRefused() {
      server.SetBalance("tester", 100);

      Assert.Equal("Insufficient funds", Run(new WithdrawCurrency(101)).ErrorText);
      Assert.Equal("70", Run(new WithdrawCurrency(30)).getVal("balance"));
      Assert.Equal("75", Run(new DepositCurrency(5)).getVal("balance"));
      GetBalance balance = new GetBalance();
      Run(balance);
      Assert.Equal(75, balance.value);
    }

    [Fact]
    public void FriendshipListCarriesEachFriendsAvatarEscaped() {
      server.AddFriend("tester", "bob");
      server.AddFriend("tester", "ann");
      server.SetState("bob", "common", "0", "0", "<avatar><name>Bob</name></avatar>");
      GetFriendshipList list = new GetFriendshipList();

      Assert.Equal("", Run(list).ErrorText);
      Assert.Equal(new[] { "&lt;avatar&gt;&lt;name&gt;Bob&lt;/name&gt;&lt;/avatar&gt;", "" }, list.friends);
    }

    [Fact]
    public void ToplistIsTheHeldScoresBestFirst() {
      server.AddScore("bob", "common", "0", "0", 10);
      server.AddScore("ann", "common", "0", "0", 30);
      server.AddScore("bob", "common", "1", "0", 99);
      GetToplist toplist = new GetToplist(0, 0);
      Run(toplist);

      Assert.Equal(new[] { "ann", "bob" }, Array.ConvertAll(toplist.Scores, s => s.User));
      Assert.Equal(new[] { 30, 10 }, Array.ConvertAll(toplist.Scores, s => s.Value));
    }
  }
}
