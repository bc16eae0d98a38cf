// The framework's timeline node: a clock in its "currentTime" child.
using UnityEngine;

namespace TorroNor
{
	/// <summary>
	/// While started, each "tick" adds Time.deltaTime to currentTime. Ticks arrive like any
	/// NeuronEx's, through a relay="tick" child.
	/// </summary>
	public class TimelineNeuron : NeuronEx
	{
		private bool _running;

		public TimelineNeuron(Neuron parent, CreationParameters parameters) : base(parent, parameters)
		{
			VerifyProperty("currentTime", 0.0);
		}

		public void reset()
		{
			setValue("currentTime", 0.0);
		}

		public void start()
		{
			_running = true;
		}

		public override void onMessage(Neuron messageItem, Neuron resultItem)
		{
			if(messageItem.getName() == "tick") {
				if(_running) {
					setValue("currentTime", getNumber("currentTime") + Time.deltaTime);
				}
				return;
			}
			base.onMessage(messageItem, resultItem);
		}
	}
}
