/*
 * Holds shared game progress as a Neuron registered with Facades: the pet rotation, cash,
 * completed and owned pets, and owned accessories. The constructor finds the pet, accessory and
 * task statistics children and parses the configured available pets. InitialisePetSequence later
 * shuffles these into a four-pet sequence that CurrentPet indexes. Unlocking a pet or accessory
 * adds it to the owned list and subtracts its price from cash. When signed in, it then writes the
 * owned list as comma-separated text into the loaded game XML, saves it and withdraws the price.
 * The Load methods read the same XML elements back.
 */
using System;
using TorroNor;
using System.Collections.Generic;
using System.Xml;

public class GameDataFacade : Neuron
{
	private Neuron _pets;
	private Neuron _tasks;
	private Neuron _accessories;
	
	/// <summary>
	/// Holds indexes into the pet statistics children; it stays null until the first
	/// UpdatePetSequence.
	/// </summary>
	public int[] petSequence;
	public static int NUM_PETS_IN_SEQUENCE = 4;
	
	public int cash;
	/// <summary>
	/// Read only in the editor, where any value other than None overrides the sequence in
	/// CurrentPet.
	/// </summary>
	private Pet.EPet forcedPet = Pet.EPet.None;
	
	/// <summary>
	/// Logs the food and a Feed metric for the current pet, then reads the pet's Food/&lt;type&gt;
	/// neuron. A missing neuron counts as not liked.
	/// </summary>
	public bool LikesFood(Food foodType)
	{
		Facades<TrackingFacade>.Instance.setMetricData("food", foodType.ToString());
		Facades<TrackingFacade>.Instance.LogCustomMetric("Feed"+CurrentPet.getName());
		
		var foodLikedNeuron = CurrentPet.tryGetNeuron(string.Format("Food/{0}", foodType));
		return (foodLikedNeuron != null && foodLikedNeuron.Boolean); 
	}
	public int GetWinnings(string task)
	{
		// Reads the task's winnings child and truncates its number to int.
		return (int)_tasks.getNeuron(string.Format("{0}/winnings", task)).Number;
	}
	public void AddWinnings(string task)
	{
		// Cash rises locally at once. The deposit is sent only when signed in, and its outcome is
		// only logged.
		cash += GetWinnings(task);
		
		if (LegoAPI.Instance.IsSignedIn)
        {
            LegoAPI.Instance.DepositCurrency(GetWinnings(task), OnDepositSuccess, OnDepositFailed);
        }
	}

    private void OnDepositSuccess()
    {
        UnityEngine.Debug.Log("----------Deposit successful");
    }

    private void OnDepositFailed()
    {
        UnityEngine.Debug.Log("----------Deposit failed");
    }
	
	public void UpdatePetSequence()
	{
		// Rebuilds when no sequence has started (index -1) or the index is on the last slot, 3;
		// otherwise it steps on. So indices 0, 1, 2 and 3 are each used before a reshuffle.
		if(_sequenceIndex < 0 || _sequenceIndex >= NUM_PETS_IN_SEQUENCE - 1)
			InitialisePetSequence();
		else
			_sequenceIndex++;
	}
	
	public Neuron CurrentPet
	{
		get
		{
			// Freestyle mode picks the pet child by the freestylePet name and ignores the
			// sequence.
			if(isFreestyle == true)
			{
				return _pets.getChild(freestylePet.ToString());
			}
			
			// Otherwise the child is picked by index: the forced pet in the editor, or the current
			// sequence entry. The sequence entry needs UpdatePetSequence to have run.
			return _pets.getChild(UnityEngine.Application.isEditor && forcedPet != Pet.EPet.None ? (int)forcedPet : petSequence[_sequenceIndex]);
		}
	}
	
