using LUFAPI.events;
using Xunit;

namespace Tests.LUFAPI {
  public class ReplyParsingTests {
    static StateServiceEventData Parse(string reply) {
      return new StateServiceEventData("", reply, false);
    }

    [Fact]
    public void ChildrenOfDataOrElseOfRootBecomeValues() {
      StateServiceEventData e = Parse("<?xml version=\"1.0\"?><root method=\"isuserloggedin\"><username>bob</username></root>");
      Assert.Equal("", e.ErrorText);
      Assert.Equal("bob", e.getVal("username"));
      Assert.Equal("", e.getVal("missing"));

      e = Parse("<root method=\"getstate\"><stage>0</stage><data><save><a>&lt;b&gt;</a></save></data></root>");
      Assert.Equal("<a>&lt;b&gt;</a>", e.getVal("save"));
      Assert.Equal("", e.getVal("stage"));
    }

    [Fact]
    public void ErrorsValidationAndEmptyReplies() {
      Assert.Equal("User not logged in", Parse("<root method=\"error\"><message>User not logged in</message></root>").ErrorText);
      StateServiceEventData e = Parse("<LEGO><ValidationResult>Valid</ValidationResult></LEGO>");
      Assert.Equal("", e.ErrorText);
      Assert.Equal("Valid", e.getVal("ValidationResult"));
      Assert.Equal("Response was empty", Parse("").ErrorText);
    }
  }
}
