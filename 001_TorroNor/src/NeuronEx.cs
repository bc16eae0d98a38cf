/*
 * Extends Neuron with parameter inheritance and removal at construction, change forwarding to
 * registered listeners, built-in messages and target lookup. The constructor first copies the
 * values of children named in the comma list of an inherit child, taken from the parent or from an
 * inheritPath reference. It then kills the children named by a remove child, likewise taken from
 * the parent or a removePath reference. Subclasses such as Relay and Synapse use Reference to find
 * where to send.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System;
using System.Linq;
using UnityEngine;
using TorroNor;

using Dictionary = System.Collections.Generic.Dictionary<string, TorroNor.Neuron>;
using List = System.Collections.Generic.List<TorroNor.Neuron>;

public class NeuronEx : Neuron {
	/// <summary>
	/// A listener entry. Matches compares both the change text and the neuron reference, so one
	/// neuron may be listed under several change strings.
	/// </summary>
	protected struct ChangeNotifyPair {
		internal ChangeNotifyPair(string change_, Neuron toNotify_) {
			change = change_;
			toNotify = toNotify_;
		}

		internal bool Matches(string change_, Neuron toNotify_) {
			return change_ == change && toNotify_ == toNotify;
		}

		internal string change;
		internal Neuron toNotify;
	}
	protected List<ChangeNotifyPair> _registeredOnChangeList;

	public NeuronEx(Neuron parent, CreationParameters parameters) : base(parent, parameters) {
		InheritParameters(tryGetChild("inherit"));
		RemoveParentParameters(tryGetChild("remove"));
	}

	void InheritParameters(Neuron parameters) {
		if(parameters == null) {
			return;
		}
		Neuron path;
		Neuron inheritPath = tryGetChild("inheritPath");
		if(inheritPath == null) {
			path = getParent();
		} else {
			path = inheritPath.NeuronRef;
		}
		string[] names = parameters.Text.Split(',');
		foreach(string name in names) {
			Neuron n = path.tryGetChild(name);
			if(n != null) {
				// Names with no matching child are skipped. A match is stored as a text value on
				// this neuron under the same name.
				setValue(name, n.Text);
			}
		}
	}
	
	void RemoveParentParameters(Neuron parameters) {
		if(parameters == null) {
			return;
		}
		Neuron path;
		Neuron removePath = tryGetChild("removePath");
		if(removePath == null) {
			path = getParent();
		} else {
			path = removePath.NeuronRef;
		}
		string[] names = parameters.Text.Split(',');
		foreach(string name in names) {
			Neuron n = path.tryGetChild(name);
			if(n != null) {
				// The child is renamed to __killed__ followed by this neuron's own name before
				// kill.
				n.setName("__killed__" + getName());
				n.kill();
			}
		}
	}

	public void AddChangeRef(string change, Neuron toNotify) {
		if(_registeredOnChangeList == null) {
			_registeredOnChangeList = new List<ChangeNotifyPair>();
		}
		// Adding the same change and neuron twice keeps a single entry.
		if(FindOnChangeFor(change, toNotify) < 0) {
			_registeredOnChangeList.Add(new ChangeNotifyPair(change, toNotify));
		}
	}
	
	public void RemoveChangeRef(string change, Neuron toNotify) {
		int index = FindOnChangeFor(change, toNotify);
		if(index >= 0) {
			_registeredOnChangeList.RemoveAt(index);
		}
	}

	int FindOnChangeFor(string change, Neuron toNotify) {
		if(_registeredOnChangeList == null) {
			return -1;
		}
		return _registeredOnChangeList.FindIndex(pair => pair.Matches(change, toNotify));
	}

	#region Neuron interface
	public override bool onChange(string changePath) {
		if(_registeredOnChangeList != null) {
			foreach(ChangeNotifyPair pair in _registeredOnChangeList) {
				// A null change matches every path; otherwise this is a substring test. For
				// example, change "hp" with changePath "stats/hp" on a neuron named Player
				// notifies with "Player/stats/hp". The method returns false in every case.
				if(pair.change == null || changePath.Contains(pair.change)) {
					string text = getName() + "/" + changePath;
					pair.toNotify.onChange(text);
				}
			}
		}
		return false;
	}

	public override void onMessage(Neuron messageItem, Neuron resultItem) {
		switch (messageItem.getName()) {
			case "initialise":
				// Without a registered root, initialise does nothing. With one, a relay child
				// names a list under the root, where a relay node named after this neuron is
				// created and aimed back at it.
				if(Facades<TorroNorRoot>.Instance == null) {
					// There is no relay root for this NeuronEx, unless it's a Relay, and even then the GameData can support that later
					return;
				}
				Neuron relay = tryGetChild("relay");
				if(relay != null) {
					Neuron relayList = Facades<TorroNorRoot>.Instance.tryGetChild(relay.Text);
					if(relayList != null) {
						Relay newRelay = Extensions.CreateNode(getName(), "relay", relayList) as Relay;
						newRelay.SetTarget(this);
					} else {
						Debug.LogWarning("Could not find relay list: " + relay.Text);
					}
				}
			break;
			case "setNumber":
				double number;
				messageItem.GetRefValue(out number);
				Number = number;
			break;
			case "addObserver":
				getValue().addObserver(messageItem.NeuronRef);
			break;
			case "log":
				Debug.Log("[" + getName() + "]: " + messageItem.Text);
			break;
			case "warning":
				Debug.LogWarning("[" + getName() + "]: " + messageItem.Text);
			break;
			case "error":
				Debug.LogError("[" + getName() + "]: " + messageItem.Text);
			break;
			default:
				base.onMessage(messageItem, resultItem);
			break;
		}
	}
	#endregion
	protected Neuron Reference {
		get {
			// With no target child this returns null without logging. Otherwise it tries the
			// child's reference first, then its text as a path, and swallows exceptions from both.
			Neuron target = null;
			Neuron targetChild = tryGetChild("target");
			if(targetChild != null) {
				// Legacy
				try {
					target = targetChild.NeuronRef;
				} catch (Exception) {
					// Try with path
					try {
						target = getNeuron(targetChild.Text);
					} catch (Exception) {
						// Ignore
					}
				}
				if(target == null) {
					Debug.LogError("Unresolved Neuron reference [" + targetChild.Text + "] at [" + getPath() + "]");
				}
			}
			return target;
		}
	}
}