	private void InitialisePetSequence()
	{
		// Remembers the previous sequence's last pet so the new sequence does not open with it. On
		// the first build the value is -1, which matches no pet.
		int prevSeq = petSequence != null ? petSequence[petSequence.Length - 1] : -1;
		petSequence = new int[NUM_PETS_IN_SEQUENCE];
		List<int> availablePetsCopy = new List<int>();
		
		foreach (Pet.EPet pet in Facades<GameDataFacade>.Instance.petsAvailable)
			availablePetsCopy.Add((int)pet);
		
		for(int i=0; i<NUM_PETS_IN_SEQUENCE; i++)
		{
			int index;
			// The first pet is drawn again while it is the previous sequence's last pet. The loop
			// needs at least 4 available pets, or RemoveAt empties the list and Range(0,0) returns
			// an index that fails.
			do
			{
				index = UnityEngine.Random.Range(0, availablePetsCopy.Count);
			}
			while(i == 0 && availablePetsCopy[index] == prevSeq);
			
			petSequence[i] = availablePetsCopy[index];
			// Removing the chosen entry from the copy keeps the four pets in one sequence
			// distinct.
			availablePetsCopy.RemoveAt(index);
		}	
		
		_sequenceIndex = 0;
		
		// Icons are repositioned only after the new order and index are in place.
		PetIcon.PositionAllPetIcons();
	}
	
	public Pet.EPet latestCompletedPet = Pet.EPet.None;
	private int _sequenceIndex = -1;
	private List<Pet.EPet> completedPets = new List<Pet.EPet>();
	
	/// <summary>
	/// Always updates the latest pet, but adds each pet to the completed list only once.
	/// </summary>
	public void CompletedPet(Pet.EPet pet)
	{
		latestCompletedPet = pet;
		if(!completedPets.Contains(pet))
			completedPets.Add(pet);
	}

	public bool HasCompletedPet(Pet.EPet petToCheck)
	{
		foreach (Pet.EPet currentPet in completedPets)
		{
			if (petToCheck == currentPet)
				return true;
		}

		return false;
	}

	public int numPetsCompleted
	{
		get
		{
			return completedPets.Count;
		}
	}

	public bool hasCompletedAllPets
	{
		get
		{
			// True only at exactly four distinct completed pets; the literal 4 matches
			// NUM_PETS_IN_SEQUENCE.
			return numPetsCompleted == 4;
		}
	}

	public void ClearCompletePets()
	{
		completedPets.Clear();
	}

	/// <summary>
	/// Entry order gives the int values, and None is last, so inserting before it shifts None's
	/// value.
	/// </summary>
	public enum Accessory
	{
		Bow,
		Butterflypin,
		Crownpin,
		Flowerpin1,
		Flowerpin2,
		Heartpin,
		Musicnotepin,
		Pawprintpin,
		Rosette,
		Starpin,
		None,
	}
	
	/// <summary>
	/// FoodItems matches items by this enum's int value, and LikesFood builds the Food/ path from
	/// its name, so both reordering and renaming change behaviour.
	/// </summary>
	public enum Food{
		Acorn,
		Apple,
		Bone,
		Burger,
		Carrot,
		Cherry,
		ChickenLeg,
		Clam,
		Croissant,
		Fish,
		Sausage,
		None,
	}
	
	public bool isFreestyle;
	public Pet.EPet freestylePet;
	
	public int GetPetPrice(Pet.EPet pet)
	{
		// Looks up the pet's statistics child by enum name and truncates its price to int.
		return (int)_pets.getChild(pet.ToString()).getNumber("price");
	}
	
	public void LoadFreestylePets()
	{
		// Reads only the first FreestylePets element. Its text is split on commas and each name is
		// converted and appended without a presence check, so a second call adds duplicates.
		XmlNodeList unlockedPets = LegoAPI.Instance.loadedGameXml.GetElementsByTagName("FreestylePets");
		
		if (unlockedPets.Count > 0)
		{
			foreach(string s in unlockedPets[0].InnerText.Split(new char[] {','}))
			{
				UnityEngine.Debug.Log ("----------------------FreestylePet found: "+s);
				ownedPets.Add(Pet.StringToEPet(s));
			}
		}
		else
			UnityEngine.Debug.Log ("----------------------No FreestylePets found");	
	}
	
	/// <summary>
	/// Starts empty and is filled by LoadFreestylePets and UnlockPet.
	/// </summary>
	private List<Pet.EPet> ownedPets = new List<Pet.EPet>();
	
	public bool OwnsPet(Pet.EPet pet)
	{
		return ownedPets.Contains(pet);		
	}
	
	public int numOwnedPets
	{
		get{
			return ownedPets.Count;
		}
	}
	
