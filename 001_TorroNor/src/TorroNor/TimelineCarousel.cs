// A framework node type that the binder registers; nothing in the game reads it.
namespace TorroNor
{
	public class TimelineCarousel : Neuron
	{
		public TimelineCarousel(Neuron parent, CreationParameters parameters) : base(parent, parameters) {}
	}
}
