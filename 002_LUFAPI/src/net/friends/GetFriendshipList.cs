// Fetches the user's friends: one entry per child of the reply's <data>, its content kept escaped (written for the missing class).
using System.Collections.Generic;
using System.Xml;
using LUFAPI.events;

namespace LUFAPI.net.friends {
  public class GetFriendshipList : AFriendsRequest {
    public string[] friends;

    public GetFriendshipList() {
      create("friendshiplist", "");
    }

    protected override void ResponseSuccess(FriendsEventData eData) {
      List<string> list = new List<string>();
      XmlNode dataNode = eData.XmlData == null ? null : eData.XmlData.SelectSingleNode("//data");
      if (dataNode != null) {
        foreach (XmlNode node in dataNode.ChildNodes) list.Add(node.InnerXml);
      }
      friends = list.ToArray();
      base.ResponseSuccess(eData);
    }
  }
}
