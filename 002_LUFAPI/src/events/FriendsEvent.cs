// Listener of a friends service request (written for the missing delegate).
namespace LUFAPI.events {
  public delegate void FriendsEvent(FriendsEventData eData);
}
