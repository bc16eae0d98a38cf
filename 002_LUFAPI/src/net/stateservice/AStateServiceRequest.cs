// Base of the state service requests (written for the missing class): wraps a StateServiceHTTPRequest component and routes its events to the listeners.
using System.Collections.Generic;
using System.Xml;
using LUFAPI.events;
using LUFAPI.net.request;
using UnityEngine;

namespace LUFAPI.net.stateservice {
  public abstract class AStateServiceRequest {
    // The last isuserloggedin reply named a user; kept for the whole run.
    public static bool IsSignedIn = false;
    public static string Username = "";

    // Saved states by stage and difficulty, so a load after a save needs no round trip.
    private static Dictionary<string, string> cache = new Dictionary<string, string>();

    protected StateServiceHTTPRequest request;
    protected object data;

    private StateServiceEvent success;
    private StateServiceEvent fail;
    private StateServiceEvent userSignedIn;
    private StateServiceEvent userNotSignedIn;

    protected void create(string method, Dictionary<string, string> header, XmlDocument data) {
      request = new GameObject("StateServiceRequest " + method).AddComponent<StateServiceHTTPRequest>();
      request.method = method;
      request.Header = header;
      request.data = data;
      request.CallSuccess += ResponseSuccess;
      request.CallFailed += ResponseFailed;
    }

    public void setListeners(StateServiceEvent success, StateServiceEvent fail, StateServiceEvent userSignedIn, StateServiceEvent userNotSignedIn) {
      this.success = success;
      this.fail = fail;
      this.userSignedIn = userSignedIn;
      this.userNotSignedIn = userNotSignedIn;
    }

    public virtual void execute() {
      request.startRequest();
    }

    protected virtual void ResponseSuccess(StateServiceEventData eData) {
      if (success != null) success(eData);
      destroyUnprogressedPart();
    }

    private void ResponseFailed(StateServiceEventData eData) {
      if (fail != null) fail(eData);
      destroyUnprogressedPart();
    }

    protected virtual void destroyUnprogressedPart() {
      if (request != null) Object.Destroy(request.gameObject);
      request = null;
    }

    // Without a reply (already signed in), the event carries the known username.
    protected void fireUserIsLoggedIn(StateServiceEventData eData) {
      if (eData == null) {
        eData = new StateServiceEventData("", "");
        eData.setVal("username", Username);
      }
      if (userSignedIn != null) userSignedIn(eData);
    }

    protected void fireUserNotLoggedIn(StateServiceEventData eData) {
      if (userNotSignedIn != null) userNotSignedIn(eData);
    }

    protected static void cacheState(int stage, int difficulty, string xml) {
      cache[stage + "/" + difficulty] = xml;
    }

    // The cached state (the saved document), or null.
    protected static string cachedState(int stage, int difficulty) {
      string xml;
      return cache.TryGetValue(stage + "/" + difficulty, out xml) ? xml : null;
    }

    public static void clearCache() {
      cache.Clear();
    }
  }
}
