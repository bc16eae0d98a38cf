// A SOAP 1.1 call, e.g. for code validation (written for the missing class; nothing in the game builds one).
using System.Collections.Generic;
using System.Text;
using System.Xml;
using LUFAPI.application;

namespace LUFAPI.net.request._base {
  public class SOAPEnvelope {
    private const string SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/";
    private string body;
    private Dictionary<string, string> headers = new Dictionary<string, string>();

    public SOAPEnvelope(string body) {
      this.body = body;
      headers.Add("Content-Type", "text/xml; charset=utf-8");
      headers.Add("SOAPAction", ApplicationSettings.Instance.soapAction);
    }

    public byte[] getBytes() {
      return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SOAP_NS + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
    }

    // The text of the method's result element, e.g. <LEGO><ValidationResult>..</ValidationResult></LEGO>.
    public string getResult(string response) {
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      doc.LoadXml(response);
      return doc.GetElementsByTagName("Body", SOAP_NS)[0].FirstChild.FirstChild.InnerText;
    }

    public Dictionary<string, string> Headers { get { return headers; } }
  }
}
