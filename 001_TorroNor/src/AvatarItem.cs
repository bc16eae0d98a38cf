/*
 * Builds and restores a whole avatar: hair, top, bottom, shoes and face apparel items, plus three
 * face parts (eyes, cheek, mouth) held as child neurons. load rebuilds those children from the
 * saved "avatar" data. Initialise then binds every part to meshes on a character object and loads
 * face materials from the facade's apparel data, and the colour setters repaint those materials
 * afterwards. saveString writes the format that load reads. apparelItems, faceColors and
 * faceMeshMaterials are filled by Initialise, so the colour methods and saveString depend on it
 * having run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TorroNor;
using LUFAPI;
using UnityEngine;

public class AvatarItem : Neuron
{
	public string location = "prototypes.apparelItems.";
	private string[] faceParts = {"eyes", "cheek", "mouth"};
	public string avatarName = "undefined";
	public string avatarImage = string.Empty;
	
	/// <summary>
	/// faceMaterials, faceColors and faceMeshMaterials run parallel to faceParts: index 0 is eyes,
	/// 1 is cheek and 2 is mouth.
	/// </summary>
	public List<Material> faceMaterials;
	Material[] faceMeshMaterials;
	
	public List<ApparelItem> apparelItems;
	
	public string hairAccessoryName = string.Empty;
	
	public ApparelItem Hair;
	public ApparelItem Face;
	public ApparelItem Top;
	public ApparelItem Bottom;
	public ApparelItem Shoes;
	
	public Color skinColor;
	public List<Color> faceColors;

	public AvatarItem(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
	}

	public void Initialise(GameObject girl)
	{
		AvatarFacade af = Facades<AvatarFacade>.Instance;
		if(af == null)
		{
			Debug.LogError("Cannot initialise avatar because AvatarFacade is not registered");
			return;
		}

		faceColors = new List<Color>();
		faceMaterials = new List<Material>();
		avatarName = getName();
		
		// check skin colour
		Neuron skin = tryGetChild("skin");
		// Skin colour may be stored directly as a GUIColor or as a node referring to one; a
		// missing skin child throws here.
		if(skin is GUIColor)
		{
			skinColor = (skin as GUIColor).color;
		}
		else
		{
			skinColor = (skin.NeuronRef as GUIColor).color;
		}

		// Slots already set, e.g. by load, are kept; only empty ones are looked up among the
		// children.
		if(Hair == null) // 0
		{
			Hair = (ApparelItem)tryGetChild("hair");
		}
		if(Top == null) // 1
		{
			Top = (ApparelItem)tryGetChild("top");
		}
		if(Bottom == null) // 2
		{
			Bottom = (ApparelItem)tryGetChild("bottom");
		}
		if(Shoes == null) // 3
		{
			Shoes = (ApparelItem)tryGetChild("shoes");
		}
		if(Face == null) // 4
		{
			Face = (ApparelItem)tryGetChild("face");
		}
		
		updateItemLists();
		
		// Null slots are skipped, so a missing item only produces the warning from
		// updateItemLists.
		foreach(ApparelItem ap in apparelItems)
		{
			if(ap != null) ap.Initialise(girl);
		}

		
		// FACE
		faceMeshMaterials = new Material[3];
		
		for(int f = 0; f < faceParts.Length; f++)
		{
			string part = faceParts[f];
			// Face parts are the "face_" children added by load; e.g. part "eyes" with material 2
			// gives the path "faces/matFace_eyes2". A missing face_ child throws on the next line.
			Neuron face_part_node = tryGetChild("face_" + part);

			// material
			string xmlPath = string.Format("faces/matFace_{0}{1}", part, face_part_node.tryGetNeuron("material").Value.String); 
			Neuron face_part_mat_data_node = af.apparel.tryGetNeuron(xmlPath);
			if(face_part_mat_data_node == null)
			{
				Debug.LogWarning("Could not find material " + xmlPath + " in apparel data");
				// Returning here leaves the later parts, the face renderer's materials and the
				// skin colour unapplied.
				return;
			}
			Material face_part_mat = Resources.Load(face_part_mat_data_node.Text, typeof(Material)) as Material;
			if(face_part_mat == null)
			{
				Debug.LogWarning("Could not load material " + face_part_mat_data_node.Text + " from Resources");
				return;
			}
			faceMaterials.Add(face_part_mat);
			faceMeshMaterials[f] = face_part_mat;

			// face part color
			Neuron face_part_color = face_part_node.tryGetNeuron("color");
			if(face_part_color != null)
			{
				if(face_part_color is GUIColor)
				{
					faceColors.Add((face_part_color as GUIColor).color);
				}
				else
				{
					faceColors.Add((face_part_color.NeuronRef as GUIColor).color);
				}
			}
			else
			{
				// A part without a colour gets blue, so faceColors keeps one entry per part.
				faceColors.Add(Color.blue);
			}
		}
		
		if(Face != null && Face.mesh != null)
		{
			// The three loaded materials become the face mesh's material slots, which
			// updateFaceColors then addresses by index.
			Face.mesh.renderer.materials = faceMeshMaterials;
		}
		setSkinColor(skinColor);
	}
	
	public void setEyeColor(Color _color)
	{
		// Index 0 is eyes and index 2 is mouth, following faceParts.
		faceColors[0] = _color;
		updateFaceColors();
	}
	
	public void setLipColor(Color _color)
	{
		faceColors[2] = _color;
		updateFaceColors();
	}
	
	public void updateFaceColors()
	{
		if(Face == null || Face.mesh == null)
		{
			Debug.LogWarning("updateFaceColors: Face's mesh is not set");
			return;
		}
		
		// update items
		for(int m = 0; m < faceColors.Count; m++)
		{
			// Material m of the face mesh gets faceColors[m] as its main colour plus the skin
			// colour; with three colours, the face mesh needs at least three materials.
			Face.mesh.renderer.materials[m].SetColor("_ClothingColor", faceColors[m]);
			Face.mesh.renderer.materials[m].SetColor("_SkinColor", skinColor);
		}
	}
	
	public void updateItemLists()
	{
		// Fixed order Hair, Top, Bottom, Shoes, Face at indices 0–4, which updatePartsWithItems
		// reads back; nulls are kept so the positions stay fixed.
		apparelItems = new List<ApparelItem>();
		if(Hair == null) { Debug.LogWarning(getName() + ": No Hair!"); }
		apparelItems.Add(Hair);
		if(Top == null) { Debug.LogWarning(getName() + ": No Top!"); }
		apparelItems.Add(Top);
		if(Bottom == null) { Debug.LogWarning(getName() + ": No Bottom!"); }
		apparelItems.Add(Bottom);
		if(Shoes == null) { Debug.LogWarning(getName() + ": No Shoes!"); }
		apparelItems.Add(Shoes);
		if(Face == null) { Debug.LogWarning(getName() + ": No Face!"); }
		apparelItems.Add(Face);
	}
	
	public void updatePartsWithItems()
	{
		Hair = apparelItems[0];
		Top = apparelItems[1];
		Bottom = apparelItems[2];
		Shoes = apparelItems[3];
		Face = apparelItems[4];
	}
	
	public void setSkinColor(Color _color)
	{
		skinColor = _color;
		// Needs apparelItems and faceMeshMaterials from Initialise; face materials get the skin
		// colour directly, then updateFaceColors reapplies both colours on the face mesh.
		foreach (ApparelItem _item in apparelItems)
		{
			if(_item != null) _item.setSkinColor(skinColor);
		}
		foreach (Material _mat in faceMeshMaterials)
		{
			_mat.SetColor("_SkinColor", skinColor);
		}
		updateFaceColors();
	}
	
	//Save/Load
	public string saveString()
	{
		string saveStr = "<avatar>";
		
		// The tags written here (sc, fc0–2, fm0–2, h/t/b/s/f, ha) are the ones load reads, and
		// each apparel item nests its own versioned block. Every slot must be non-null and three
		// face materials must exist.
		saveStr += xmlNode("v", "1"); // version

        saveStr += xmlNode("id", getName());
		saveStr += xmlNode ("name", this.avatarName);

		saveStr += xmlNode("sc", col (this.skinColor));
		saveStr += xmlNode("fc0", col (this.faceColors[0]));
		saveStr += xmlNode("fc1", col (this.faceColors[1]));
		saveStr += xmlNode("fc2", col (this.faceColors[2]));
		// Material names are saved; load keeps only their digits as the face part's material
		// number.
		saveStr += xmlNode("fm0", (this.faceMaterials [0]).name);
		saveStr += xmlNode("fm1", (this.faceMaterials [1]).name);
		saveStr += xmlNode("fm2", (this.faceMaterials [2]).name);

		saveStr += Hair.saveString("h");
		saveStr += Top.saveString("t");
		saveStr += Bottom.saveString("b");
		saveStr += Shoes.saveString("s");
		saveStr += Face.saveString("f");

		saveStr += xmlNode("ha", this.hairAccessoryName);
		
		saveStr += "</avatar>";
		
		return saveStr;
	}

	private ApparelItem CreateApparelItem(string name, Neuron data)
	{
		ApparelItem ap = null;
		if(data != null)
		{
			// The new child gets the name Initialise looks up, so it is found there later; load's
			// result is not checked.
			ap = add("<ApparelItem name=\"" + name + "\"/>") as ApparelItem;
			ap.load(data);
		}
		else
		{
			Debug.LogWarning("Could not create " + name + ", no data");
		}
		return ap;
	}

	private void AddFaceItem(string name, Neuron col, Neuron mat, string asd = null)
	{
		// The digits in the material text become the material number, e.g. "x1y2" gives 12; each
		// face node gets bodyPart 4 and a "color" child.
		int matID = int.Parse(ExtractNumbers(mat.Text));
		Neuron item = add("<node name=\"" + name + "\" bodyPart=\"4\" material=\"" + matID + "\" " + (asd != null ? asd : string.Empty) + "/>");
		AddColor(item, "color", col);
	}
	
	private void AddColor(Neuron parent, string name, Neuron col)
	{
		string[] comps = col.Text.Split(","[0]);
		// Converts saved 0–1 floats to 0–255 bytes by truncation, e.g. 0.5 becomes 127; alpha is
		// always 255 and any saved alpha is ignored.
		parent.add("<color name=\"" + name + "\" r=\"" + (int)(float.Parse (comps[0], CultureInfo.InvariantCulture) * 255) + "\" g=\"" + (int)(float.Parse (comps[1], CultureInfo.InvariantCulture) * 255) + "\" b=\"" + (int)(float.Parse (comps[2], CultureInfo.InvariantCulture) * 255) + "\" a=\"255\" byte=\"True\"/>");
	}
	
	public static string ExtractNumbers(string expr)
	{
		// Splitting on every non-digit and joining with no separator keeps only the digits in
		// order, e.g. "a1b23" gives "123"; with no digits the result is empty, and int.Parse in
		// the callers throws.
		return string.Join(null, System.Text.RegularExpressions.Regex.Split(expr, @"[^\d]"));
	}
	
	public bool load(string loadString)
	{
		// Only the string's length is checked; the values are read from LegoAPI's loaded data
		// hierarchy, not parsed from loadString.
		if(loadString.Length == 0)
		{
			Debug.Log("****  COULDN'T LOAD AVATARITEM - loadString was empty");
			return false;
		}
		
		Neuron AvatarData = LegoAPI.Instance.loadedDataNeuronHierarchy.tryGetChild("avatar");
		if(AvatarData == null)
		{
			Debug.Log("Save Data is empty (i)");
			return false;
		}
		

        Neuron idData = AvatarData.tryGetChild("id");
        if (idData == null)
        {
            Debug.Log("Save Data is empty (ii)");
            return false;
        }


        // Get data from descendants
        avatarName = AvatarData.getChild("name").Text;

		// Skin becomes a "skin" color child, which Initialise then reads as a GUIColor.
		AddColor(this, "skin", AvatarData.getChild("sc"));
		
		Hair = CreateApparelItem("hair", AvatarData.tryGetChild("h"));
		Top = CreateApparelItem("top", AvatarData.tryGetChild("t"));
		Bottom = CreateApparelItem("bottom", AvatarData.tryGetChild("b"));
		Shoes = CreateApparelItem("shoes", AvatarData.tryGetChild("s"));
		Face = CreateApparelItem("face", AvatarData.tryGetChild("f"));
		
		Neuron hairAccessoryNameData = AvatarData.tryGetChild("ha");
		if(hairAccessoryNameData != null)
		{
			hairAccessoryName = hairAccessoryNameData.Text;
		}
		
		// The extra attributes mark the eyes and mouth nodes; the names match "face_" plus the
		// faceParts entries used in Initialise.
		AddFaceItem("face_eyes", AvatarData.getChild("fc0"), AvatarData.getChild("fm0"), "isEyes=\"True\"");
		AddFaceItem("face_cheek", AvatarData.getChild("fc1"), AvatarData.getChild("fm1"));
		AddFaceItem("face_mouth", AvatarData.getChild("fc2"), AvatarData.getChild("fm2"), "isMouth=\"True\"");
		
		return true;
	}



	//extras

	private string xmlNode(string node, string val){
		return "<" + node + ">" + val + "</" + node + ">";
	}

	private string col(Color _col){
		return _col.r.ToString(CultureInfo.InvariantCulture) + "," + _col.g.ToString(CultureInfo.InvariantCulture) + "," + _col.b.ToString(CultureInfo.InvariantCulture) + "," + _col.a.ToString(CultureInfo.InvariantCulture);
	}
	
	private Color col(string _col){
		string[] comps = _col.Split(","[0]);
		return new Color(float.Parse(comps[0], CultureInfo.InvariantCulture),
		                 float.Parse(comps[1], CultureInfo.InvariantCulture),
		                 float.Parse(comps[2], CultureInfo.InvariantCulture),
		                 float.Parse(comps[3], CultureInfo.InvariantCulture));
	}

	// debug calls
	private void listChildrenOfNeuronToDepth(Neuron neuronToListChildrenOf, int depth, string prefix = "")
	{
		// An empty prefix is replaced by the starting neuron's text; depth 0 logs only direct
		// children, and each level appends the child to the prefix so log lines show the path.
		if(prefix.Length <= 0)
		{
			prefix = NeuronToString(neuronToListChildrenOf);
		}
		
		List<Neuron> children = new List<Neuron>();
		neuronToListChildrenOf.getChildren(children);
		foreach (Neuron child in children)
		{
			Debug.LogError(prefix+NeuronToString(child));
			if (depth > 0){
				listChildrenOfNeuronToDepth(child, depth-1, prefix + NeuronToString(child));
			}
		}
	}

	private string NeuronToString(Neuron neuron)
	{
		// Shows the name and value when the neuron has a value, e.g. "[mesh: 2]".
		if (neuron.Value != null)
		{
			return "[" + neuron.getName() + ": " + neuron.Value.String + "]";
		}
		return "[" + neuron.getName() + "]";
	}
}
