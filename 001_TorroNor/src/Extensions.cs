// Helpers of the node framework that make nodes and messages in code.
using TorroNor;

public static class Extensions
{
	public static Neuron CreateMessage(string name)
	{
		return CreateMessage(name, null);
	}

	/// <summary>
	/// A parentless "node" named name; a direction such as "down" is held in its "propagate" child.
	/// </summary>
	public static Neuron CreateMessage(string name, string direction)
	{
		Neuron message = CreateNode(name, "node", null);
		if(direction != null) {
			message.setValue("propagate", direction);
		}
		return message;
	}

	public static Neuron CreateNode(string name, string type, Neuron parent)
	{
		return CreateNode(name, type, parent, null);
	}

	/// <summary>
	/// Builds a node of the registered type under parent (or parentless); a null value leaves it
	/// without a value.
	/// </summary>
	public static Neuron CreateNode(string name, string type, Neuron parent, string value)
	{
		return Neuron.create(type, name, value, parent);
	}
}
