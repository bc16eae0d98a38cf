/*
 * Places each pet's menu icon along a row by the pet's index in the game data sequence, hiding
 * icons of pets not in it; the main menu and exit screen icon sets are updated together.
 */
using LUFAPI;
using UnityEngine;

[System.Serializable]
public class PetIcon
{
    private const float ICON_SPACING = 36.7f;
    
    public Pet.EPet pet;
    public GUIEd_Object obj;

    public static void PositionAllPetIcons()
    {
        PositionPetIcons(MainMenu.Instance.petIcons);
        PositionPetIcons(ExitParlour.Instance.petIcons);
    }

    private static void PositionPetIcons(PetIcon[] icons)
    {
        foreach (PetIcon icon in icons)
        {
            icon.Update();
        }
    }

    public void Update()
    {
        int positionInSequence = Facades<GameDataFacade>.Instance.GetPetPositionInSequence(pet);
        visible = positionInSequence != -1;
        // Index 2 gives x = 73.4; a hidden icon at -1 sits at -36.7.
        obj._object.gameObject.transform.localPosition = Vector3.right*positionInSequence*ICON_SPACING;
    }

    /// <summary>
    /// Both look up a named child on every access.
    /// </summary>
    private GUIEd_Object _icon { get { return obj.transform.FindChild("icon").GetComponent<GUIEd_Object>(); } } 
    private GUIEd_Object _white { get { return obj.transform.FindChild("white").GetComponent<GUIEd_Object>(); } }

    public bool visible {
        get { return obj._object.visible; }
        set { obj._object.visible = value; }
    }

    public bool iconVisible {
        get { return _icon._object.visible; }
        set { _icon._object.visible = value; }
    }
    
    public float white {
        get { return _white._object.alpha; }
        set { _white._object.alpha = value; }
    }
}
