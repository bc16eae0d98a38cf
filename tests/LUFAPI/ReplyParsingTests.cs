using LUFAPI.events;
using Xunit;

namespace Tests.LUFAPI {
  public class ReplyParsingTests {
    static StateServiceEventData Parse(string reply) {
      return new StateServiceEventData("", reply, false);
    }

    // the services' refusals (a save while signed out, a withdraw beyond the balance) come as error replies,
    // which no services test meets; LegoAPI fails a request on their text
    [Fact]
    public void AnErrorReplysMessageIsTheErrorText() {
      Assert.Equal("User not logged in", Parse("<root method=\"error\"><message>User not logged in</message></root>").ErrorText);
    }
  }
}
