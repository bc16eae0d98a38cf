// The value a Neuron holds (what getValue()/Value return): text, number, boolean or a reference, read as any of them.
using System.Collections.Generic;
using System.Globalization;

namespace TorroNor
{
	/// <summary>
	/// Numbers use the invariant culture, booleans read "true" in any case, a reference reads as
	/// its path. A write that changes the value tells the owner's parent and the observers.
	/// </summary>
	public class NeuronValue
	{
		private Neuron owner;
		internal object data;
		private List<Neuron> observers;

		internal NeuronValue(Neuron owner, object data)
		{
			this.owner = owner;
			this.data = data;
		}

		public string getText()
		{
			if(data is double) {
				return ((double)data).ToString("R", CultureInfo.InvariantCulture);
			}
			if(data is bool) {
				return (bool)data ? "true" : "false";
			}
			if(data is Neuron) {
				return ((Neuron)data).getPath();
			}
			return (string)data;
		}

		public void setText(string text) { set(text, "Text"); }

		public double getNumber()
		{
			if(data is double) {
				return (double)data;
			}
			if(data is bool) {
				return (bool)data ? 1 : 0;
			}
			double number;
			string text = data as string;
			return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
		}

		public bool getBoolean()
		{
			if(data is bool) {
				return (bool)data;
			}
			if(data is double) {
				return (double)data != 0;
			}
			string text = data as string;
			return text != null && string.Equals(text.Trim(), "true", System.StringComparison.OrdinalIgnoreCase);
		}

		public bool Bool
		{
			get { return getBoolean(); }
			set { set(value, "Boolean"); }
		}

		public int Int
		{
			get { return (int)getNumber(); }
			set { set((double)value, "Number"); }
		}

		public float Float { get { return (float)getNumber(); } }

		public string String { get { return getText(); } }

		/// <summary>
		/// The observer is sent "valueChanged", with a "reference" child pointing at the owner, on
		/// every change of this value.
		/// </summary>
		public void addObserver(Neuron observer)
		{
			if(observers == null) {
				observers = new List<Neuron>();
			}
			observers.Add(observer);
		}

		// Writing an equal value changes nothing and raises nothing.
		internal void set(object newData, string property)
		{
			if(Equals(data, newData)) {
				return;
			}
			data = newData;
			owner.valueChanged(property);
			if(observers != null) {
				foreach(Neuron observer in observers.ToArray()) {
					Neuron changed = Extensions.CreateMessage("valueChanged");
					changed.setValue("reference", owner);
					observer.message(changed);
				}
			}
		}
	}
}
