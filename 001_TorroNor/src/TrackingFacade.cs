using System.Collections.Generic;
using TorroNor;

/// <summary>
/// Hands metrics to its AnalyticsTracker children. A metric is a parentless node named after the
/// metric, with the metric name as its text. LogCustomMetric also gives it one child per key set
/// with setMetricData since the last custom metric, holding the value and a "type" child of
/// "parameter", which is how the trackers pick out the data to send.
/// </summary>
public class TrackingFacade : Neuron
{
	private Dictionary<string, string> _metricData = new Dictionary<string, string>();

	public TrackingFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		Facades<TrackingFacade>.Register(this);
	}

	public static void StaticInitialise()
	{
		NeuronFactoryStore.add<TrackingFacade>("TrackingFacade");
		NeuronFactoryStore.add<PlaytomicTracker>("PlaytomicTracker");
	}

	/// <summary>
	/// Sets a value for the next custom metric; setting the same key again replaces it.
	/// </summary>
	public void setMetricData(string key, string value)
	{
		_metricData[key] = value;
	}

	public void LogMetric(string name)
	{
		Neuron metric = Extensions.CreateNode(name, "node", null, name);
		foreach (AnalyticsTracker tracker in Trackers())
		{
			tracker.LogMetric(metric);
		}
	}

	public void LogCustomMetric(string name)
	{
		Neuron metric = Extensions.CreateNode(name, "node", null, name);
		foreach (KeyValuePair<string, string> data in _metricData)
		{
			Neuron parameter = Extensions.CreateNode(data.Key, "node", metric, data.Value);
			Extensions.CreateNode("type", "node", parameter, "parameter");
		}
		// The data goes with this metric only.
		_metricData.Clear();
		foreach (AnalyticsTracker tracker in Trackers())
		{
			tracker.LogCustomMetric(metric);
		}
	}

	private List<AnalyticsTracker> Trackers()
	{
		List<AnalyticsTracker> trackers = new List<AnalyticsTracker>();
		foreach (Neuron n in this)
		{
			if (n is AnalyticsTracker)
			{
				trackers.Add((AnalyticsTracker)n);
			}
		}
		return trackers;
	}
}
