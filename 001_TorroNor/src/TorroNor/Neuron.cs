// The node framework's core: a named, typed tree node with one value, built from XML through NeuronFactoryStore.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Xml;

namespace TorroNor
{
	/// <summary>
	/// Each XML element is a node: its tag is the type, name= the name, value= the value, and every
	/// other attribute a plain child of that name. Paths use "/", a leading "/" is the tree's root
	/// and ".." the parent.
	/// </summary>
	public class Neuron : IEnumerable<Neuron>
	{
		public enum SerializationFormatting { Compact, PreserveWhitespace }

		protected List<Neuron> children = new List<Neuron>();
		protected string name;
		private string type;
		private Neuron parent;
		private NeuronValue nodeValue;
		// Set by the factory once the constructor has returned; a merge run before that only adds
		// what is missing, so a constructor's defaults never overwrite values the XML gave.
		internal bool constructed;
		// Set for a node read from an element (create clears it): while it has no value and no
		// children it was an empty element, such as <ha></ha>, and its Text reads empty.
		private bool fromElement;

		/// <summary>
		/// With a reader on an element, attaches to the parent and builds the whole subtree, so the
		/// children exist before a subclass constructor body runs. Building raises no onChange.
		/// </summary>
		public Neuron(Neuron parent, CreationParameters parameters)
		{
			XmlReader reader = parameters == null ? null : parameters.getReader();
			if(reader != null) {
				fromElement = true;
				type = reader.LocalName;
				name = reader.GetAttribute("name");
				string text = reader.GetAttribute("value");
				if(text != null) {
					nodeValue = new NeuronValue(this, text);
				}
			}
			if(parent != null) {
				parent.attach(this);
			}
			if(reader != null) {
				readContent(reader, false, false);
			}
		}

		// Reads the attributes and child elements of the element under the reader and leaves the
		// reader on its end. Merging matches children by name and overwrites values only if asked.
		private void readContent(XmlReader reader, bool merging, bool overwrite)
		{
			List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
			for(bool more = reader.MoveToFirstAttribute(); more; more = reader.MoveToNextAttribute()) {
				if(reader.Name != "name") {
					attributes.Add(new KeyValuePair<string, string>(reader.Name, reader.Value));
				}
			}
			reader.MoveToElement();
			foreach(KeyValuePair<string, string> attribute in attributes) {
				if(attribute.Key == "value") {
					if(merging) {
						mergeValue(attribute.Value, overwrite);
					}
					continue;
				}
				Neuron child = merging ? tryGetChild(attribute.Key) : null;
				if(child == null) {
					plain(this, attribute.Key, attribute.Value);
				} else {
					child.mergeValue(attribute.Value, overwrite);
				}
			}
			if(reader.IsEmptyElement) {
				return;
			}
			int depth = reader.Depth;
			while(reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)) {
				if(reader.NodeType != XmlNodeType.Element) {
					continue;
				}
				string childName = merging ? reader.GetAttribute("name") : null;
				Neuron existing = childName == null ? null : tryGetChild(childName);
				if(existing != null) {
					existing.readContent(reader, true, overwrite);
				} else {
					CreationParameters parameters = new CreationParameters();
					parameters.setReader(reader);
					NeuronFactoryStore.create(reader.LocalName, this, parameters);
				}
			}
		}

		private void mergeValue(string text, bool overwrite)
		{
			if(nodeValue == null) {
				nodeValue = new NeuronValue(this, text);
			} else if(overwrite) {
				nodeValue.data = text;
			}
		}

		private void attach(Neuron child)
		{
			if(child.parent != null) {
				child.parent.children.Remove(child);
			}
			child.parent = this;
			children.Add(child);
		}

		// A plain Neuron named and typed after its name, such as an attribute child.
		private static Neuron plain(Neuron parent, string name, string text)
		{
			Neuron n = new Neuron(parent, null);
			n.name = name;
			n.type = name;
			if(text != null) {
				n.nodeValue = new NeuronValue(n, text);
			}
			n.constructed = true;
			return n;
		}