	private string ownedPetsString
	{
		get{
			// Two pets A and B give "A,B,", and the trailing comma is then removed to give "A,B".
			// An empty list would make Remove(-1) throw, but UnlockPet adds a pet before reading
			// this.
			string ownedStr = string.Empty;
			foreach(Pet.EPet pet in ownedPets)
			{
				ownedStr += pet.ToString();
				ownedStr += ",";
			}
			
			ownedStr = ownedStr.Remove(ownedStr.Length-1);

			return ownedStr;
		}
	}
	
	public void UnlockPet(Pet.EPet pet)
	{
		// The pet is owned and paid for locally even when not signed in; only the XML save and the
		// withdrawal are skipped.
		ownedPets.Add(pet);
		
		Facades<GameDataFacade>.Instance.cash -= Facades<GameDataFacade>.Instance.GetPetPrice(pet);
		
		if(LegoAPI.Instance.IsSignedIn == false)
            return;
        
		
		UnityEngine.Debug.Log("-------------------Saving pets: "+ownedPetsString);
		
		XmlElement element;

        XmlNodeList petsElement = LegoAPI.Instance.loadedGameXml.GetElementsByTagName("FreestylePets");
        // Creates the element under the document root the first time, then overwrites its text
        // with the full owned list.
        if (petsElement.Count == 0)
        {
			UnityEngine.Debug.Log("---------------------------FreestylePets element does not exist, creating");
            element = LegoAPI.Instance.loadedGameXml.CreateElement("FreestylePets");
            LegoAPI.Instance.loadedGameXml.DocumentElement.AppendChild(element);
        }
        else
        {
            element = (XmlElement)petsElement[0];
        }
		
		element.InnerText = ownedPetsString;
				
		// Save and withdraw are started one after the other with no dependency between them, and
		// both callbacks only log.
		LegoAPI.Instance.SaveParlourGame(LegoAPI.Instance.loadedGameXml, OnSaveSuccess, OnSaveFail);
		LegoAPI.Instance.WithdrawCurrency(Facades<GameDataFacade>.Instance.GetPetPrice(pet), OnWithdrawSuccess, OnWithdrawFail);
	}
	
	/// *********************************************************************************
	/// Accessory unlocks and awards
	/// *********************************************************************************
	
	public int GetAccessoryPrice(AccessoryItem.EAccessory accessory)
	{
		// Looks up the accessory's statistics child by its EAccessory name and truncates the price
		// to int.
		return (int)_accessories.getChild(accessory.ToString()).getNumber("price");
	}
	
	public void LoadFreestyleAccessories()
	{
		XmlNodeList unlockedAccessories = LegoAPI.Instance.loadedGameXml.GetElementsByTagName("FreestyleAccessories");
		
		if (unlockedAccessories.Count > 0)
		{
			// Enum.Parse throws on a name not in EAccessory. Parsed values are appended without
			// checking what is present, including the six defaults.
			foreach(string s in unlockedAccessories[0].InnerText.Split(new char[] {','}))
			{
				UnityEngine.Debug.Log ("----------------------FreestyleAccessory found: "+s);
				ownedAccessories.Add((AccessoryItem.EAccessory)(int)Enum.Parse (typeof(AccessoryItem.EAccessory), s));
			}
		}
		else
			UnityEngine.Debug.Log ("----------------------No FreestyleAccessories found");	
	}
	
	/// <summary>
	/// Six accessories are owned from the start. The list holds Enum, so Contains compares boxed
	/// EAccessory values.
	/// </summary>
	public List<Enum> ownedAccessories = new List<Enum>()
			{AccessoryItem.EAccessory.A_Bow,
			AccessoryItem.EAccessory.A_Butterflypin,
			AccessoryItem.EAccessory.A_Heartpin,
			AccessoryItem.EAccessory.A_Musicnote,
			AccessoryItem.EAccessory.A_Rosette,
			AccessoryItem.EAccessory.A_Pin};
	
	public bool OwnsAccessory(AccessoryItem.EAccessory accessory)
	{
		// An accessory whose statistics price is 0 counts as owned even if it was never unlocked.
		return ownedAccessories.Contains(accessory) || GetAccessoryPrice(accessory) == 0;
	}
	
