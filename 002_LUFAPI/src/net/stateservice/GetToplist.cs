/*
 * Requests the top list for a stage and difficulty. Each child of the reply's data node becomes a
 * Score built from its user and score attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LUFAPI.events;

namespace LUFAPI.net.stateservice {
  public class GetToplist : AStateServiceRequest {
    public GetToplist(int stage, int difficulty) {
      Dictionary<string, string> dict = new Dictionary<string, string>();
      dict.Add("stage", stage.ToString());
      dict.Add("difficulty", difficulty.ToString());

      create ("gettoplist", dict, null);
    }

    protected override void ResponseSuccess(StateServiceEventData eData) {
      List<Score> tempScores = new List<Score>();

      try {
        if(eData.DataNode != null) {
          foreach(XmlNode node in eData.DataNode.ChildNodes) {
            // A missing attribute or a score that is not a whole number throws, and the empty
            // catch ends the loop, keeping only the scores read before it. The date is the local
            // time of parsing, not a value from the reply.
            tempScores.Add(new Score(node.Attributes["user"].Value, int.Parse(node.Attributes["score"].Value), DateTime.Now));
          }
        }
      } catch {
      }

      this.data = tempScores.ToArray();
      base.ResponseSuccess(eData);
    }

    public Score[] Scores { get { return this.data != null ? (Score[])this.data : null; } }
  }

  public class Score {
    public int Value;
    public string User = "";
    public DateTime Date = DateTime.Now;

    public Score(string user, int value, DateTime date) {
      this.User = user;
      this.Value = value;
      this.Date = date;
    }
  }
}
