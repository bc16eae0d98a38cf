using TorroNor;

public enum LevelMetric
{
	Event,
	Counter,
	Ranged,
	Average
}

/// <summary>
/// Base of the trackers that sit under the TrackingFacade. Each log call is a no-op here;
/// subclasses forward metric nodes to their analytics service once init has set initialised.
/// </summary>
public class AnalyticsTracker : Neuron
{
	protected bool initialised = false;

	public AnalyticsTracker(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
	}

	public virtual void init()
	{
	}

	public virtual void LogMetric(Neuron metric)
	{
	}

	public virtual void LogCustomMetric(Neuron metric)
	{
	}

	public virtual void LogHeatmapMetric(Neuron metric, long x, long y)
	{
	}

	public virtual void LogLevelMetric(Neuron metric, LevelMetric metricType, double value)
	{
	}

	public virtual bool Frozen { get; set; }
}
