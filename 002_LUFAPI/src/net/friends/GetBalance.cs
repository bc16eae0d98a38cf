/*
 * Asks for the balance and parses the "balance" value into value before the base handler runs. A
 * missing value reads as "", and int.Parse then throws.
 */
using LUFAPI.events;

namespace LUFAPI.net.friends {
  public class GetBalance : AFriendsRequest {
    public int value;

    public GetBalance() {
      create("balance", "");
    }

    protected override void ResponseSuccess(FriendsEventData eData) {
      this.value = int.Parse(eData.getVal("balance"));
      base.ResponseSuccess(eData);
    }
  }
}
