/*
 * Checks whether a user is signed in and stores the username on AStateServiceRequest. It then
 * fires the logged-in or not-logged-in notification before the base success handling.
 */
using LUFAPI.application;
using LUFAPI.events;
using UnityEngine;

namespace LUFAPI.net.stateservice {
  public class IsUserSignedIn : AStateServiceRequest {
    public IsUserSignedIn() {
      create("isuserloggedin", null, null);
    }

    public override void execute() {
      // Once signed in, no request is sent and the logged-in notification fires with null event
      // data.
      if (IsSignedIn == true) {
        fireUserIsLoggedIn(null);
      } else {
        request.startRequest();
      }
    }

    protected override void ResponseSuccess(StateServiceEventData eData) {
      string _username = eData.getVal("username");

      // Any non-empty username counts as signed in; a missing value reads as "".
      IsSignedIn = _username != "";

      if(IsSignedIn == true) {
        AStateServiceRequest.Username = _username;
        this.fireUserIsLoggedIn(eData);
      }else{
        this.fireUserNotLoggedIn(eData);
      }

      base.ResponseSuccess(eData);
    }
  }
}
