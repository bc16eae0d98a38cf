/*
 * Checks that each LUFSettings, built from a settings node and a key, writes its game id, key and
 * state URL into the static ApplicationSettings when apply runs. The last apply therefore decides
 * which slot the next request goes to.
 */
using LUFAPI.application;
using TorroNor;
using Xunit;

namespace Tests.LUFAPI {
  // The game's side of the services: LUFSettings switches the slot the next request goes to.
  public class LegoApiTests {
    /// <summary>
    /// Builds a slot's settings node with its gameId; a null url leaves out the stateServicesURL
    /// child altogether.
    /// </summary>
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
      // The parlour node has no stateServicesURL, yet the URL still reads the common slot's after
      // its apply, so a slot without a URL keeps the one applied before it.
      Assert.Equal("http://127.0.0.1:1/state", ApplicationSettings.STATESERVICE_URL);
    }
  }
}
