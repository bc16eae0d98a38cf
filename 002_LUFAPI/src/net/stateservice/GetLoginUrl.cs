// Asks the state service for the sign-in page's URL (written for the missing class).
using LUFAPI.events;

namespace LUFAPI.net.stateservice {
  public class GetLoginUrl : AStateServiceRequest {
    public string LoginUrl = "";

    public GetLoginUrl() {
      create("getloginurl", null, null);
    }

    protected override void ResponseSuccess(StateServiceEventData eData) {
      LoginUrl = eData.getVal("loginurl");
      base.ResponseSuccess(eData);
    }
  }
}
