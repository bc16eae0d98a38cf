/*
 * Sends analytics metrics, each described by a Neuron node, to the Playtomic service. init reads
 * the keys under /config/playtomic, initialises the library, logs a view and a play, and sets
 * initialised; every Log method returns early until then and flushes with ForceSend after queuing
 * its events. Child nodes named "group", "level", "type", "unique" and "event" decide how a metric
 * node is reported. Frozen passes pause state on to the library.
 */
using TorroNor;
using UnityEngine;
using System.Collections.Generic;
using System;
using LUFAPI;

public class PlaytomicTracker : AnalyticsTracker
{
    private const string _event = "event";
	/// <summary>
	/// Text a child's "type" node must hold for that child to be sent as a parameter.
	/// </summary>
	private string _parameter = "parameter";
	private const string _type = "type";
	private const string _level = "level";
	private const string _group = "group";
	private const string _unique = "unique";

	/// <summary>
	/// Last value given to Frozen, recorded even before initialisation.
	/// </summary>
	private bool frozen = false;

	static Dictionary<string, int> bb;

	public PlaytomicTracker(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		init();
	}
	
	//---------------------------------------------------------------------------
	// INIT
	//---------------------------------------------------------------------------
	
	public override void init ()
	{
		base.init();

		Neuron PlaytomicConfig = tryGetNeuron("/config/playtomic");
		
		// Without a config node nothing is initialised and every logging call below does nothing.
		if (PlaytomicConfig != null)
		{
			// check for PlaytomicKeys
			var APIKey = PlaytomicConfig.getNeuron("API_Key").Value.String;
			long SWFID = PlaytomicConfig.getNeuron("SWFID").Value.Int;
			var GUID = PlaytomicConfig.getNeuron("GUID").Value.String;

			// Application.absoluteURL is passed as the page URL.
			Playtomic.Initialise(SWFID, GUID, APIKey, Application.absoluteURL);
			
			// These settings are optional; each one missing is skipped on its own.
			try
			{
				Playtomic.GameName = PlaytomicConfig.getNeuron("Name").Value.String;
			}
			catch (Exception){}
			try
			{
				Playtomic.TrackerUrl = PlaytomicConfig.getNeuron("TrackerUrl").Value.String;
			}
			catch (Exception){}
			try
			{
				Playtomic.SubType = PlaytomicConfig.getNeuron("SubType").Value.String;
			}
			catch (Exception){}


			// A view and a play are logged once at start-up and flushed immediately.
			Playtomic.Log.View();
			Playtomic.Log.Play();
			Playtomic.Log.ForceSend();
			
			initialised = true;
		}

	}


	//---------------------------------------------------------------------------
	// Metrics
	//---------------------------------------------------------------------------

	/// <summary>
	/// Logs the Metric node as a simple log
	/// </summary>
	public override void LogMetric (Neuron metric)
	{
		
		if (! initialised)
		{
			return;
		}
	
		Playtomic.Log.CustomMetric(metric.Text);
		Playtomic.Log.ForceSend();
		Debug.Log("PLAYTOMIC: LOGGED "+metric.Text);
	}

	/// <summary>
	///  Logs the Metric node as a complex log
	///  String of keys to values structure
	/// </summary>
	public override void LogCustomMetric(Neuron metric)
	{
		if (! initialised)
		{
			return;
		}

		string CustomMetric = metric.Text;
		Debug.Log("PLAYTOMIC: LogCustomMetric "+CustomMetric);

		string key;

		string valueStr;
		Neuron test;
		// With a "group" child, the group text replaces the metric's own text as the name logged
		// at the end.
		if (metric.tryGetChild(_group) != null)
		{
			CustomMetric = metric.getText(_group);
            key = metric.getName();
            valueStr = metric.Text;
			// If the text is the path of an existing node, that node's text is sent instead of the
			// path itself.
			test = tryGetNeuron(valueStr);
            if (test != null)
			{
				valueStr = getText(valueStr);
			}
			Playtomic.Log.CustomMetric(valueStr, CustomMetric);

			// Only children whose "type" child reads "parameter" are sent, each under its own name
			// with its own text as the value.
			foreach (Neuron n in metric)
			{
				if (n.tryGetNeuron(_type) != null && n.getText(_type) == _parameter)
				{
                    key = n.getName();
                    valueStr = metric.getText(key);
                    test = tryGetNeuron(valueStr);
                    if (test != null)
					{
						valueStr = getText(valueStr);
					}

					Playtomic.Log.CustomMetric(valueStr, key);
				}
			}
		}
		else
		{
			foreach (Neuron n in metric)
			{
                if (n.tryGetNeuron(_type) != null && n.getText(_type) == _parameter)
				{
					key = n.getName();
					valueStr = metric.getText(key);
					test = tryGetNeuron(valueStr);
					if (test != null)
					{
						valueStr = getText(valueStr);
					}

					Playtomic.Log.CustomMetric(valueStr, key);
				}
			}
		}

		// Logs the group text, or the metric's text when there is no group, after any values.
		Playtomic.Log.CustomMetric(CustomMetric);
		Playtomic.Log.ForceSend();
	}

