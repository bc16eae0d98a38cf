// The node factory: maps XML tags to Neuron classes.
using System.Collections.Generic;
using System.Reflection;

namespace TorroNor
{
	/// <summary>
	/// Registering a tag again replaces it. An unregistered tag builds the "default" registration,
	/// or a plain Neuron when there is none.
	/// </summary>
	public static class NeuronFactoryStore
	{
		private static Dictionary<string, ConstructorInfo> constructors = new Dictionary<string, ConstructorInfo>();

		public static void add<T>(string tag) where T : Neuron
		{
			constructors[tag] = typeof(T).GetConstructor(new System.Type[] { typeof(Neuron), typeof(CreationParameters) });
		}

		internal static Neuron create(string tag, Neuron parent, CreationParameters parameters)
		{
			ConstructorInfo constructor;
			if(!constructors.TryGetValue(tag, out constructor) && !constructors.TryGetValue("default", out constructor)) {
				constructor = typeof(Neuron).GetConstructor(new System.Type[] { typeof(Neuron), typeof(CreationParameters) });
			}
			Neuron neuron = (Neuron)constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { parent, parameters }, null);
			neuron.constructed = true;
			return neuron;
		}
	}
}
