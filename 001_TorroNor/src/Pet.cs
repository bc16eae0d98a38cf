using LUFAPI;
using UnityEngine;

/// <summary>
/// A groomable pet. It swaps textures for dirty or clean states, owns the fur-pop, sparkle,
/// toothpaste and shadow effects, and holds the placed accessory and food.
/// </summary>
public class Pet : MonoBehaviour
{
		public  enum EPet
		{
				Poodle,
				Cat,
				Turtle,
				Squirrel,
				Rabbit,
				Hedgehog,
				Deer,
				Dog,
				None
		}

		/// <summary>
		/// Child object names under "Pets/" in GamesMaker. The order differs from EPet, so these
		/// names cannot be indexed by enum value.
		/// </summary>
		static public string[] pets = new string[]{"Cat", "Poodle", "Turtle", "Squirrel", "Rabbit", "Hedgehog", "Deer", "Dog"};
	
	#region Classes
		public static class PetState {
				public const string DirtyTeeth = "DirtyTeeth";
				public const string CleanTeeth = "CleanTeeth";
				public const string DirtyFur = "DirtyFur";
				public const string CleanFur = "CleanFur";
		}
	#endregion
	
	#region Fields
		public EPet type;
		public SkinnedMeshRenderer model;
		public Texture2D 	dirtyTeeth,
							cleanTeeth,
							dirtyFur,
							cleanFur;
		public MeshCollider meshCollider; // The pet's collider, moved to where the pet is placed
		public Color furColor;
		public AnimationClip furPopAnim;
		public Transform teethSparkleContainer; // The sparkle effect's location container, moved to where the mouth is
		public Transform[] accessoryLocations; // The set places new pet accessories can go
		[HideInInspector] public ParticleSystem teethSparkle;
		[HideInInspector] public float initialToothpasteEmissionRate;
		[HideInInspector] public Transform accessory; // Stores the item currently attached to the pet, so it can be removed when the pet changes
		[HideInInspector] public Transform food;
		private Projector shadow;
		private ParticleSystem furPopSplash; // The little poof that the pet's fur makes when popped
		private ParticleSystem toothpaste;
		private Vector3 mouthOffset; // Stores the position differences between the world pivot root and the location of the pet's mouth, used for determining the spawnpoint for polaroids and anything else that needs to know where the head is
	#endregion
		
	#region Setup and Updates
		private void Start() {
				transform.eulerAngles = Vector3.zero;
				// Fur colour alpha is fixed at 0.7 whatever the inspector sets.
				furColor.a = 0.7f;
				
				// Load the fur splash prefab
				furPopSplash = (Instantiate(Resources.Load("furPopSplash")) as GameObject).GetComponent<ParticleSystem>();
				furPopSplash.transform.parent = transform;
				furPopSplash.transform.localPosition = Vector3.up * 0.3f;
				
				// Load the sparkle prefab and set the emission to stop
				teethSparkle = (Instantiate(Resources.Load("teethSparkle")) as GameObject).GetComponent<ParticleSystem>();
				teethSparkle.transform.parent = teethSparkleContainer;
				teethSparkle.transform.localPosition = Vector3.up * 0.07f;
				teethSparkle.transform.localEulerAngles = Vector3.zero;
				teethSparkle.enableEmission = false;
				
				// Load the toothpaste prefab
				toothpaste = (Instantiate(Resources.Load("toothpaste")) as GameObject).GetComponent<ParticleSystem>();
				toothpaste.transform.parent = teethSparkleContainer;
				toothpaste.transform.localPosition = Vector3.zero;
				toothpaste.transform.localEulerAngles = Vector3.zero;
				initialToothpasteEmissionRate = toothpaste.emissionRate;
				toothpaste.emissionRate = 0;
				
				// Add a shadow
				Transform t = ((GameObject) Instantiate(Resources.Load("Blob Shadow Projector"))).transform;
				t.parent = transform;
				t.localPosition = Vector3.up * 0.7f;
				// Rotating 90° about X points the projector's forward axis straight down, so the
				// blob shadow falls beneath the pet.
				t.localEulerAngles = Vector3.right * 90 + Vector3.up * 90;
				shadow = t.GetComponent<Projector>();
		
				// Start pet idling
				animation["Eat_Food_Loop"].wrapMode = WrapMode.Loop;
				animation.Play("Active");
				
				// Calculate how far away the mouth is
				mouthOffset = teethSparkleContainer.transform.position - transform.position;
		
				// Dog has a different enough offset to need a little more boost at the start
				if (type == EPet.Dog) {
						mouthOffset.y = 1f;
				}
				mouthOffset.x = 0;
		
				// Pets start hidden until one is selected.
				visible = false;
		}
	