		private static XmlReader open(string xml)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;
			settings.DtdProcessing = DtdProcessing.Ignore;
			XmlReader reader = XmlReader.Create(new StringReader(xml), settings);
			return reader.MoveToContent() == XmlNodeType.Element ? reader : null;
		}

		// Builds the root element of xml under parent (or parentless); null for empty input.
		private static Neuron build(string xml, Neuron parent)
		{
			if(xml == null || xml.Trim().Length == 0) {
				return null;
			}
			XmlReader reader = open(xml);
			if(reader == null) {
				return null;
			}
			CreationParameters parameters = new CreationParameters();
			parameters.setReader(reader);
			return NeuronFactoryStore.create(reader.LocalName, parent, parameters);
		}

		// A node of the registered type, as Extensions.CreateNode makes it: built from a one-element
		// XML so the constructor sees its name, type and value like any other.
		internal static Neuron create(string type, string name, string value, Neuron parent)
		{
			string xml = "<" + type + (name == null ? "" : " name=\"" + SecurityElement.Escape(name) + "\"")
				+ (value == null ? "" : " value=\"" + SecurityElement.Escape(value) + "\"") + "/>";
			Neuron n = build(xml, parent);
			n.fromElement = false;
			return n;
		}

		public static Neuron generate(string xml)
		{
			return build(xml, null);
		}

		#region Tree
		public string getName() { return name; }

		public void setName(string name) { this.name = name; }

		public string getType() { return type; }

		public Neuron getParent() { return parent; }

		public int numChildren { get { return children.Count; } }

		public string getPath()
		{
			if(parent == null) {
				return "/";
			}
			string parentPath = parent.getPath();
			return (parentPath == "/" ? "" : parentPath) + "/" + name;
		}

		/// <summary>
		/// Detaches the node at once; the object stays usable as a reference.
		/// </summary>
		public void kill()
		{
			if(parent != null) {
				parent.children.Remove(this);
				parent = null;
			}
		}

		public Neuron add(string xml)
		{
			return build(xml, this);
		}

		public void add(Neuron child)
		{
			attach(child);
		}

		public Neuron addChild(string type, string name, string value)
		{
			return create(type, name, value, this);
		}

		public IEnumerator<Neuron> GetEnumerator() { return children.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public override string ToString()
		{
			return type + " " + getPath();
		}
		#endregion

		#region Lookup
		// With repeated names the newest child answers.
		public Neuron tryGetChild(string name)
		{
			for(int i = children.Count - 1; i >= 0; i--) {
				if(children[i].name == name) {
					return children[i];
				}
			}
			return null;
		}

		public Neuron getChild(string name)
		{
			return tryGetChild(name);
		}

		public Neuron getChild(string name, bool create)
		{
			Neuron child = tryGetChild(name);
			if(child == null && create) {
				child = plain(this, name, string.Empty);
			}
			return child;
		}

		public Neuron getChild(int index)
		{
			return children[index];
		}

		private Neuron resolve(string path, bool create)
		{
			if(path == null || path.Length == 0) {
				return null;
			}
			Neuron n = this;
			if(path[0] == '/') {
				while(n.parent != null) {
					n = n.parent;
				}
			}
			foreach(string segment in path.Split('/')) {
				if(segment.Length == 0) {
					continue;
				}
				Neuron next = segment == ".." ? n.parent : n.getChild(segment, create);
				if(next == null) {
					return null;
				}
				n = next;
			}
			return n;
		}

		public Neuron getNeuron(string path)
		{
			return getNeuron(path, false);
		}

		/// <summary>
		/// Throws when the path can't be resolved; with create, missing children are made as plain
		/// nodes with an empty value.
		/// </summary>
		public Neuron getNeuron(string path, bool create)
		{
			Neuron n = resolve(path, create);
			if(n == null) {
				throw new ArgumentException("No neuron at path '" + path + "' from " + getPath());
			}
			return n;
		}

		public Neuron tryGetNeuron(string path)
		{
			return resolve(path, false);
		}

		public Neuron getNeuronRef(string path)
		{
			return getNeuron(path).NeuronRef;
		}

		// Breadth first, so the nearest descendant of that name answers.
		public Neuron tryFind(string name)
		{
			Queue<Neuron> queue = new Queue<Neuron>(children);
			while(queue.Count > 0) {
				Neuron n = queue.Dequeue();
				if(n.name == name) {
					return n;
				}
				foreach(Neuron c in n.children) {
					queue.Enqueue(c);
				}
			}
			return null;
		}

		// Both forms replace the list's contents with the direct children (of that type).
		public void getChildren(List<Neuron> result)
		{
			result.Clear();
			result.AddRange(children);
		}

		public void getChildren(string type, List<Neuron> result)
		{
			result.Clear();
			foreach(Neuron c in children) {
				if(c.type == type) {
					result.Add(c);
				}
			}
		}
		#endregion

		#region Values
		public NeuronValue getValue() { return nodeValue; }

		public NeuronValue Value { get { return nodeValue; } }

		private NeuronValue verifyValue()
		{
			if(nodeValue == null) {
				nodeValue = new NeuronValue(this, null);
			}
			return nodeValue;
		}

		public string Text
		{
			get { return nodeValue == null && fromElement && children.Count == 0 ? string.Empty : valueText(); }
			set { verifyValue().set(value, "Text"); }
		}

		// The text of the value itself, null with none: what serialize writes.
		private string valueText() { return nodeValue == null ? null : nodeValue.getText(); }

		public double Number
		{
			get { return nodeValue == null ? 0 : nodeValue.getNumber(); }
			set { verifyValue().set(value, "Number"); }
		}

		public bool Boolean
		{
			get { return nodeValue != null && nodeValue.getBoolean(); }
			set { verifyValue().set(value, "Boolean"); }
		}

		/// <summary>
		/// A stored reference, or the text read as a path from this node (throws when that path
		/// can't be resolved). No value or empty text gives null.
		/// </summary>
		public Neuron NeuronRef
		{
			get
			{
				if(nodeValue == null) {
					return null;
				}
				if(nodeValue.data is Neuron) {
					return (Neuron)nodeValue.data;
				}
				string path = nodeValue.getText();
				return string.IsNullOrEmpty(path) ? null : getNeuron(path);
			}
			set { verifyValue().set(value, "NeuronRef"); }
		}

		public string getText(string path) { return getNeuron(path).Text; }

		public double getNumber(string path) { return getNeuron(path).Number; }

		public bool getBoolean(string path) { return getNeuron(path).Boolean; }

		public void setValue(string path, string text) { getNeuron(path, true).Text = text; }

		public void setValue(string path, double number) { getNeuron(path, true).Number = number; }

		public void setValue(string path, bool boolean) { getNeuron(path, true).Boolean = boolean; }

		public void setValue(string path, Neuron reference) { getNeuron(path, true).NeuronRef = reference; }

		// The node whose value a "ref value" means: the referenced one if a reference is stored.
		private Neuron refTarget()
		{
			return nodeValue != null && nodeValue.data is Neuron ? (Neuron)nodeValue.data : this;
		}

		public void GetRefValue(out double number) { number = refTarget().Number; }

		public void GetRefValue(out string text) { text = refTarget().Text ?? string.Empty; }

		public void SetRefValue(double number) { refTarget().Number = number; }

		// Sets a missing child to the default (raising onChange), then returns the child.
		public Neuron VerifyProperty(string name, bool defaultValue)
		{
			if(tryGetChild(name) == null) setValue(name, defaultValue);
			return tryGetChild(name);
		}

		public Neuron VerifyProperty(string name, double defaultValue)
		{
			if(tryGetChild(name) == null) setValue(name, defaultValue);
			return tryGetChild(name);
		}

		public Neuron VerifyProperty(string name, string defaultValue)
		{
			if(tryGetChild(name) == null) setValue(name, defaultValue);
			return tryGetChild(name);
		}
		#endregion

		#region Merge and serialize
		/// <summary>
		/// Merges the root element of xml (its tag and name ignored) into this node: missing
		/// children are added and, once this node is constructed, values are overwritten. No
		/// onChange is raised.
		/// </summary>
		public void merge(string xml)
		{
			if(xml == null || xml.Trim().Length == 0) {
				return;
			}
			XmlReader reader = open(xml);
			if(reader != null) {
				readContent(reader, true, constructed);
			}
		}

		// Copies other's subtree; other is left as it is.
		public void merge(Neuron other)
		{
			merge(other.serialize(SerializationFormatting.Compact));
		}

		public string serialize()
		{
			return serialize(SerializationFormatting.PreserveWhitespace);
		}

		/// <summary>
		/// Tag = type, then name and value; plain leaf children named after their type are written
		/// as attributes, the rest as child elements. Compact has no whitespace.
		/// </summary>
		public string serialize(SerializationFormatting formatting)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			settings.Indent = formatting != SerializationFormatting.Compact;
			StringWriter text = new StringWriter();
			using(XmlWriter writer = XmlWriter.Create(text, settings)) {
				write(writer);
			}
			return text.ToString();
		}

		private static bool isXmlName(string s)
		{
			return !string.IsNullOrEmpty(s) && XmlConvert.EncodeLocalName(s) == s;
		}

		private void write(XmlWriter writer)
		{
			writer.WriteStartElement(isXmlName(type) ? type : "node");
			if(name != null) {
				writer.WriteAttributeString("name", name);
			}
			if(valueText() != null) {
				writer.WriteAttributeString("value", Text);
			}
			HashSet<string> written = new HashSet<string>();
			List<Neuron> elements = new List<Neuron>();
			foreach(Neuron c in children) {
				if(c.GetType() == typeof(Neuron) && c.type == c.name && c.children.Count == 0 && c.valueText() != null
					&& c.name != "name" && c.name != "value" && isXmlName(c.name) && written.Add(c.name)) {
					writer.WriteAttributeString(c.name, c.Text);
				} else {
					elements.Add(c);
				}
			}
			foreach(Neuron c in elements) {
				c.write(writer);
			}
			writer.WriteEndElement();
		}
		#endregion

		#region Messages and changes
		/// <summary>
		/// Delivers to this node's onMessage; a message whose "propagate" is "down" then reaches
		/// every descendant present when it was sent, parent before child. The message is not
		/// changed. Returns the result node the handlers may write into.
		/// </summary>
		public Neuron message(Neuron messageItem)
		{
			Neuron result = plain(null, "result", null);
			Neuron propagate = messageItem.tryGetChild("propagate");
			if(propagate == null || propagate.Text != "down") {
				onMessage(messageItem, result);
				return result;
			}
			List<Neuron> targets = new List<Neuron>();
			collect(targets);
			foreach(Neuron target in targets) {
				target.onMessage(messageItem, result);
			}
			return result;
		}

		private void collect(List<Neuron> list)
		{
			list.Add(this);
			foreach(Neuron c in children) {
				c.collect(list);
			}
		}

		public Neuron message(string xml)
		{
			return message(generate(xml));
		}

		public virtual void onMessage(Neuron messageItem, Neuron resultItem)
		{
		}

		/// <summary>
		/// False carries the change on up the tree, true stops it.
		/// </summary>
		public virtual bool onChange(string changePath)
		{
			return false;
		}

		public void change(string changePath)
		{
			if(!onChange(changePath) && parent != null) {
				parent.change(name + "/" + changePath);
			}
		}

		// Called by the value after it changed: the parent hears "name.Property".
		internal void valueChanged(string property)
		{
			if(parent != null) {
				parent.change(name + "." + property);
			}
		}
		#endregion
	}
}
