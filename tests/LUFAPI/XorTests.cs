using LUFAPI.net.encryption;
using UnityEngine;
using Xunit;

namespace Tests.LUFAPI {
  public class XorTests {
    [Theory]
    [InlineData("<root method=\"isuserloggedin\"><username>tester</username></root>", "YOUR-COMMON-STATE-GAME-ID")]
    [InlineData("<save><name>Zoë &amp; 猫</name></save>", "k")]
    [InlineData("<root method=\"savestate\"/>", "")]
    public void DycryptInvertsTheCoroutinesEncrypt(string text, string key) {
      Engine.Reset();
      string cipher = null;
      XORCoroutine.Instance.encrypt(text, key, c => cipher = c);
      Engine.Step(0.02f);

      Assert.Equal(XOR.encrypt(text, key), cipher);
      Assert.DoesNotContain("<", cipher);
      Assert.Equal(text, XOR.dycrypt(cipher, key));
    }

    [Fact]
    public void CiphertextIsBase64OfTheUtf8BytesXorTheKey() {
      Assert.Equal("ZT06PVljIig5JyFJbnYoJzBeIjMhKkouIT0mO3ATfzo+KD0gTD4xfyAgXjMkP3kCPDc8PTszQCZxcWI9IUInag==",
        XOR.encrypt("<root method=\"isuserloggedin\"><username>tester</username></root>", "YOUR-COMMON-STATE-GAME-ID"));
    }

    [Fact]
    public void DycryptThrowsOnTextThatIsNoCiphertext() {
      Assert.ThrowsAny<System.FormatException>(() => XOR.dycrypt("Unknown GameId [x]", "k"));
    }
  }
}
