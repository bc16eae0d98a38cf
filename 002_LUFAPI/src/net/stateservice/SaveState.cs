/*
 * Saves a state document for a stage and difficulty by passing both to create along with the
 * document. Once the call succeeds, it hands the saved XML to cacheState.
 */
using System.Collections.Generic;
using System.Xml;
using LUFAPI.events;

namespace LUFAPI.net.stateservice {
  public class SaveState : AStateServiceRequest {
    private XmlDocument mainSaveData;

    public SaveState(XmlDocument saveData, int stage, int difficulty) {
      this.mainSaveData = saveData;
      Dictionary<string, string> dict = new Dictionary<string, string>();
      dict.Add("stage", stage.ToString());
      dict.Add("difficulty", difficulty.ToString());

      create("savestate", dict, saveData);
    }

    protected override void ResponseSuccess(StateServiceEventData eData) {
      // Stage and difficulty are read back from the request header rather than kept separately.
      // mainSaveData must still be set here, so this relies on destroyUnprogressedPart not having
      // run yet.
      cacheState(int.Parse(request.Header["stage"]), int.Parse(request.Header["difficulty"]), mainSaveData.OuterXml);
      base.ResponseSuccess(eData);
    }
    protected override void destroyUnprogressedPart() {
      base.destroyUnprogressedPart();
      mainSaveData = null;
    }
  }
}
