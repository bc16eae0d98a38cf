/*
 * Waits for the "Games Maker" item before setting up the parlour scene. OnLocationChange raises a
 * flag, and Update checks for the item every frame until it exists. It then runs InitParlourScene
 * once: refresh the pet sequence, select the current pet and check the login.
 */
using UnityEngine;

public class Intro : MonoBehaviour
{
    private bool isWaitingToinitParlourScene;
    
    private void OnLocationChange()
    {
        isWaitingToinitParlourScene = true;
        
        if (Application.isEditor)
            Facades<GameDataFacade>.Instance.cash = 30;
    }
    
    void Update()
    {
        if (isWaitingToinitParlourScene && GameItemFacade.Instance.DoesContainItem("Games Maker"))
        {
            // The flag is cleared first, so set-up runs only once per location change.
            isWaitingToinitParlourScene = false;
            InitParlourScene();
        }
    }
    
    void InitParlourScene()
    {
        Facades<GameDataFacade>.Instance.UpdatePetSequence();
        Facades<GameItemFacade>.Instance.SendMessage("Games Maker", "SelectPet", new string[] { Facades<GameDataFacade>.Instance.CurrentPet.getName(), string.Empty });
        Facades<UserAccountFacade>.Instance.CheckLogIn(null);
    }
}
