using LUFAPI.events;
using Xunit;

namespace Tests.LUFAPI {
  public class ReplyParsingTests {
    static StateServiceEventData Parse(string reply) {
      return new StateServiceEventData("", reply, false);
    }

    [Fact]
    public void ChildrenOfRootBecomeValues() {
      StateServiceEventData e = Parse("<?xml version=\"1.0\"?><root method=\"isuserloggedin\"><username>bob</username></root>");
      Assert.Equal("", e.ErrorText);
      Assert.Equal("bob", e.getVal("username"));
      Assert.Equal("", e.getVal("missing"));
    }

    [Fact]
    public void ChildrenOfDataBecomeValuesStillEscaped() {
      StateServiceEventData e = Parse("<root method=\"getstate\"><stage>0</stage><data><save>&lt;a/&gt;</save></data></root>");
      Assert.Equal("&lt;a/&gt;", e.getVal("save"));
      Assert.Equal("", e.getVal("stage"));
    }

    [Fact]
    public void ErrorMethodGivesTheFirstChildsTextAsErrorText() {
      StateServiceEventData e = Parse("<root method=\"error\"><message>User not logged in</message></root>");
      Assert.Equal("User not logged in", e.ErrorText);
    }

    [Fact]
    public void LegoReplyGivesTheValidationResult() {
      StateServiceEventData e = Parse("<LEGO><ValidationResult>Valid</ValidationResult></LEGO>");
      Assert.Equal("", e.ErrorText);
      Assert.Equal("Valid", e.getVal("ValidationResult"));
    }

    [Fact]
    public void EmptyReplySaysSo() {
      Assert.Equal("Response was empty", Parse("").ErrorText);
    }
  }
}