		public Vector3 polaroidCamPos {
				get {
						// Camera sits 3 units beyond the mouth and 0.2 above it. For example, a
						// mouth offset of (0, 1, 0.5) gives 3.5 forward and 1.2 up.
						return transform.position + transform.forward * (mouthOffset.z + 3) + transform.up * (mouthOffset.y + 0.2f);
				}
		}
		
		public void UpdateCollisionPos() {
				transformForCollision = transform;
		}
		
		public Transform transformForCollision {
				get {
						return meshCollider.transform;
				}
				set {
						meshCollider.transform.position = value.position;
						meshCollider.transform.rotation = value.rotation;
				}
		}
		
		public bool visible {
				get {
						return model.enabled;
				}
				set {
						model.enabled = value;
						meshCollider.enabled = value;
						if (accessory)
								accessory.GetComponentInChildren<MeshRenderer>().enabled = value;
						shadow.enabled = value;
				}
		}
		
		public void Reset() {
				animation.Play("Active");
				furLength = 0;
				// Writes the shared material, so every renderer using it shows the same texture.
				model.sharedMaterial.mainTexture = dirtyFur;
				FurRenderTexture frt;
				// Turtles skip clearing fur cutaways.
				if (type != EPet.Turtle && FurRenderTexture.Instance != null && FurRenderTexture.Instance.TryGetValue(type, out frt)) {
						frt.ClearCutaways();
				}
				if (accessory) {
						Destroy(accessory.gameObject);
						accessory = null;
				}
				if (food) {
						Destroy(food.gameObject);
						food = null;
				}
		}
	#endregion
	
	#region Utility
		public void ChangeState(string state) {
			switch (state)
			{
				case PetState.DirtyTeeth:
						model.sharedMaterial.mainTexture = dirtyTeeth;
						break;
				case PetState.CleanTeeth:
						model.sharedMaterial.mainTexture = cleanTeeth;
						break;
				case PetState.DirtyFur:
						model.sharedMaterial.mainTexture = dirtyFur;
						break;
				case PetState.CleanFur:
						model.sharedMaterial.mainTexture = cleanFur;
						break;
				default:
			 			break;
			}
		}
		
		public void FurPopSplash() {
				Facades<AudioFacade>.Instance.PlaySound("fur_pop", 1f);
				furPopSplash.Emit(250);
		}
		
		public float toothpasteEmissionRate {
			get { return toothpaste.emissionRate; }
			set {
				// The value is a multiplier of the prefab's original rate. Emission is switched
				// off whenever the result is zero or less.
				toothpaste.emissionRate = value * initialToothpasteEmissionRate;
				toothpaste.enableEmission = toothpaste.emissionRate > 0;
			}
		}
		
		public float furLength {
			// Uses renderer.material, which gives a per-renderer instance, unlike the shared
			// material used for textures.
			get { return model.renderer.material.GetFloat("_FurLength"); }
			set { model.renderer.material.SetFloat("_FurLength", value); }
		}
		
		public static EPet StringToEPet(string name) {
				// Enum.Parse throws on a name that is not an EPet member.
				return (EPet) System.Enum.Parse(typeof(EPet), name);
		}
	#endregion
}
