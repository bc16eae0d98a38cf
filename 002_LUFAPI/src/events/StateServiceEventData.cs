/*
 * Turns the text of a state service response into a lookup of string values, and keeps the parsed
 * XmlDocument and its root and data nodes for callers that need more. Only the three-argument
 * constructor parses. An empty response ends early; otherwise the XML is loaded and one of two
 * root layouts is read. Problems are reported by rewriting ErrorText rather than by throwing,
 * except that malformed XML makes LoadXml throw.
 */
using System.Collections.Generic;
using System.Xml;
using LUFAPI.application;
using UnityEngine;

namespace LUFAPI.events {
  public class StateServiceEventData : IEventData {
    private Dictionary<string, string> data;
    private XmlDocument xmlDoc;
    private XmlNode rootNode = null;
    private XmlNode dataNode = null;

    public string _errorText = "";
    public string _responseText = "";

    /// <summary>
    /// Stores the two texts only. No XML is parsed, so Data stays empty and the node properties
    /// stay null.
    /// </summary>
    public StateServiceEventData(string errorText, string responseText) {
      this.ErrorText = errorText;
      this.ResponseText = responseText;
    }

    public StateServiceEventData(string errorText, string responseText, bool isSoap) {
      this.ErrorText = errorText;
      this.ResponseText = responseText;

      if (!isSoap) {
        System.IO.StringReader stringReader = new System.IO.StringReader(responseText);
        ResponseText = stringReader.ReadToEnd();
        stringReader.Close();
      }

      if (ErrorText.Length > 0 && ApplicationSettings.DO_DEBUG) {
        Debug.LogError("...ERROR TEXT [" + ErrorText + "]");
      }

      // An empty response keeps any error passed in and adds a default message only when there is
      // none. This is the path raiseError takes, since it passes an empty response.
      if (ResponseText.Length == 0) {
        if (ErrorText.Length == 0) ErrorText = "Response was empty";
        return;
      }

      xmlDoc = new XmlDocument();
      // With no resolver, external DTDs or entities named in the response are not fetched while
      // loading.
      xmlDoc.XmlResolver = null;
      xmlDoc.LoadXml(ResponseText);

      rootNode = xmlDoc.SelectSingleNode("//root");

      if (rootNode == null) {
        rootNode = xmlDoc.SelectSingleNode("//LEGO");

        if (rootNode == null) {
          ErrorText = "LUFAPI-StateEventData(), Root + LEGO Node was NULL - " + ErrorText;
          return;
        }

        //If I have a root, than I can find my DATA node
        dataNode = rootNode.SelectSingleNode("//ValidationResult");

        // The "//" path searches the whole document, not just below the root, so the first
        // ValidationResult element anywhere is taken. Its text is stored under the key
        // "ValidationResult".
        if (dataNode == null) {
          ErrorText = "LUFAPI-StateEventData(), LEGO Node found, but ValidationResult was NULL - " + ErrorText;
          return;
        }

        setVal("ValidationResult", dataNode.InnerText);

      } else {

        XmlAttribute attr = rootNode.Attributes["method"];

        if (attr == null) {
          ErrorText = "LUFAPI-StateEventData(), No Response attribute METHOD found - " + ErrorText;
          return;
        }

        // For a method of "error", the message is the inner text of the root's first child, and it
        // replaces any error passed in.
        if (attr.Value == "error") {
          ErrorText = rootNode.FirstChild.InnerText;
          return;
        }

        //If I have a root, than I can find my DATA node
        dataNode = rootNode.SelectSingleNode("//data");

        //Iterate through the children
        foreach (XmlNode node in (dataNode == null ? rootNode.ChildNodes : dataNode.ChildNodes)) {

          if (ApplicationSettings.DO_DEBUG) Debug.Log(node.Name);
          if (ApplicationSettings.DO_DEBUG) Debug.Log(node.InnerXml);

          // Each child becomes a key with its inner XML as the value. For example,
          // <data><score>5</score></data> gives score="5". Without a data element, the root's own
          // children are read instead, and a repeated name keeps the last value.
          setVal(node.Name, node.InnerXml);
        }
      }
    }

    /// <summary>
    /// Adds the key or overwrites it, so a later value for the same key replaces an earlier one.
    /// </summary>
    public void setVal(string key, string obj) {
      if (Data.ContainsKey(key)) {
        Data[key] = obj;
      } else {
        Data.Add(key, obj);
      }
    }

    public string getVal(string key) {
      return (Data.ContainsKey(key) ? Data[key] : "");
    }

    /// <summary>
    /// A missing key gives 0, but a value that is empty or not a whole number makes int.Parse
    /// throw.
    /// </summary>
    public int getValAsInt(string key) {
      return (Data.ContainsKey(key) ? int.Parse(Data[key]) : 0);
    }

    /// <summary>
    /// Created on first read, so Data is never null unless a caller assigns null.
    /// </summary>
    public Dictionary<string, string> Data {
      get {
        if (data == null) data = new Dictionary<string, string>();
        return data;
      }
      set { data = value; }
    }
    public XmlDocument XmlData { get { return xmlDoc; } }
    public XmlNode RootNode { get { return rootNode; } }
    public XmlNode DataNode { get { return dataNode; } }
    public string ErrorText { get { return _errorText; } set { _errorText = value; } }
    public string ResponseText { get { return _responseText; } set { _responseText = value; } }
  }
}
