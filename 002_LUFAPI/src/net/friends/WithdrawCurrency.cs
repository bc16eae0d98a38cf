/*
 * Sends a "withdraw" request carrying the amount as a decimal string, and leaves success handling
 * to the base class.
 */
using LUFAPI.events;

namespace LUFAPI.net.friends {
  public class WithdrawCurrency : AFriendsRequest {
    public WithdrawCurrency(int value) {
      create("withdraw", value.ToString());
    }

    protected override void ResponseSuccess(FriendsEventData eData) {
      base.ResponseSuccess(eData);
    }
  }
}
