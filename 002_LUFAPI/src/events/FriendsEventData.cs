// A friends service reply (written for the missing class): the reply is the same XML as the state service's, parsed the same way.
using System.Xml;

namespace LUFAPI.events {
  public class FriendsEventData : IEventData {
    private StateServiceEventData reply;

    public FriendsEventData(StateServiceEventData reply) {
      this.reply = reply;
    }

    public string getVal(string key) {
      return reply.getVal(key);
    }

    public XmlDocument XmlData { get { return reply.XmlData; } }
    public string ErrorText { get { return reply.ErrorText; } }
  }
}
