// Adds to the user's friends balance (written for the missing class).
using LUFAPI.events;

namespace LUFAPI.net.friends {
  public class DepositCurrency : AFriendsRequest {
    public DepositCurrency(int value) {
      create("deposit", value.ToString());
    }
  }
}
