// Base of the friends service requests (written for the missing class): POSTs method and value to the operation's URL, the reply is plain XML.
using LUFAPI.application;
using LUFAPI.events;
using LUFAPI.net.request;
using UnityEngine;

namespace LUFAPI.net.friends {
  public abstract class AFriendsRequest {
    protected UnityUrlRequest request;

    private FriendsEvent success;
    private FriendsEvent fail;

    protected void create(string method, string value) {
      request = new GameObject("FriendsRequest " + method).AddComponent<UnityUrlRequest>();
      request.Url = urlOf(method);
      request.IsEncrypted = ApplicationSettings.FRIENDS_IS_ENCRYPTED;
      request.UrlParams.Add("method", method);
      request.UrlParams.Add("value", value);
      request.CallSuccess += onSuccess;
      request.CallFailed += onFailed;
    }

    // The config names no URL for the friendship list: it goes to tokenUrl, the one friends URL no operation claims.
    private static string urlOf(string method) {
      ApplicationSettings s = ApplicationSettings.Instance;
      switch (method) {
        case "balance": return s.balanceUrl;
        case "deposit": return s.depositUrl;
        case "withdraw": return s.withdrawUrl;
        default: return s.tokenUrl;
      }
    }

    // The sign-in listeners are taken for the callers' sake; the friends service never answers about sign-in.
    public void setListeners(FriendsEvent success, FriendsEvent fail, FriendsEvent userSignedIn, FriendsEvent userNotSignedIn) {
      this.success = success;
      this.fail = fail;
    }

    public virtual void execute() {
      request.startRequest();
    }

    protected virtual void ResponseSuccess(FriendsEventData eData) {
      if (success != null) success(eData);
      destroy();
    }

    private void onSuccess(StateServiceEventData eData) {
      ResponseSuccess(new FriendsEventData(eData));
    }

    private void onFailed(StateServiceEventData eData) {
      if (fail != null) fail(new FriendsEventData(eData));
      destroy();
    }

    private void destroy() {
      if (request != null) Object.Destroy(request.gameObject);
      request = null;
    }
  }
}
