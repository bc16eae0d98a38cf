/*
 * Looks up localised text stored as path/language nodes, where Language is the text of a shared
 * current-language neuron. Missing or altered results are written into one scratch child, so a
 * returned neuron or its text can change on the next lookup through the same node. GetNode hands
 * out detached subtree nodes that share the language and flag neurons, so a language change
 * reaches them too.
 */
using System;
using TorroNor;

using UnityEngine;
using System.Text;
using System.Collections.Generic;


public class LocalisationNode : Neuron, ILocalisationProvider
{
	protected Neuron _currentLanguage;
	protected Neuron _useWarnings;
	protected Neuron _useDoubleText;
	protected Neuron _temporaryResult;
	protected Neuron _localisation;
	
	private string _currentFontSet = "default";
		
	public LocalisationNode(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		_temporaryResult = Extensions.CreateNode("__temp", "node", this, string.Empty);
	}
	
	public void InitialiseNode(Neuron currentLanguage_, Neuron useWarnings_, Neuron useDoubleText_, Neuron localisation_)
	{
		_currentLanguage = currentLanguage_;
		_useWarnings = useWarnings_;
		_useDoubleText = useDoubleText_;
		_localisation = localisation_;
	}
	
	public string CurrentFontSet
	{
		get
		{
			return _currentFontSet;
		}
		set
		{
			_currentFontSet = value;
		}
	}
	
	public string Language
	{
		get
		{
			return _currentLanguage.Text;
		}
		set
		{
			// "ZHSI", "JP" and "KO" select the "CJK" font set; any other value selects "default".
			_currentFontSet = new List<string>(new string[] { "ZHSI", "JP", "KO" } ).Contains(value) ? "CJK" : "default";
			_currentLanguage.Text = value;
		}
	}
	
	public bool UseDoubleText
	{
		get
		{
			return _useDoubleText.Boolean;
		}
		set
		{
			_useDoubleText.Boolean = value;
		}
	}
	
	public bool UseWarnings
	{
		get
		{
			return _useWarnings.Boolean;
		}
		set
		{
			_useWarnings.Boolean = value;
		}
	}
	
	public LocalisationNode GetNode(string path)
	{
		if(_localisation == null)
		{
			Debug.LogWarning("This localisation node has no localisation data");
			return null;
		}
		
		Neuron node = _localisation.tryGetNeuron(path);
		if(node == null)
		{
			Debug.LogWarning("Could not find localisation path '" + path + "' relative to " + _localisation.getPath());
			return null;
		}
		
		LocalisationNode localNode = Extensions.CreateNode(node.getName(), "LocalisationNode", null, string.Empty) as LocalisationNode;
		
		localNode.InitialiseNode(_currentLanguage, _useWarnings, _useDoubleText, node);
		
		return localNode;
	}
	
	public string GetString(string path)
	{
		return GetStringSubNode(path, UseWarnings, UseDoubleText, Language).Text;
	}
	
	public string GetStringOrEmpty(string path)
	{
		return GetStringSubNode(path, false, UseDoubleText, Language).Text;
	}
	
	public string GetStringDescription(string path)
	{
		return GetStringSubNode(path, false, false, "description").Text;
	}
	
	public Neuron GetMetadata(string path, string data)
	{
		Neuron result = GetStringSubNode(path, false, false, data);
		
		// With warnings and doubling off, a found node is returned as is. Getting the scratch node
		// back therefore means the path was missing.
		if(result == _temporaryResult)
			return null;
		
		return result;
	}
	
	public string GetFullStringPath(string path)
	{
		return GetSubNodePath(path, Language);
	}
	
	private string GetSubNodePath(string path, string subNode)
	{
		// For example, path "menu/title" with subnode "EN" gives "menu/title/EN".
		return string.Format("{0}/{1}", path, subNode);
	}
	
	private Neuron GetStringSubNode(string path, bool useWarnings_, bool useDoubleText_, string subNode)
	{
		string sPath = GetSubNodePath(path, subNode);
		
		Neuron language = _localisation == null ? null : _localisation.tryGetNeuron(sPath);
		
		// When warnings are on, a missing entry gives "[path/subnode]" so the gap shows on screen;
		// otherwise the text is null.
		if(language == null)
		{
			if(useWarnings_)
			{
				_temporaryResult.Text = string.Format("[{0}]", sPath);
			}
			else
			{
				_temporaryResult.Text = null;
			}
		}
		else
		{
			if(useDoubleText_)
			{
				_temporaryResult.Text = DoubleUp(language.Text);
			}
			else
			{
				return language;
			}
		}
		return _temporaryResult;
	}
	
	/// <summary>
	/// Repeats each character once in place, so "Hi" becomes "HHii".
	/// </summary>
	private string DoubleUp(string s)
	{
		StringBuilder sb = new StringBuilder(s.Length * 2);
		char[] chars = s.ToCharArray();
		foreach(char c in chars)
		{
			sb.AppendFormat("{0}{0}", c);
		}
		return sb.ToString();
	}
}
