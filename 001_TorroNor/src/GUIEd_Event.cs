/*
 * Serialises a list of target/message events, each with key/value arguments, into one sequence XML
 * string. A null or empty list gives an empty string.
 */
using System;
using UnityEngine;




[Serializable]
public class GUIEd_Event
{
  public string target;
  public string message;
  public GUIEd_EventArg[] arguments;

  public static string GetEventXml(string eventName, GUIEd_Event[] eventList)
  {
    if (eventList == null || eventList.Length == 0)
    {
      return string.Empty;
    }

    string xml = string.Format("<sequence name=\"{0}\">", eventName);
    int i = 0;
    foreach (GUIEd_Event e in eventList)
    {
      // Nodes are named by their position in the list, so two events produce nodes 0 and 1, each
      // holding one synapse.
      xml += string.Format("<node name=\"{2}\"><synapse name=\"{0}\" target=\"{1}\"", e.message, e.target, i++);
      foreach (GUIEd_EventArg v in e.arguments)
      {
        xml += string.Format(" {0}=\"{1}\"", v.key, v.value);
      }
      xml += "/></node>";
    }
    xml += "</sequence>";
    
    return xml;
  }
}




[Serializable]
public class GUIEd_EventArg
{
  public string key;
  public string value;
}
