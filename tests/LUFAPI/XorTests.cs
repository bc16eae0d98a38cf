/*
 * Pins XOR.encrypt's Base64 output for one sign-in check request under the common key, so any
 * change to the cipher fails here.
 */
using LUFAPI.net.encryption;
using Xunit;

namespace Tests.LUFAPI {
  public class XorTests {
    [Fact]
    public void CiphertextIsBase64OfTheUtf8BytesXorTheKey() {
      Assert.Equal("ZT06PVljIig5JyFJbnYoJzBeIjMhKkouIT0mO3ATfzo+KD0gTD4xfyAgXjMkP3kCPDc8PTszQCZxcWI9IUInag==",
        XOR.encrypt("<root method=\"isuserloggedin\"><username>tester</username></root>", "YOUR-COMMON-STATE-GAME-ID"));
    }
  }
}
