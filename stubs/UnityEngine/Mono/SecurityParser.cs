// Stands in for Mono.Xml.SecurityParser of the engine's Mono runtime: reads XML into a System.Security.SecurityElement tree.
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Xml;

namespace Mono.Xml
{
	public class SecurityParser
	{
		private SecurityElement root;

		// Attribute values are kept escaped, as SecurityElement expects; so is text, which reads back
		// escaped, as it stands in the file (SecurityElement.Text unescapes what it holds once).
		public void LoadXml(string xml)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;
			settings.DtdProcessing = DtdProcessing.Ignore;
			Stack<SecurityElement> open = new Stack<SecurityElement>();
			root = null;
			using(XmlReader reader = XmlReader.Create(new StringReader(xml), settings)) {
				while(reader.Read()) {
					if(reader.NodeType == XmlNodeType.Element) {
						SecurityElement element = new SecurityElement(reader.Name);
						for(bool more = reader.MoveToFirstAttribute(); more; more = reader.MoveToNextAttribute()) {
							element.AddAttribute(reader.Name, SecurityElement.Escape(reader.Value));
						}
						reader.MoveToElement();
						if(open.Count > 0) {
							open.Peek().AddChild(element);
						} else {
							root = element;
						}
						if(!reader.IsEmptyElement) {
							open.Push(element);
						}
					} else if(reader.NodeType == XmlNodeType.EndElement) {
						open.Pop();
					} else if(reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA) {
						open.Peek().Text = SecurityElement.Escape(open.Peek().Text + SecurityElement.Escape(reader.Value));
					}
				}
			}
		}

		public SecurityElement ToXml()
		{
			return root;
		}
	}
}
