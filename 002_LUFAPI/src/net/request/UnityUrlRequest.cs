/*
 * Runs one HTTP request as a Unity coroutine on a MonoBehaviour and reports the outcome through
 * CallSuccess or CallFailed, each carrying a StateServiceEventData. startRequest clears the
 * previous texts and picks one of two coroutines by IsSoapService. LoadFromURL sends a GET or a
 * form POST and trims the reply, while LoadFromSoapURL posts the SOAPEnvelope bytes and lets the
 * envelope extract the result. Both end in raiseError or raiseSuccess, which subclasses override
 * to transform the text first.
 */
using System.Collections;
using System.Collections.Generic;
using LUFAPI.application;
using LUFAPI.events;
using LUFAPI.net.request._base;
using UnityEngine;

namespace LUFAPI.net.request {
  public class UnityUrlRequest : MonoBehaviour, IUrlRequest {
    public event StateServiceEvent CallSuccess;
    public event StateServiceEvent CallFailed;

    private string url;
    private bool isEncrypted = true;

    private string responseText;
    private string errorText;

    private WWW currentDownload;

    public UnityUrlRequest() {}

    void Start() {
      if (ApplicationSettings.DO_DEBUG) {
        Debug.Log("UnityUrlRequest Starting... " + Time.realtimeSinceStartup);
      }
    }

    public virtual void startRequest(string _url) {
      this.Url = _url;

      startRequest();
    }

    /// <summary>
    /// Clears both texts so a reused instance does not report the previous call's result.
    /// </summary>
    public virtual void startRequest() {
      ResponseText = "";
      ErrorText = "";

      if (ApplicationSettings.DO_DEBUG) {
        Debug.Log("startRequest: " + this.url + " -  " + Time.realtimeSinceStartup);
      }

      if (Url == null || Url.Length == 0) {
        raiseError("Url is empty");
      }else{
        // Coroutines are started by name here, so renaming either method breaks this call without
        // a compile error.
        StartCoroutine(isSoapService ? "LoadFromSoapURL": "LoadFromURL");
      }
    }

    IEnumerator LoadFromURL() {
      if(ApplicationSettings.DO_DEBUG == true) {
        Debug.Log("LoadFromURL2 "+url+" -  "+Time.realtimeSinceStartup);
      }

      // The yield return stays outside this try because C# forbids yield return inside a try that
      // has a catch. The download is created here and awaited below.
      try {
        if (ApplicationSettings.DO_DEBUG) {
          Debug.Log("LoadFromURL PRE WWW create " + Time.realtimeSinceStartup);
        }

        // No parameters means a plain GET of Url. Otherwise each parameter becomes a form field
        // and the request is sent as a POST.
        if(UrlParams.Count == 0) {
          currentDownload = new WWW(this.Url);
        }else{
          WWWForm form = new WWWForm();

          foreach (KeyValuePair<string, string> header in UrlParams) {
            form.AddField(header.Key, header.Value);
          }

          currentDownload = new WWW(this.Url, form);
        }

        if (ApplicationSettings.DO_DEBUG) {
          Debug.Log("LoadFromURL POST WWW create " + Time.realtimeSinceStartup); 
        }
        
        currentDownload.threadPriority = ThreadPriority.Low;
      } catch (System.Exception e) {
          raiseError(e.Message + " While creating URL/WWWForm.");
          yield break;
      }

      if (ApplicationSettings.DO_DEBUG) {
        Debug.Log("LoadFromURL PRE YIELD " + Time.realtimeSinceStartup);
      }

      yield return currentDownload;

      if (ApplicationSettings.DO_DEBUG) {
        Debug.Log("LoadFromURL POST YIELD " + Time.realtimeSinceStartup);
      }

      // When the reply contains an XML declaration, everything up to and including "?>" is
      // dropped.
      string nativeResult = currentDownload.text;


      //PARSE XML CONTENT DATA
      if(this.currentDownload.text.IndexOf("?>") != -1) {
        //SKIP XML DELCARTION LINE
        nativeResult = nativeResult.Remove(0, this.currentDownload.text.IndexOf("?>") + 2);

        //REMOVE OUTER XML NODE (IF ENCRYPTED)
        if(isEncrypted) {
          // When the reply is encrypted, only the text between the first ">" and the next "<" is
          // kept, which is the content of the outer element. For example, "<r>ABC</r>" gives start
          // 3 and length 3, so the result is "ABC".
          int start = nativeResult.IndexOf(">") + 1;
          int length = nativeResult.IndexOf("<", start) - start;

          nativeResult = nativeResult.Substring(start, length);
        }
      }

      // The error check comes first, so a reply with an error is reported as a failure even when
      // text was received.
      if(this.currentDownload.error != null) {
        raiseError(this.currentDownload.error);
      }else if(this.currentDownload.isDone == true) {
        raiseSuccess(nativeResult);
      }else{
        raiseError("not done");
      }     
    }

