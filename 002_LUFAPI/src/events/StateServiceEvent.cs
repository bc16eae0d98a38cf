// Listener of a state service request (written for the missing delegate).
namespace LUFAPI.events {
  public delegate void StateServiceEvent(StateServiceEventData eData);
}
