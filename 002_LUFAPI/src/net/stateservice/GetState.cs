// Loads the saved state of a stage and difficulty (written for the missing class).
using System.Collections.Generic;
using LUFAPI.events;

namespace LUFAPI.net.stateservice {
  public class GetState : AStateServiceRequest {
    private int stage;
    private int difficulty;

    public GetState(int stage, int difficulty) {
      this.stage = stage;
      this.difficulty = difficulty;
      Dictionary<string, string> dict = new Dictionary<string, string>();
      dict.Add("stage", stage.ToString());
      dict.Add("difficulty", difficulty.ToString());

      create("getstate", dict, null);
    }

    // A state saved earlier in this run answers without a request.
    public override void execute() {
      string cached = cachedState(stage, difficulty);
      if (cached == null) {
        base.execute();
        return;
      }
      // read as the service's reply, whose <data> holds the saved document
      ResponseSuccess(new StateServiceEventData("", "<root method=\"getstate\"><data>" + cached + "</data></root>", false));
    }
  }
}