	/// <summary>
	///  Logs the Metric node as a Heatmap Event
	///  at grid index x,y
	/// </summary>
	public override void LogHeatmapMetric(Neuron metric, long x, long y)
	{
		if (! initialised)
		{
			return;
		}

		// Colons in the text become spaces, so "coins:gold" is logged as "coins gold".
		string key = SafeGetName(metric);
		string category = key;
        
		// The category defaults to the key unless a "group" child names one.
		if (metric.tryGetChild(_group) != null)
		{
			category = metric.getText(_group);
		}

		Playtomic.Log.Heatmap(category, key, x, y);
		Playtomic.Log.ForceSend();
	}

	//---------------------------------------------------------------------------
	// Level Metrics
	//---------------------------------------------------------------------------

	/// <summary>
	///  Logs the Level Metric node as one of the Playtomic level log types:
	///  Counter, Ranged (value as an integer) and Average (value as a double),
	///  or as a level event counter
	/// </summary>
	public override void LogLevelMetric (Neuron metric, LevelMetric metricType, double value)
	{
		if (! initialised)
		{
			return;
		}
		
		// The level defaults to the metric's text and is overridden by a "level" child.
		string levelName = metric.Text;

		if (metric.tryGetChild(_level) != null)
		{
			levelName = metric.getText(_level);

			string metricName = metric.getName();
            string valueStr = metric.Text;
			Neuron test = tryGetNeuron(valueStr);
            if (test != null)
			{
				valueStr = getText(valueStr);
			}

			// With a "level" child, the metric's text is also sent as a custom value under the
			// node's name.
			Playtomic.Log.CustomMetric(valueStr, metricName);
		}
		
		// is an event like a win
		if (metricType == LevelMetric.Event)
		{
			Neuron levelEvent = metric.tryGetChild(_event);
			if (levelEvent != null)
			{
				// Event values other than the four below queue nothing but are still flushed;
				// events always return before the key-based logging.
				switch (levelEvent.Value.String)
				{
				case "start":
					Playtomic.Log.LevelCounterMetric("Start", levelName, false);
					Debug.Log("Playtomic log level counter start "+levelName);
					break;
					
				case "win":
					Playtomic.Log.LevelCounterMetric("Win", levelName, false);
					Debug.Log("Playtomic log level counter win "+levelName);
					break;

				case "quit":
					Playtomic.Log.LevelCounterMetric("Quit", levelName, false);
					Debug.Log("Playtomic log level counter quit "+levelName);
					break;

				case "retry":
					Playtomic.Log.LevelCounterMetric("Retry", levelName, false);
					Debug.Log("Playtomic log level counter retry "+levelName);
					break;
				}
			}
			
			Playtomic.Log.ForceSend();
			
			return;
		}

		string key = SafeGetName(metric);
		
		if (key == null)
		{
			return;
		}

		Neuron unique = metric.tryGetChild(_unique);
		// The metric counts once per player only when a "unique" child exists and holds true.
		bool isUnique = (unique != null && unique.Value.Bool);
		switch (metricType)
		{
		case LevelMetric.Counter:
			Playtomic.Log.LevelCounterMetric(key, levelName, isUnique);
            Debug.Log("Playtomic log level counter "+key+" "+levelName);
			break;
			
		case LevelMetric.Ranged:
            // The cast truncates, so 3.7 is logged as 3.
            Playtomic.Log.LevelRangedMetric(key, levelName, (int)value, isUnique);
            Debug.Log("Playtomic log level ranged "+key+" "+levelName);
			break;
			
		case LevelMetric.Average:
            Playtomic.Log.LevelAverageMetric(key, levelName, value, isUnique);
            Debug.Log("Playtomic log level average "+key+" "+levelName);
			break;
		}

		Playtomic.Log.ForceSend();
	}

	//---------------------------------------------------------------------------
	// Gets / sets
	//---------------------------------------------------------------------------

	/// <summary>
	///  Freezes Playtomic tracker so no metrics are tallied. Called by LLog when 
	///  the game is paused
	/// </summary>
	override public bool Frozen
	{
		set 
		{
			// Freeze and UnFreeze reach the library only after initialisation and only when the
			// value changes; before that the value is just stored.
			if (initialised)
			{
				if (frozen != value)
				{
					if (frozen)
					{	
						Playtomic.Log.UnFreeze();
					}
					else
					{
						Playtomic.Log.Freeze();
					}
				}
			}

			frozen = value;
		}

		get
		{
			return this.frozen;
		}
	}

	//---------------------------------------------------------------------------
	// Private
	//---------------------------------------------------------------------------

	private string SafeGetName(Neuron metricItem)
	{
		// Returns null for a missing node; otherwise the node's text with every colon replaced by
		// a space.
		if (metricItem == null)
		{
			return null;
		}
		string key = metricItem.Text;

		return key.Replace(":", " ");
	}
}
