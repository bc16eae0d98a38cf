/*
 * Dresses and animates an avatar model whose child meshes are named by slot prefix: H_ hair, T_
 * top, L_ bottom, S_ shoes, and F_, Head or HeadMesh faces. Initialise sorts the children into one
 * list per slot, hides all but face meshes, and seeds the current mesh for each slot with its
 * list's first entry. Start sets up animations, runs Initialise, then picks an avatar from
 * AvatarFacade; SetAvatar applies its apparel, skin colour and hair accessory by swapping active
 * meshes and copying material settings. Slot indexes 0 to 4 are shared by allItems, items and the
 * avatar's apparel list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Girl : MonoBehaviour
{
	private List<List<GameObject>> allItems; // All meshes for all slots
	private List<GameObject> items; // Current meshes for each slot

	private List<GameObject> meshHair,
							meshTop,
							meshBottom,
							meshShoes,
							meshFaces;

	public AnimationClip startAnim;

	private int currentNode;
	private string animationFinishedEvent;

	public AvatarFacade avatarFacade;
	public AvatarItem avatar;
	public string avatarName = "Default";

	private string GIRL_PREFAB_NAME = "nina_prefab";
	private string[] avatarNames = new string[] {"Nina","Emma","Andrea", "Mia", "Olivia", "Stephanie" };

	private string state = string.Empty;
	private string animationName = "nina@bored";
	private string finishedEventName = string.Empty;

	private string currentNodeName = string.Empty;

	private string friendsShaderName = "Custom/FriendsShader";

	private bool[] hasSelected = new bool[4];

	public void Initialise()
	{
		avatarFacade = Facades<AvatarFacade>.Instance;

		if (avatarFacade == null)
		{
			Debug.LogError("Avatar Facade Not Found!");
			return;
		}

		items 			= new List<GameObject>();

		// Meshes
		meshHair 		= new List<GameObject>();
		meshTop 		= new List<GameObject>();
		meshBottom 		= new List<GameObject>();
		meshShoes 		= new List<GameObject>();
		meshFaces 		= new List<GameObject>();

		allItems 		= new List<List<GameObject>>();

		allItems.Add( meshHair );
		allItems.Add( meshTop );
		allItems.Add( meshBottom );
		allItems.Add( meshShoes );
		allItems.Add( meshFaces );
		
		// Every child other than GirlShadowPlane needs a name of at least two characters for the
		// prefix check.
		for( int i = 0; i < transform.GetChildCount(); i++ )
		{
			GameObject child = transform.GetChild(i).gameObject;
						
			if (child.name == "GirlShadowPlane") continue;
		
			string cast = child.name.Substring( 0, 2 );
				
			// Children start hidden; only face meshes are switched back on below.
			child.active = false;
			
			if( cast == "H_" ) {
				meshHair.Add( child );
			}else if( cast == "T_" ) {
				meshTop.Add( child );
			}else if( cast == "L_" ) {
				meshBottom.Add( child );
			}else if( cast == "S_" ) {
				meshShoes.Add( child );
			}else if( cast == "F_" || child.name == "Head" || child.name == "HeadMesh" ) {
				
				child.active = true;
				
				child.renderer.materials = new Material[3];
				child.renderer.materials[0].shader = Shader.Find( friendsShaderName );
				child.renderer.materials[1].shader = Shader.Find( friendsShaderName );
				child.renderer.materials[2].shader = Shader.Find( friendsShaderName );
				
				
				meshFaces.Add( child );
			
			} else {
				child.active = false;
			}
			
			// Hidden children other than Root and the A_ accessories get the custom shader; face
			// meshes stay active and get theirs above.
			if( !child.active && child.name != "Root" && cast != "A_" ) {
				child.renderer.material.shader = Shader.Find( friendsShaderName );
			}

		}
		
		// Default into the items lists
		items.Add( meshHair[0] );
		items.Add( meshTop[0] );
		items.Add( meshBottom[0] );
		items.Add( meshShoes[0] );
		items.Add( meshFaces[0] );
		
	}
	
	private void Start()
	{
		// startAnim must be a clip on this object's Animation, since its state is looked up by
		// name.
		animationName = startAnim.name;
		
		// Set up all the animations
		animation["nina@walking_8"			].layer = 0;
		animation["nina@joyful_jump"		].layer = 0;
		animation["nina@dance"				].layer = 0;
		animation["nina@wave"				].layer = 0;
		animation["nina@wave_backwards"		].layer = 0;
		animation["nina@turn_180"			].layer = 0;
		animation["nina@turn_180_BACK"		].layer = 0;
		animation[startAnim.name			].layer = 0;

		animation.SyncLayer(0);
		
		animation.playAutomatically = false;
		
		playAnimation(startAnim.name);

		Initialise();
		
		
		// A custom avatar is only used when signed in; otherwise a fixed default is shown. Signed in
		// while no custom avatar has loaded, a random one is shown.
		if (avatarName == "Custom" && !LegoAPI.Instance.IsSignedIn) {  SetAvatar("Nina");  }
		else if (avatarName == string.Empty || (avatarName == "Custom" && avatarFacade["Custom"] == null)) SetAvatar("Random");
		else SetAvatar(avatarName);
		
	}

	/// <summary>
	/// Maps a slot name to its index: Face is 4, Hair, Top, Bottom and Shoes are 0 to 3 by their
	/// order in bodyParts, and any unknown name falls back to 0, the hair slot.
	/// </summary>
	private int bodyPartID( string part )
	{
		if( part == "Face" ) return 4;
		
		for( int i = 0; i < bodyParts.Length; i++ )
		{
			if( bodyParts[i] == part )
				return i;
		}
		
		return 0;
	}

	/// <summary>
	/// Every object tagged Girl must carry a Girl component; this one counts too if tagged, so a
	/// name it already holds is taken.
	/// </summary>
	private bool DoesAGirlHaveName( string name )
	{
		GameObject[] girls = GameObject.FindGameObjectsWithTag("Girl");

			for( int i = 0; i < girls.Length; i++)
			{
				if(girls[i].GetComponent<Girl>().avatarName == name) return true;
			}
			
			return false;
	}

	public void SetAvatar( string avatarName_ )
	{
		Debug.Log("Setting avatar "+avatarName_+" on "+this.name);
		
		if( avatarName_ == "Random" )
		{
			string randomName;
			
			// Needs at least one of the six names to be unused by the tagged Girl objects, since
			// the draw repeats until it finds one.
			do {
			
				randomName = avatarNames[UnityEngine.Random.Range(0, avatarNames.Length)];
				
			} while( DoesAGirlHaveName(randomName) );
			
			avatarName_ = randomName;
		}
		
		// The name is stored before the lookup, so it stays set even when no such avatar exists.
		avatarName = avatarName_;
	
		avatar = avatarFacade[avatarName];

		// A missing Custom avatar returns without an error; any other missing name is logged.
		if (avatar == null) {
			if (avatarName != "Custom") {
				Debug.LogError("Could not find avatar! " + avatarName_);
			}
			return;
		}

		avatar.Initialise(gameObject);
			
		updateBody();
	}
	
	public void updateBody()
	{
		// Null apparel entries leave that slot's current mesh untouched.
		for( int i = 0; i < avatar.apparelItems.Count; i++ ) {
			if( avatar.apparelItems[i] != null ) updateBodyPartMeshMaterial( i, avatar.apparelItems[i] );
		}
		
		updateSkinTone( avatar.skinColor );
		setHairAccessory( avatar.hairAccessoryName );
	}
	
	public void updateSkinTone( Color _colour )
	{
		avatar.setSkinColor( _colour );
		
		// Sets _SkinColor on every material of each current slot mesh, faces included.
		foreach( GameObject item in items ) {
			foreach( Material m in item.renderer.materials ) m.SetColor( "_SkinColor", _colour );
		}
	}
	
	public void updateEyeColor( Color _colour )
	{
		avatar.setEyeColor( _colour );
		
		// Eye colour goes through the first material of the face mesh, slot 4, using the clothing
		// colour property.
		items[4].renderer.materials[0].SetColor( "_ClothingColor", _colour );
	}
	
	private void updateBodyPartMeshMaterial( int reelID, ApparelItem apparelItem )
	{
		// A face apparel with its own mesh replaces only the face materials and skips the mesh
		// swap, material copy and colour below.
		if( reelID == 4 && apparelItem.mesh != null) {
			items[reelID].renderer.materials = apparelItem.mesh.renderer.materials; return;
		}

		// When the wanted mesh differs, the current one is hidden and the slot list is searched;
		// an apparel named Head also matches the HeadMesh child. If nothing matches, the old mesh
		// stays in the slot but hidden.
		if( items[reelID].name != apparelItem.MeshName )
		{
			items[reelID].active = false;

			foreach( GameObject item in allItems[reelID] )
			{
				if( item.name == apparelItem.MeshName || (item.name == "HeadMesh" && apparelItem.MeshName == "Head") ){
					
					items[reelID] = item;			
					item.active = true;
				}
			}
		} else {
			if( !items[reelID].active ) items[reelID].active = true;
		}
		
		if( apparelItem.material != null ) {
			items[reelID].renderer.material.CopyPropertiesFromMaterial( apparelItem.material );
		}
		
		// Only clothing slots 0 to 3 take the apparel colour; the face slot keeps its material
		// colours.
		if( reelID < 4 ) items[reelID].renderer.material.SetColor( "_ClothingColor", apparelItem.Color );
		
	}
	
	private List<GameObject> findAllChildrenWhosNameIncludes( string name )
	{
		List<GameObject> ret = new List<GameObject>();
		 
		findAllChildrenWhosNameIncludes( transform, name, ref ret );
		
		return ret;
	}
	
	
	/// <summary>
	/// Matches every name that includes the given text, searching the whole hierarchy depth first.
	/// </summary>
	private void findAllChildrenWhosNameIncludes( Transform root, string name, ref List<GameObject> ret )
	{
		foreach( Transform t in root ) 
		{
			if( t.gameObject.name.Contains( name ) ) {
				ret.Add( t.gameObject );
			}
			
			findAllChildrenWhosNameIncludes( t, name, ref ret );
		}
	}

	
	
	public void activateBodyPart( string bodyPartName, bool isActive )
	{
		// Matching is by substring, so A_ hits every accessory in the hierarchy; each match must
		// have a renderer.
		List<GameObject> bodyParts = findAllChildrenWhosNameIncludes( bodyPartName );

		if( bodyParts.Count > 0 )
		{
			foreach( GameObject go in bodyParts )
			{
				go.active = isActive;
				go.renderer.enabled = isActive;
			}
		}
	}
	
	public void setHairAccessory( string accessoryName )
	{
		// Every accessory whose name includes A_ is hidden before the chosen one is shown; an empty
		// name leaves all of them hidden.
		activateBodyPart( "A_", false );
		avatar.hairAccessoryName = accessoryName;

		if( accessoryName.Length == 0 )
			return;
		
		// These five hair meshes switch the accessory to its _2 variant, all others use _1; e.g.
		// A_01 with H_Bowl_Cut activates names containing A_01_2.
		string headType = "_1";
		
		string hairName = avatar.Hair.MeshName;
		
		if( hairName == "H_Dad_Hair" || hairName == "H_Bowl_Cut" || hairName == "H_Donkeytail" || hairName == "H_Wavy_Hair" || hairName == "H_Hermoine" )
		{
			headType = "_2";
		}
		
		activateBodyPart( accessoryName + headType, true );
	}
	
	private string[] bodyParts = new string[] { "Hair", "Top", "Bottom", "Shoes" };
	
	
	
	
	/// <summary>
	/// The wave restarts at once, the turn blends to full weight from its current time, and every
	/// other clip cross-fades over half a second.
	/// </summary>
	void playAnimation(string anim)
	{

		animationName = anim;

		if(animationName == "nina@wave")
		{
			animation.Play(animationName);
		}
		else if(animationName == "nina@turn_180")
		{
			animation.Blend(animationName, 1.0f,animation[animationName].time);
		}
		else {
			animation.CrossFade(animationName, 0.5f);
		}

	}

	void LateUpdate()
	{
		// During the wave the body is turned to face 180 degrees each frame, after animation has
		// run.
		if (animationName == "nina@wave")
		{
			lookAtAngle(180.0f);
		}
	}
	
	public void lookAt(Transform lookAtNode)
	{
		// Uses the target's x and z at this object's own height, so the turn stays about the
		// vertical axis.
		transform.LookAt(new Vector3(lookAtNode.transform.position.x, transform.position.y, lookAtNode.transform.position.z));
	}
	
	public void lookAtAngle(float angle)
	{
		transform.eulerAngles = new Vector3(0.0f, angle, 0.0f);
	}
}
