/*
 * Wraps one clothing item stored as a neuron whose properties are child neurons, each fetched
 * lazily and cached. Initialise finds the item's mesh on the character and loads its material,
 * using paths looked up in the AvatarFacade apparel data. saveString and load turn the item into
 * and out of a flat, versioned XML string. BodyPartID drives everything: it indexes the folder and
 * prefix arrays for the lookups and the meshNames list for MeshName. AvatarItem creates these
 * items, calls load when restoring a save, then calls Initialise and later pushes skin colour
 * through setSkinColor, so Initialise must run before the colour setters, which use mesh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TorroNor;
using LUFAPI;
using UnityEngine;

public class ApparelItem : Neuron
{   
	/// <summary>
	/// Written as the &lt;v&gt; node by saveString; load rejects any data whose &lt;v&gt; text
	/// differs from it.
	/// </summary>
	private const string CURR_APPAREL_VERSION = "1";
	/// <summary>
	/// bodyParts and bodyPartLocation are parallel and indexed by BodyPartID, so 0 is Hair/hairs
	/// and 4 is Face/faces; they supply the prefix and the folder of the apparel data paths.
	/// </summary>
	private string[] bodyParts = {"Hair","Top","Bottom","Shoes","Face"};
	private string[] bodyPartLocation = {"hairs","tops","bottoms","shoes","faces"};
	private string[] meshNamesHair = {"H_Loose_curl", "H_Shoulder_Straight", "H_Tight_Curl", "H_Ponytail", "H_Shoulder_Wave", "H_Shoulder_Straight", "H_Moms_Hair", "H_Dad_Hair", "H_Bowl_Cut", "H_Braids", "H_Donkeytail", "H_Hermoine", "H_Wavy_Hair", "H_Washed"};
	private string[] meshNamesTop = {"T_Body", "T_BodySparkle"};
	private string[] meshNamesBottom = {"L_Layered_Miniskirt", "L_Pedal_pushers", "L_Pleated_skirt", "L_Riding_Leggings", "L_Moms_Skirt", "L_Jeans", "L_Shorts", "L_JeansSparkle", "L_Pleated_skirtSparkle"};
	private string[] meshNamesShoes = {"S_Boots", "S_Shoes"};
	private string[] meshNamesHead = {"Head"};
	private string[] meshNamesAccessory = {"A_Aliceband_1", "A_Aliceband_2", "A_Bow_1", "A_Bow_2", "A_Butterflypin_1", "A_Butterflypin_2", "A_Crownpin_1", "A_Crownpin_2", "A_Flowerpin1_1", "A_Flowerpin1_2", "A_Flowerpin2_1", "A_Flowerpin_2_2", "A_Glasses_1", "A_Glasses_2", "A_Heartpin_1", "A_Heartpin_2", "A_Musicnotepin_1", "A_Musicnotepin_2", "A_Pawprintpin_1", "A_Pawprintpin_2", "A_Starpin_1", "A_Starpin_2"}; 
	/// <summary>
	/// Filled in the constructor in the order hair, top, bottom, shoes, head, accessory, so
	/// MeshName can index it by BodyPartID.
	/// </summary>
	private List<string[]> meshNames;

    /// <summary>
    /// Prefix that saveString strips from meshLocation and materialLocation.
    /// </summary>
    public string location = "prototypes.apparelItems.";
	public GameObject mesh;
	public Material material;
	public string meshLocation = string.Empty;
	public string materialLocation = string.Empty;

	private Neuron bodyPartID;
	private Neuron isVisible;
	private Neuron color;
	private Neuron moneyValue;
	private Neuron isLocked;
	private Neuron isOwned;
	private Neuron unlockCode;
	private Neuron isNotInStandalone;
	private Neuron materialID;
	/// <summary>
	/// -1 means no mesh; set from the "mesh" child in Initialise, or through MeshID on load.
	/// </summary>
	private int meshID = -1;
	/// <summary>
	/// Shared colour node that a newly created "color" child refers to when the item has no colour
	/// of its own.
	/// </summary>
	private GUIColor _customColor;

	public ApparelItem(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		meshNames = new List<string[]>();
		meshNames.Add(meshNamesHair);
		meshNames.Add(meshNamesTop);
		meshNames.Add(meshNamesBottom);
		meshNames.Add(meshNamesShoes);
		meshNames.Add(meshNamesHead);
		meshNames.Add(meshNamesAccessory);
	}

	public void Initialise(GameObject girl)
	{
		AvatarFacade af = Facades<AvatarFacade>.Instance;
		if(af == null)
		{
			Debug.LogError("Cannot initialise apparel item because AvatarFacade is not registered");
			return;
		}

		Debug.Log("Initialising " + getName());

		// =============
		//  MESH SET UP
		// =============
		
		// get attributes for lookup
		int bodyPartIndex = this.BodyPartID;
		// An out-of-range BodyPartID throws here, since both arrays hold five entries.
		string apparelTypeFolder = bodyPartLocation[bodyPartIndex];
		string prefixNaming = bodyParts[bodyPartIndex];
		
		// mesh
		Neuron mesh_node = tryGetChild("mesh");
		if(mesh_node != null)
		{
			meshID = mesh_node.Value.Int;
			// E.g. BodyPartID 1 and mesh 2 give "tops/meshTop2"; the text of that apparel data
			// node names the child transform to find under girl.
			string mesh_xmlPath = string.Format("{0}/mesh{1}{2}", apparelTypeFolder, prefixNaming, meshID);
			Neuron mesh_data_node = af.apparel.tryGetNeuron(mesh_xmlPath);
			
			if(mesh_data_node != null)
			{
				// Returning early when the name is not found also skips the whole material setup
				// below.
				Transform t = girl.transform.FindChild(mesh_data_node.Text);
				if(t == null)
				{
					Debug.LogError("Cannot find " + mesh_data_node.Text);
					return;
				}
				mesh = t.gameObject;
				// Enabling the renderer makes the chosen mesh visible on the character.
				mesh.renderer.enabled = true;
			}
		}
		else
		{
			Debug.LogWarning("No mesh found");
			// With no mesh child, the material block below is skipped unless mesh was already
			// assigned.
			meshID = -1;
		}

		// ===============
		//  MATERIAL STUFF
		// ===============
		
		string mat_xmlPath = string.Empty;
		
		if(mesh != null && !this.getName().StartsWith("face_")) // faces are dealt with separately
		{
			// E.g. BodyPartID 2 and MaterialID 3 give "bottoms/matBottom3"; the node's text is a
			// Resources path.
			mat_xmlPath = string.Format("{0}/mat{1}{2}", apparelTypeFolder, prefixNaming, MaterialID);
			Neuron mat_data_node = af.apparel.tryGetNeuron(mat_xmlPath);
			
			if(mat_data_node != null)
			{
				// A failed load leaves the mesh's current material in place.
				material = Resources.Load(mat_data_node.Text, typeof(Material)) as Material;
				if(material != null)
				{
					mesh.renderer.material = material;
				}
				else
				{
					Debug.LogWarning("Could not load material " + mat_data_node.Text + " from Resources");
				}
			}
			else
			{
				Debug.LogWarning("Material Reference '" + mat_xmlPath + "' not found for apparel " + getName());
			}

			// Runs even when the material lookup failed, so it colours whatever material the mesh
			// already has.
			applyClothingColor();
		}
		else
		{
			Debug.LogWarning("Material not found for apparel " + getName());
		}
	}

	public void applyClothingColor()
	{
		// Both setters write a shader property on the renderer's material, so mesh must already be
		// set by Initialise; "_ClothingColor" carries the item colour and "_SkinColor" carries the
		// avatar's skin colour.
		mesh.renderer.material.SetColor("_ClothingColor", this.Color);
	}

	public void setSkinColor(Color _color)
	{
		mesh.renderer.material.SetColor("_SkinColor", _color);
	}

	// removes the hierarchy from files (so can be used standalone)
	public string saveString(string _name)
	{
		// An empty name falls back to "apparelItem"; AvatarItem passes h, t, b, s or f.
		string nodeName = _name.Length == 0 ? "apparelItem" : _name;

		string saveStr = "<" + nodeName + ">";

		saveStr += "<v>" + CURR_APPAREL_VERSION + "</v>";

		saveStr += "<id>" + this.name + "</id>"; //name
		saveStr += "<MV>" + this.MoneyValue + "</MV>";
		saveStr += "<BP>" + this.BodyPartID + "</BP>";
		saveStr += "<meshID>" + this.meshID + "</meshID>";
		saveStr += "<IsL>" + this.IsLocked + "</IsL>";
		saveStr += "<IsNIS>" + this.IsNotInStandalone + "</IsNIS>";
		saveStr += "<IsV>" + this.IsVisible + "</IsV>";
		saveStr += "<IsO>" + this.IsLocked + "</IsO>";
		// Components use the invariant culture so decimals always use a dot and survive the comma
		// split in load; e.g. opaque red gives "1,0,0,1".
		saveStr += "<c>" + this.Color.r.ToString(CultureInfo.InvariantCulture) + "," + this.Color.g.ToString(CultureInfo.InvariantCulture) + "," + this.Color.b.ToString(CultureInfo.InvariantCulture) + "," + this.Color.a.ToString(CultureInfo.InvariantCulture) + "</c>";

		saveStr += "<l>" + this.location + "</l>";
		// Only the location prefix is removed, so the saved path is relative to location.
		saveStr += "<ml>" + this.meshLocation.Replace(this.location, string.Empty) + "</ml>";
		saveStr += "<matl>" + this.materialLocation.Replace(this.location, string.Empty) + "</matl>";

		saveStr += "</" + nodeName + ">";
		return saveStr;
	}

	public bool load(Neuron data)
	{
		Neuron versionNeuron = data.tryGetChild("v");
		// A missing or mismatched version ends the load before any property changes, and the
		// caller gets false.
		if(versionNeuron == null || versionNeuron.Text != CURR_APPAREL_VERSION)
		{
			Debug.LogError("Incompatible apparel version");
			return false;
		}

		this.MoneyValue = (int)data.getNumber("MV");
		this.BodyPartID = (int)data.getNumber("BP");
		// Goes through the MeshID setter, which also writes the "mesh" child, so a later
		// Initialise finds the same ID.
		this.MeshID = (int)data.getNumber("meshID");
		this.IsLocked = data.getBoolean("IsL");
		this.IsNotInStandalone = data.getBoolean("IsNIS");
		this.IsVisible = data.getBoolean("IsV");

		// Only the first three components are read and alpha is set to 1 whatever the save held; a
		// <c> with fewer than three parts throws.
		string[] comps = data.getText("c").Split(","[0]);
		this.Color = new Color(float.Parse(comps[0], CultureInfo.InvariantCulture),
		                       float.Parse(comps[1], CultureInfo.InvariantCulture),
		                       float.Parse(comps[2], CultureInfo.InvariantCulture),
		                       1.0f);
		
		this.location = data.getText("l");
		string materialLocation = data.getText("matl");
		// ExtractNumbers keeps every digit in order, so the material number is all digits in the
		// saved material path joined together; an empty path gives material 0.
		if(materialLocation != string.Empty)
		{
            // neuron stores the material number
			this.MaterialID = int.Parse(AvatarItem.ExtractNumbers(materialLocation));
		}
		else
		{
			this.MaterialID = 0;
		}
		
		return true;
	}

	/// <summary>
	/// Keeps the cached field and the "mesh" child in step, so Initialise and saveString see the
	/// same ID.
	/// </summary>
	private int MeshID
	{
		get
		{
			return this.meshID;
		}
		
		set
		{
            setValue("mesh", value);
			this.meshID = value;
		}
	}

	public string MeshName
	{
		get
		{
			// Mesh IDs are 1-based here: meshID 1 on BodyPartID 0 returns the first hair name,
			// while -1 returns empty.
			if(this.meshID < 0)
			{
				return string.Empty;
			}
			if(this.meshNames == null)
			{
				return string.Empty;
			}
			return this.meshNames[this.BodyPartID][this.meshID-1];
		}
	}
	/// <summary>
	/// Like the properties below, resolves its child once through getChild(name, true) and caches
	/// it in the field, so later reads and writes go straight to that neuron's Value.
	/// </summary>
	public int MaterialID
	{
		get
		{
			if(this.materialID == null)
			{
				this.materialID = getChild("material", true);
			}
			return this.materialID.Value.Int;
		}
		
		set
		{
			if(this.materialID == null)
			{
				this.materialID = getChild("material", true);
			}
			this.materialID.Value.Int = value;
		}
	}

	// On initial construction, these attributes are taken from my descendants
	public int BodyPartID
	{
		get
		{
			if(this.bodyPartID == null)
			{
				this.bodyPartID = getChild("bodyPart", true);
			}
			
			return this.bodyPartID.Value.Int;
		}
		
		set
		{
			if(this.bodyPartID == null)
			{
				this.bodyPartID = getChild("bodyPart", true);
			}
			this.bodyPartID.Value.Int = value;
		}
	}
	public int MoneyValue
	{
		get
		{
			if(this.moneyValue == null)
			{
				this.moneyValue = getChild("money", true);
			}
			
			return this.moneyValue.Value.Int;
		}
		
		set
		{
			if(this.moneyValue == null)
			{
				this.moneyValue = getChild("money", true);
			}
			this.moneyValue.Value.Int = value;
		}
	}

	/// <summary>
	/// Resolves color once: the cached node first, then an existing "color" child, else a new
	/// "color" child whose NeuronRef points at _customColor (black, alpha 255 as bytes). Color must
	/// call this before dereferencing NeuronRef.
	/// </summary>
	private void VerifyColor()
	{
		if(color != null)
		{
			return;
		}
		
		color = tryGetChild("color");
		if(color != null)
		{
			return;
		}
		
		if(_customColor == null)
		{
			_customColor = Neuron.generate("<color name=\"customColor\" r=\"0\" g=\"0\" b=\"0\" a=\"255\" byte=\"True\"/>") as GUIColor;
		}
		color = getChild("color", true);
		color.NeuronRef = _customColor;
	}
	public Color Color
	{
		get
		{
			VerifyColor();
			
			// Reads and writes go through NeuronRef cast to GUIColor, so a "color" child found in
			// the data is expected to refer to a GUIColor.
			return (this.color.NeuronRef as GUIColor).color;
		}
		set
		{
			VerifyColor();
			(this.color.NeuronRef as GUIColor).color = value;
		}
	}

	public bool IsLocked
	{
		get
		{
			if(this.isLocked == null)
			{
				this.isLocked = getChild("isLocked", true);
			}
			return this.isLocked.Value.Bool;
		}
		set
		{
			if(this.isLocked == null)
			{
				this.isLocked = getChild("isLocked", true);
			}
			this.isLocked.Value.Bool = value;
		}
	}

	// do not go in the standalone (prototypes.xml) list
	public bool IsNotInStandalone
	{
		get
		{
			if(this.isNotInStandalone == null)
			{
				this.isNotInStandalone = getChild("isNotInStandalone", true);
			}
			return this.isNotInStandalone.Value.Bool;
		}
		set
		{
			if(this.isNotInStandalone == null)
			{
				this.isNotInStandalone = getChild("isNotInStandalone", true);
			}
			this.isNotInStandalone.Value.Bool = value;
		}
	}

	public bool IsVisible
	{
		get
		{
			if(this.isVisible == null)
			{
				// A missing isVisible child is created and set true through the setter, so items
				// without the flag count as visible; by then the setter finds the field already
				// cached.
				if(getChild("isVisible") == null)
				{
					this.isVisible = getChild("isVisible", true);
					IsVisible = true;
				}
				else
				{
					this.isVisible = getChild("isVisible");
				}
			}
			return this.isVisible.Value.Bool;
		}
		set
		{
			if(this.isVisible == null)
			{
				this.isVisible = getChild("isVisible", true);
			}
			this.isVisible.Value.Bool = value;
		}
	}
}