	public int numOwnedAccessories
	{
		get
		{
			return ownedAccessories.Count;
		}
	}
	
	private string ownedAccessoriesString
	{
		get{
			string ownedStr = string.Empty;
			// Each stored Enum is cast back to EAccessory. The six defaults keep the
			// trailing-comma removal off an empty string unless the list is emptied elsewhere.
			foreach(AccessoryItem.EAccessory accessory in ownedAccessories)
			{
				ownedStr += accessory.ToString();
				ownedStr += ",";
			}
			
			ownedStr = ownedStr.Remove(ownedStr.Length-1);

			return ownedStr;
		}
	}

	public void UnlockAccessory(AccessoryItem.EAccessory accessory)
	{
		ownedAccessories.Add(accessory);		
		
		Facades<GameDataFacade>.Instance.cash -= Facades<GameDataFacade>.Instance.GetAccessoryPrice(accessory);
		
		if(LegoAPI.Instance.IsSignedIn == false)
            return;
        
		
		UnityEngine.Debug.Log("-------------------Saving accessories: "+ownedAccessoriesString);
		
		XmlElement element;

        // Same create-or-reuse step as for pets, but on the FreestyleAccessories element.
        XmlNodeList petsElement = LegoAPI.Instance.loadedGameXml.GetElementsByTagName("FreestyleAccessories");
        if (petsElement.Count == 0)
        {
			UnityEngine.Debug.Log("---------------------------FreestyleAccessories element does not exist, creating");
            element = LegoAPI.Instance.loadedGameXml.CreateElement("FreestyleAccessories");
            LegoAPI.Instance.loadedGameXml.DocumentElement.AppendChild(element);
        }
        else
        {
            element = (XmlElement)petsElement[0];
        }
		
		element.InnerText = ownedAccessoriesString;
				
		LegoAPI.Instance.SaveParlourGame(LegoAPI.Instance.loadedGameXml, OnSaveSuccess, OnSaveFail);
		LegoAPI.Instance.WithdrawCurrency(Facades<GameDataFacade>.Instance.GetAccessoryPrice(accessory), OnWithdrawSuccess, OnWithdrawFail);
	}

	public int GetPetPositionInSequence(Pet.EPet pet)
	{
		int posInSequence = -1;
		// Scans every entry and keeps the last match, or -1 if the pet is absent. It needs
		// petSequence to be built.
		for(int i=0; i<petSequence.Length; i++)
		{
			if(petSequence[i] == (int)pet)
			{
				posInSequence = i;
			}
		}
		
		return posInSequence;
	}
	
	/// *********************************************************************************
	/// Save and Withdraw
	/// *********************************************************************************
    void OnSaveSuccess()
    {
        UnityEngine.Debug.Log ("----------------------Save Successful");
    }

    void OnSaveFail()
    {
        UnityEngine.Debug.Log ("----------------------Save Failed");
    }

    void OnWithdrawSuccess()
    {
        UnityEngine.Debug.Log ("----------------------Withdraw Successful");
    }

    void OnWithdrawFail()
    {
        UnityEngine.Debug.Log ("----------------------Withdraw Failed");
    }

	public List<Enum> petsAvailable;
	
	/// <summary>
	/// Available Pets holds comma-separated EPet names, and Enum.Parse throws on any name it cannot
	/// match.
	/// </summary>
	public GameDataFacade(Neuron parent,CreationParameters parameters) : base (parent,parameters)
	{
		_pets = getChild("Pet Statistics");
		_accessories = getChild("Accessories Statistics");
		_tasks = getChild("Task Statistics");
		
		Neuron configNeuron = Facades<TorroNorRoot>.Instance.getChild("config");
		string petsAvailableString = configNeuron.getChild("Available Pets").Text;
		
		string[] petsArray = petsAvailableString.Split(new char[] {','});

		petsAvailable = new List<Enum>();
		
		foreach(string s in petsArray) {
			petsAvailable.Add((Pet.EPet)(int)Enum.Parse (typeof(Pet.EPet), s));
		}
		
		// Registering last means the instance is reachable through Facades only after the lookups
		// and parsing succeed.
		Facades<GameDataFacade>.Register(this);
	}
}
