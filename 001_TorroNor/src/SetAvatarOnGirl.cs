/*
 * Holds an avatar name and a scene object name; Do finds that object by name and sets the avatar
 * on its Girl component, warning if the object is missing.
 */
using UnityEngine;

public class SetAvatarOnGirl
{
	private string _avatar;
	private string _girl;
	
	public SetAvatarOnGirl( string avatar_, string girl_ )
	{
		_avatar = avatar_;
		_girl = girl_;
	}
	
	public string avatar { get { return _avatar; } }
	public string girl { get { return _girl; } }
	
	public void Do()
	{
		Debug.Log("SetAvatarOnGirl: Do");
		GameObject girlObj = GameObject.Find(_girl);
		if (girlObj != null) {

			Girl girl = girlObj.GetComponent<Girl>();

			girl.SetAvatar(_avatar);
		} else {
			Debug.LogWarning(_girl + " not found");
		}
	}
}
