/*
 * Wraps a state service call in an XML message, XOR-encrypts it and posts it as a form through the
 * base Unity request. Replies are decrypted before the base class builds its event data.
 * startRequest builds the XML. Encryption finishes in onCompleteRequest, which sets the form
 * fields and starts the download. raiseSuccess reverses the encryption and turns a decryption
 * failure into an error event.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LUFAPI.application;
using LUFAPI.net.encryption;
using UnityEngine;

namespace LUFAPI.net.request {
  public class StateServiceHTTPRequest : UnityUrlRequest {
    protected Dictionary<string, string> header;
    public string method;
    public XmlDocument data;
    private string inputContent = "";

    public override void startRequest() {
      // The URL always comes from settings, so any Url set before this call is replaced.
      Url = ApplicationSettings.STATESERVICE_URL;

      // For method "savestate" with Header stage=1 and difficulty=2, the text becomes the
      // declaration, an opening root element with method="savestate", then <stage>1</stage> and
      // <difficulty>2</difficulty> on their own lines, and the closing root element.
      inputContent = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><" + ApplicationSettings.XML_ROOTNAME  + " method=\"" + method + "\">" + Environment.NewLine;

      foreach (string key in Header.Keys) {
        inputContent += "<" + key + ">" + Header[key] + "</" + key + ">" + Environment.NewLine;
      }

      if(data != null) {
        inputContent += "<data>" + Environment.NewLine;
        inputContent += data.OuterXml + Environment.NewLine;
        inputContent += "</data>" + Environment.NewLine;
      }

      inputContent += "</" + ApplicationSettings.XML_ROOTNAME + ">";

      if(ApplicationSettings.DO_DEBUG) Debug.Log ("" +
        " +_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_");
      
      if(ApplicationSettings.DO_DEBUG) Debug.Log (" +_+_"+
        " BEFORE encryption - "+
        Time.realtimeSinceStartup);
      
      if(ApplicationSettings.DO_DEBUG) Debug.Log (" +_+_"+
        " length : "+
        inputContent.Length);
      
      if(ApplicationSettings.DO_DEBUG) Debug.Log ("" +
        " +_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_");
      
      // Encryption completes through the callback, so the download starts only once
      // onCompleteRequest runs.
      XORCoroutine.Instance.encrypt(inputContent, ApplicationSettings.STATESERVICE_XOR_KEY, onCompleteRequest);
    }

    private void onCompleteRequest(string eString) {
      // A new dictionary replaces any earlier parameters, so only Input and GameId are posted.
      UrlParams = new Dictionary<string, string>();
      UrlParams.Add("Input", eString);
      UrlParams.Add("GameId", ApplicationSettings.STATESERVICE_GAME_ID);

      if(ApplicationSettings.DO_DEBUG) Debug.Log ("" +
        " +_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_");
      
      if(ApplicationSettings.DO_DEBUG) Debug.Log (" +_+_"+
        " AFTER encryption - "+
        Time.realtimeSinceStartup);
      
      if(ApplicationSettings.DO_DEBUG) Debug.Log ("" +
        " +_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_+_");

      // Forces the base class onto its form-posting coroutine rather than the SOAP one, and makes
      // the event data skip the SOAP path.
      IsSoapService = false;
      base.startRequest();
    }

    protected override void raiseSuccess(string text) {
      if(ApplicationSettings.DO_DEBUG) Debug.Log("Decrypting ["+text+"] ... ");

      // Exceptions from decryption are caught and reported as an error event carrying the raw
      // text, so listeners get CallFailed instead of the exception.
      System.Exception uhOH = null;
      string result = "";
      try {
       result = XOR.dycrypt(text, ApplicationSettings.STATESERVICE_XOR_KEY);
      }catch(System.Exception e) {
        uhOH = e;
      }

      if(uhOH == null) {
        if(ApplicationSettings.DO_DEBUG) Debug.Log("... decryption result ["+result+"]");
        base.raiseSuccess(result);
      }else{
        base.raiseError(uhOH.Message + " While attempting to decrypt ["+text+"].");
      }
    }

    public Dictionary<string, string> Header { get { 
        if(header == null) {
          header = new Dictionary<string, string>();
        }
        return this.header;
      } 
      set {
        this.header = value;
      }
    }
  }
}
