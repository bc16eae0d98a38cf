/*
 * Stages the parlour scene by moving the selected pet, the three girl characters, the game's item
 * and its particles onto locator transforms found by path under this object, and starts menu
 * audio. PlacePet reads the pet stored by SelectPet, so SelectPet has to run first. Most locators
 * are tried first as a path with " [petName]" appended and then as the bare path. The last
 * placement is published through static properties shared by every instance, and Instance points
 * at whichever instance ran Start most recently.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LUFAPI;

public class GamesMaker : MonoBehaviour
{
		public static GamesMaker Instance = null;
	
		/// <summary>
		/// The girls are found by scene object name, so objects named Customer, Assistant and
		/// PCWorker must exist by now; the intro sound follows after 2 s and the music after 3 s.
		/// </summary>
		private void Start() {
				Instance = this;
				girl_customer = GameObject.Find("Customer").transform;
				girl_assistant = GameObject.Find("Assistant").transform;
				girl_worker = GameObject.Find("PCWorker").transform;
				PositionGirls("Start");
				Invoke("PlayIntroSound", 2f);
				Invoke("StartMusic", 3f);
				Facades<AudioFacade>.Instance.RegisterTick();
		}
	
	#region LUF Calls
	
		/// <summary>
		/// args[0] is the game name used in every locator path and args[1] the state passed to
		/// ChangeState; three entries are read. The item from the previous call is hidden before a
		/// new one is looked up.
		/// </summary>
		private void PlacePet(string[] args) {
				string game = args[0];
				string state = args[1];
				string food = args[2];
				if (_item != null) _item.Hide();
				if (_accessoryItem != null) _accessoryItem = null;
				if (_accessoryItems != null) _accessoryItems.Hide();
				_currentPetTransform = null;
				if (_pet == null) {
						Debug.LogError("Cannot place pet, none selected");
						return;
				}
				_currentPet = _pet;
				// For game "Start" and pet "Cat" this looks for Spawns/Lookat/Start [Cat]; a miss
				// leaves currentLookat null.
				_currentLookat = transform.Find(string.Format("Spawns/Lookat/{0} [{1}]", game, _pet.name));
				Transform loc = GetPetSpawn(_pet, game);
				_currentPetTransform = loc;
				PositionPet(_pet, game);
				_pet.ChangeState(state);
				string parlourItemlocatorPath = string.Format("Spawns/Items/{0}", game);
				string parlourItemlocatorPathPet = string.Format("{0} [{1}]", parlourItemlocatorPath, _pet.name);
				// Pet-specific first, e.g. Spawns/Items/Start [Cat], then Spawns/Items/Start for
				// any pet.
				loc = transform.Find(parlourItemlocatorPathPet);
				if (loc == null) {
						loc = transform.Find(parlourItemlocatorPath);
				}
				if (loc != null) {
						_item = loc.gameObject.GetComponent<ItemSpawner>();
						if (_item == null) {
								Debug.LogError("Found " + loc.name + " but it does not have an ItemSpawner script");
								// Returning here skips PositionGirls, so the girls stay where they
								// were.
								return;
						}
						_item.Show();
						_currentParlourItem = _item.parlourItem;
						string particlesPath = string.Format("Particles/Particles_{0}", game);
						string particlesPathPet = string.Format("{0}_{1}", particlesPath, _pet.name);
						// Particle paths join with underscores instead:
						// Particles/Particles_Start_Cat, then Particles/Particles_Start.
						loc = transform.Find(particlesPathPet);
						if (loc == null) {
								loc = transform.Find(particlesPath);
						}
						if (loc != null) {
								// ParlourItem stores this system's emission rate on assignment and
								// zeroes it; its Update then scales it.
								_item.parlourItem.particles = loc.GetComponent<ParticleSystem>();
								if (_item.parlourItem.particles != null) {
										_item.parlourItem.particles.gameObject.SetActiveRecursively(true);
								}
								else {
										Debug.Log("No particles system found on " + loc.name);
								}
						}
						else {
								Debug.LogWarning("Could not find '" + particlesPath + "' or '" + particlesPathPet + "'");
								_item.parlourItem.particles = null;
						}
				}
				PositionGirls(game);
		}
	
		/// <summary>
		/// Each girl moves only if her own locator exists; a missing one leaves her in place.
		/// </summary>
		public void PositionGirls(string game) {
				Transform spawner = transform.Find(string.Format("Spawns/Girls/{0} [Customer]", game));
				if ((bool)spawner) {
						girl_customer.position = spawner.position;
						girl_customer.eulerAngles = spawner.eulerAngles;
				}
				spawner = transform.Find(string.Format("Spawns/Girls/{0} [Worker]", game));
				if ((bool)spawner) {
						girl_worker.position = spawner.position;
						girl_worker.eulerAngles = spawner.eulerAngles;
				}
				spawner = transform.Find(string.Format("Spawns/Girls/{0} [Assistant]", game));
				if ((bool)spawner) {
						girl_assistant.position = spawner.position;
						girl_assistant.eulerAngles = spawner.eulerAngles;
				}
		}
	
		/// <summary>
		/// args[0] must name a child of Pets. Every pet named in Pet.pets is hidden before the
		/// chosen one is reset, shown and moved to its "Start" locator.
		/// </summary>
		public void SelectPet(string[] args) {
				string pet = args[0];
				Debug.Log("Looking for " + pet);
				Transform p = transform.Find(string.Format("Pets/{0}", pet));
				if (p == null) {
						Debug.LogError("Could not find pet " + pet);
						return;
				}
				// Setting the static too makes currentPet reflect this choice before PlacePet
				// runs.
				_pet = _currentPet = p.gameObject.GetComponent<Pet>();
				if (_pet == null) {
						Debug.LogError("Object named '" + pet + "' found, but had no Pet script");
						return;
				}
				foreach (string name in Pet.pets) {
						getPet(name).visible = false;
				}
				_pet.Reset();
				_pet.visible = true;
				PositionPet(_pet, "Start");
				GameObject.Find("Customer").GetComponent<Girl>().SetAvatar("Random");
				Debug.Log("Selected " + _pet.name + "!");
		}
	
		/// <summary>
		/// A missing locator leaves the pet untouched; otherwise its collider follows and the photo
		/// camera is re-aimed.
		/// </summary>
		public void PositionPet(Pet pet, string game) {
				Transform loc = GetPetSpawn(pet, game);
				if (!(bool)loc) return;
				pet.transform.position = loc.position;
				pet.transform.rotation = loc.rotation;
				pet.UpdateCollisionPos();
				UpdatePolaroidCamPos();
		}
	
		private Transform GetPetSpawn(Pet pet, string game) {
				Transform loc;
				// "Complete" places pets by sequence index, e.g. the pet at index 2 goes to
				// Spawns/Pets/Complete [2].
				if (game == "Complete") {
						loc = transform.Find(string.Format("Spawns/Pets/Complete [{0}]", Facades<GameDataFacade>.Instance.GetPetPositionInSequence(pet.type)));
				}
				else {
						loc = transform.Find(string.Format("Spawns/Pets/{0} [{1}]", game, pet.name));
						if (loc == null)
								loc = transform.Find(string.Format("Spawns/Pets/{0}", game));
				}
				if (loc == null) {
						Debug.LogWarning("Could not find a locator for " + game);
				}
				return loc;
		}
	
		public void PositionPets(string game) {
				foreach (int type in Facades<GameDataFacade>.Instance.petSequence) {
						getPet((Pet.EPet)type).visible = true;
						PositionPet(getPet((Pet.EPet)type), game);
				}
		}
		
		/// <summary>
		/// The enum overload uses the member name, so EPet.Cat finds Pets/Cat.
		/// </summary>
		private Pet getPet(Pet.EPet pet) {
				return transform.Find(string.Format("Pets/{0}", pet.ToString())).GetComponent<Pet>();
		}
		private Pet getPet(string pet) {
				return transform.Find(string.Format("Pets/{0}", pet)).GetComponent<Pet>();
		}
		
		public void SetGirlAnimation(Transform _girl, string anim) {
				Girl girl = _girl.GetComponent<Girl>();
				// "start" is replaced by the Girl's own startAnim clip; each state then gets a
				// random phase from 0 to 1 and speed from 0.9 to 1.1.
				girl.animation.Play(anim == "start" ? girl.GetComponent<Girl>().startAnim.name : anim);
				foreach (AnimationState aState in girl.animation) {
						aState.normalizedTime = Random.value;
						aState.speed = Random.Range(0.9f, 1.1f);
				}
		}
	
	#endregion
	
	#region Misc
		/// <summary>
		/// With the camera or current pet missing, a coroutine polls for them; otherwise the camera
		/// goes to polaroidCamPos and turns 180 degrees about Y to face the pet.
		/// </summary>
		private void UpdatePolaroidCamPos() {
				if (!petPolaroidCam || !currentPet) {
						StartCoroutine(WaitForPolaroidCam());
				}
				else {
						petPolaroidCam.position = currentPet.polaroidCamPos;
						petPolaroidCam.eulerAngles = currentPet.transform.eulerAngles + Vector3.up * 180f;
				}
		}
		/// <summary>
		/// Checks at the end of each frame for "Pet Photo Camera" and a current pet, then calls
		/// UpdatePolaroidCamPos again, which now takes the placing branch.
		/// </summary>
		private IEnumerator WaitForPolaroidCam() {
				GameObject cam;
				do {
						cam = GameObject.Find("Pet Photo Camera");
						yield return new WaitForEndOfFrame();
				} while(!cam || !currentPet);
				petPolaroidCam = cam.transform;
				UpdatePolaroidCamPos();
		}
	
		[HideInInspector] public Transform girl_customer = null;
		[HideInInspector] public Transform girl_worker = null;
		[HideInInspector] public Transform girl_assistant = null;
		public Transform petStartSpawn;
		[HideInInspector] public Pet _pet = null;
		private ItemSpawner _item;
		private ItemSpawner _accessoryItem;
		private AccessoryItemsSpawner _accessoryItems;
		private FoodItemsSpawner _foodItems;
		private ItemLocator _foodLocator;
		/// <summary>
		/// PlacePet and SelectPet write these; other classes read them through the static
		/// properties below.
		/// </summary>
		private static ParlourItem _currentParlourItem;
		private static Transform _currentLookat;
		private static Pet _currentPet;
		private static Transform _currentPetTransform;
		private static AccessoryItem _currentAccessoryItem;
		private static Accessories _currentAccessories;
		private static FoodItem _currentFoodItem;
		private static FoodItems _currentFoodItems;
		private static ItemLocator _currentFoodLocator;
		public static ParlourItem currentParlourItem { get { return _currentParlourItem; } }
		public static Transform currentLookat { get { return _currentLookat; } }
		public static Pet currentPet { get { return _currentPet; } }
		public static Transform currentPetTransform { get { return _currentPetTransform; } }
		public static AccessoryItem currentAccessoryItem { get { return _currentAccessoryItem; } set { _currentAccessoryItem = value; } }
		public static Accessories currentAccessories { get { return _currentAccessories; } }
		public static FoodItem currentFoodItem { get { return _currentFoodItem; } set { _currentFoodItem = value; } }
		public static FoodItems currentFoodItems { get { return _currentFoodItems; } }
		public static ItemLocator currentFoodLocator { get { return _currentFoodLocator; } }
	
	#endregion
	
	#region Audio Code
	
	private Transform petPolaroidCam;
	
	/// <summary>
	/// Called through Invoke by name in Start, as is StartMusic, so both names must match those
	/// strings.
	/// </summary>
	private void PlayIntroSound()
	{
	    Facades<AudioFacade>.Instance.PlaySound("game_start", 1f);
	}
	
	private void StartMusic()
	{
	    Facades<AudioFacade>.Instance.StartMusic("music_menu", 0.1f, 1f);
	}
	
	#endregion
}