    IEnumerator LoadFromSoapURL() {
      if(ApplicationSettings.DO_DEBUG == true) {
        Debug.Log("LoadFromSoapURL "+this.url);
      }

      try {
        // Without an envelope there are no bytes or headers to send, so the call fails at once.
        if(this.SOAPEnvelope == null) {
          raiseError("Trying to call SOAP webservice with a NULL SOAPEnvelope");
          yield break;
        }else{
          currentDownload = new WWW(this.Url, SOAPEnvelope.getBytes(), SOAPEnvelope.Headers);
          currentDownload.threadPriority = ThreadPriority.Low;
        }
      } catch (System.Exception e) {
        raiseError(e.Message);
        yield break;
      }

      yield return currentDownload;

      try {
        if(currentDownload.error != null) {
          raiseError(currentDownload.error);
        }else if(currentDownload.isDone == true) {
          // The reply bytes are decoded as UTF-8 and the envelope extracts the result. Any
          // exception from that is reported through raiseError.
          raiseSuccess(this.soapEnvelope.getResult(System.Text.Encoding.UTF8.GetString(currentDownload.bytes)));
        }else{
          raiseError("not done");
        }
      } catch (System.Exception e) {
        raiseError (e.Message);
      }
    }

    /// <summary>
    /// ErrorText is stored even when nothing listens. The event data gets an empty response, so its
    /// parsing stops early and keeps this message.
    /// </summary>
    protected virtual void raiseError(string msg) {
      this.ErrorText = msg;

      if(this.CallFailed != null) {
        this.CallFailed(new StateServiceEventData(ErrorText, "", IsSoapService));
      }
    }

    /// <summary>
    /// Subclasses call this after transforming the text, as the encrypted request does after
    /// decryption.
    /// </summary>
    protected virtual void raiseSuccess(string text) {
      this.ResponseText = text;

      if(this.CallSuccess != null) {

        this.CallSuccess(new StateServiceEventData("", ResponseText, IsSoapService));
      }
    }

    private bool isSoapService = false;

    public bool IsSoapService { get { return this.isSoapService; } set { this.isSoapService = value; } }

    private SOAPEnvelope soapEnvelope;
    public SOAPEnvelope SOAPEnvelope { get { return this.soapEnvelope; } set { this.soapEnvelope = value; } }

    public string Url { get { return this.url; } set { this.url = value; } }

    public bool IsEncrypted { get { return this.isEncrypted; } set { this.isEncrypted = value; } }

    private Dictionary<string, string> urlParams;
    public Dictionary<string, string> UrlParams { 
      get{ 
        if(urlParams == null) {
          urlParams = new Dictionary<string, string>();
        }
        return this.urlParams;
      }
      set {this.urlParams = value;}
    }

    /// <summary>
    /// Reports 0 until a download has been created.
    /// </summary>
    public float Progress {
      get {
        if (currentDownload != null) {
          return currentDownload.progress;
        } else {
          return 0;
        }
      }
    }

    public string ResponseText { get { return this.responseText; } set { this.responseText = value; } }
    public string ErrorText { get { return this.errorText; } set { this.errorText = value; } }
  }
}
