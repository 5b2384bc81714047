/*
 * ScriptableObject asset loaded once from Resources and reached through Instance. It holds
 * scene-wide meshes, materials, sounds, colours and character data, plus helpers that hand them
 * out. Materials and textures for flat colours are built on first request and cached under a
 * packed RGBA key. Cutout variants are cached per source material, so one SetCuttoutTexture call
 * can update all of them. After Unity deserializes the asset, the characters array is regrouped by
 * rarity. Mixer volumes are derived from Inventory settings, debug options and the game's pause
 * state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

[CreateAssetMenu(menuName ="Create GlobalReferences")]
[Serializable]
public class GlobalReferences : ScriptableObject, ISerializationCallbackReceiver
{
	public GameObject onesieUpsellPrefab;
	public float tabletFovScale;
	public float tabletUIScale;
	public Material subtractColourMaterial;
	//audio
	public AudioClip buttonDownSound;
	public AudioClip buttonUpSound;
	public AudioClip buttonPressedSound;
	public AudioClip tntBuzz;
	public AudioClip rewindSound;
	public AudioClip reviveCountDownSound;
	public AudioClip uiCameraWooshLeft;
	public AudioClip uiCameraWooshRight;
	//UI Shapes
	public Sprite UIStateReleased;
	public Sprite UIStatePressed;
	public Sprite UIStateDisabled;

	public Mesh UIButtonLeft;
	public Mesh UIButtonMiddle;
	public Mesh UIButtonRight;
	public Mesh UIButtonBorderLeft;
	public Mesh UIButtonBorderMiddle;
	public Mesh UIButtonBorderRight;
	public Mesh UIButtonPlayIcon;
	public Mesh UIButtonShopIcon;
	public Mesh UIButtonAchievementIcon;
	public Mesh UIButtonPickMalesIcon;
	public Mesh UIButtonPickFemalesIcon;

	// BiPed Assets
	public Mesh CoinMesh;
	public Material CoinMaterial;
	public Material CoinFlybackMaterial;
	public Mesh CoinBagMesh;
	public Mesh CoffeeMesh;
	public GameObject CoffeeCollectParticle;
	public GameObject ExplosionParticle;
	// World Objects
	public Mesh PavementMesh;
	public Mesh CubeMesh;
	public Mesh FootStepEffectMesh;
	public Color FootStepEffectColour = Color.red;
	public GameObject stretchFootFeedback;
	public GameObject crackStepRingEffect;
	// Layer Level Materials
	public Material defaultMaterial;
	public Material defaultWorldMaterial;
	public Material defaultWorldMaterialVertexColoured;
	public Shader centerCutoutShader;
	public Material levelMaterial;
	public Material levelMaterial_WindowReflection;
	public Material characterMaterial;
	public Material lockedCharacterMaterial;
	public Material purchaseFlashCharacterMaterial;
	public Material flybackCharacterMaterial;
	public Material headTilingIconMaterial;
	public Material bodyTilingIconMaterial;
	public Material legsTilingIconMaterial;
	public Mesh headIconMesh;
	public Mesh bodyIconMesh;
	public Mesh legsIconMesh;
	public Material skyboxMaterial;
	public Material cuttoutCircleMaskMaterial;
	public Texture cuttoutCircleMask;
	public BiPed defaultBiPedPrefab;
	public Character maleCharacter;
	public Character femaleCharacter;
	public PhysicMaterial carPhysicsMaterial;
	public Color defaultButtonColour;
	public Color defaultButtonBorderColour;
	public Color disabledButtonColour;
	public Color disabledButtonBorderColour;
	public Color flashingButtonBorderColor = Color.yellow;
	public Color coinCounterTextInsideColor;
	public Color coinCounterTextOutsideColor;
	public Color defaultTextOutline;

	public AudioMixer masterMixer;
	public AudioMixerGroup sfxMixerGroup;
	public AudioMixerGroup musicMixer;

	public CharacterProperties[] characters;
	/// <summary>
	/// Rebuilt from characters by RestoreCharactersRarities on every deserialization, with one
	/// entry per distinct rarity value.
	/// </summary>
	private List<CharacterRarityCollection> characterRarityCollections = new List<CharacterRarityCollection>();
	public int firstCharacterWithUnfinalizedIAP;

	public Texture blankTexture;
	public Texture ditherTexture;


	/// <summary>
	/// Keyed by the packed Color32 value built in GetMaterialForColor. Entries are never removed,
	/// so each distinct colour keeps one material for as long as the asset lives.
	/// </summary>
	public Dictionary<int, Material> materialColors = new Dictionary<int, Material>();
	public Dictionary<int, Texture> textureColors = new Dictionary<int, Texture>();
	/// <summary>
	/// Pairs of source material and cutout copy, searched linearly by reference in
	/// GetCuttoutVersionOfMaterial.
	/// </summary>
	private List<CuttoutMaterial> cuttoutMaterials = new List<CuttoutMaterial>();
	public string[] maleCostumes;
	public string[] femaleCostumes;

	public string[] femaleNamePrefixes;
	public string[] maleNamePrefixes;
	public string[] nameSuffixes;

	/// <summary>
	/// The asset must be named GlobalReferences and sit in a Resources folder. If loading yields
	/// null, the field stays null and the next access tries to load again.
	/// </summary>
	public static GlobalReferences Instance 
	{
		get 
		{
			if(__instance == null)
			{
				__instance = (GlobalReferences)Resources.Load("GlobalReferences");
			}
			return __instance;
		}
	}
	private static GlobalReferences __instance = null;

	public static Material GetDefaultMaterialForLayer(int layer)
	{
		// Only the World, Ground and UI_World3D layers get the world material; every other layer
		// falls back to defaultMaterial.
		if(layer == (int)Layers.World || layer == (int)Layers.Ground || layer == (int)Layers.UI_World3D)
		{
			return Instance.defaultWorldMaterial;
		}
		return Instance.defaultMaterial;
	}

	public static Material GetDefaultFontMaterialForLayer(int layer)
	{
		// Same layer split as GetDefaultMaterialForLayer: world layers get the font's Flyback
		// shared material, all others its plain shared material.
		if(layer == (int)Layers.World || layer == (int)Layers.Ground || layer == (int)Layers.UI_World3D)
		{
			return PCFFont.Instance.sharedMaterial_Flyback;
		}
		return PCFFont.Instance.sharedMaterial;
	}

	public Material GetMaterialForColor(Color color)
	{
		// Converting to Color32 reduces each channel to 8 bits, so Colors that land on the same
		// 8-bit values share one cached material.
		Color32 color32 = color;
		Material material = null;
		// Red fills bits 0-7, green 8-15, blue 16-23 and alpha 24-31. For example, opaque red
		// (255,0,0,255) packs to 0xFF0000FF, which is negative as an int but still unique.
		int key = color32.r | color32.g << 8 | color32.b << 16 | color32.a << 24;
		if(materialColors.TryGetValue(key, out material) == false)
		{
			// The copy takes over the vertex-coloured world material's settings; only its main
			// colour differs.
			material = new Material(defaultWorldMaterialVertexColoured);
			material.color = color;

			materialColors.Add(key, material);
		}
		return material;
	}

	public Texture GetTextureForColor(Color color)
	{
		Color32 color32 = color;
		Texture texture = null;
		int key = color32.r | color32.g << 8 | color32.b << 16 | color32.a << 24;
		if(textureColors.TryGetValue(key, out texture) == false)
		{
			// An 8x8 ARGB32 texture without mipmaps is filled pixel by pixel. Apply is what
			// uploads the pixels, so without it the texture would not show the colour.
			Texture2D texture2d = new Texture2D(8,8,TextureFormat.ARGB32, false);
			for(int i=0;i<texture2d.height;i++)
			{
				for(int j=0;j<texture2d.width;j++)
				{
					texture2d.SetPixel(j,i,color32);
				}
			}
			texture2d.Apply();
			texture = texture2d;
			textureColors.Add(key, texture);
		}
		return texture;
	}

	public string GetFirstName(byte firstNameIndex)
	{
		// The low bit picks the list and the remaining bits the index. For example, 5 is odd,
		// giving femaleNamePrefixes[2], and 4 gives maleNamePrefixes[2]. An index past the array
		// throws IndexOutOfRangeException.
		bool female = (firstNameIndex & 1) != 0;
		if(female)
		{
			return femaleNamePrefixes[firstNameIndex / 2];
		}
		else
		{
			return maleNamePrefixes[firstNameIndex / 2];
		}
	}

	public string GetLastName(byte lastNameIndex)
	{
		// Suffixes are one shared list, indexed directly with no gender bit.
		return nameSuffixes[lastNameIndex];
	}

	/// <summary>
	/// Last audible music level, used to restore music after muting. A value of -80 dB is treated
	/// as muted.
	/// </summary>
	private float originalMusicVol = 0;
	public void UpdateMixerVolumes(bool forceNoSounds, bool forceNoMusic)
	{
		float currentMusicVol = 0;
		// Only levels above -80 are remembered, so reading while muted keeps the earlier audible
		// level; it stays 0 if music was never audible.
		masterMixer.GetFloat("MusicVol", out currentMusicVol);
		if(currentMusicVol > -80)
		{
			originalMusicVol = currentMusicVol;
		}

		// Music plays only when neither force flag is set, the saved music setting is on and debug
		// options allow music.
		bool wantsMusic = !forceNoMusic && !forceNoSounds && Inventory.Instance.MusicVolume.Bool && DebugOptions.AllowMusic;
		masterMixer.SetFloat("MusicVol", wantsMusic ? originalMusicVol : -80);
		// Sound effects are either 0 dB or -80 dB, and are also silenced while the game is paused.
		// This needs Inventory.Instance and Game.Instance to be available.
		masterMixer.SetFloat("SFXVol", !forceNoSounds && Inventory.Instance.SFXVolume.Bool && !Game.Instance.IsPaused ? 0 : -80);
	}

	public Material GetTilingMaterialForSliceType(int type)
	{
		// The int is cast to CharacterSlice.Type; any value other than Legs, Body or Head returns
		// null, as in GetIconMeshForSliceType.
		switch((CharacterSlice.Type)type)
		{
		case CharacterSlice.Type.Legs:
			return legsTilingIconMaterial;
		case CharacterSlice.Type.Body:
			return bodyTilingIconMaterial;
		case CharacterSlice.Type.Head:
			return headTilingIconMaterial;
		default:
			return null;
		}
	}
	public Mesh GetIconMeshForSliceType(int type)
	{
		switch((CharacterSlice.Type)type)
		{
		case CharacterSlice.Type.Legs:
			return legsIconMesh;
		case CharacterSlice.Type.Body:
			return bodyIconMesh;
		case CharacterSlice.Type.Head:
			return headIconMesh;
		default:
			return null;
		}
	}

	/// <summary>
	/// Returns the cached copy for this exact material reference. On a miss it builds a material on
	/// centerCutoutShader, copies the source's property values, adds the dither texture and caches
	/// the pair.
	/// </summary>
	public Material GetCuttoutVersionOfMaterial(Material material)
	{
		for(int i=0;i<cuttoutMaterials.Count;i++)
		{
			if(cuttoutMaterials[i].originalMaterial == material)
			{
				return cuttoutMaterials[i].newMaterial;
			}
		}
		CuttoutMaterial cm = new CuttoutMaterial();
		cm.newMaterial = new Material(centerCutoutShader);
		cm.newMaterial.CopyPropertiesFromMaterial(material);
		cm.originalMaterial = material;
		// The cutout mask is not set here; a new material gets it only on the next
		// SetCuttoutTexture call.
		cm.newMaterial.SetTexture("_DitherTex", ditherTexture);
		cuttoutMaterials.Add(cm);
		return cm.newMaterial;
	}

	public void SetCuttoutTexture(Texture texture)
	{
		// Affects only cutout materials created so far.
		for(int i=0;i<cuttoutMaterials.Count;i++)
		{
			cuttoutMaterials[i].newMaterial.SetTexture("_CuttoutMask", texture);
		}
	}

	public void OnBeforeSerialize()
	{
		
	}

	public void RestoreCharactersRarities()
	{
		// Clearing first keeps repeated deserializations from adding each character twice.
		characterRarityCollections.Clear();
		for(int i=0;i<characters.Length;i++)
		{
			CharacterProperties cp = characters[i];
			// Null slots are skipped but still use up an index, so characterIndex always equals
			// the array position.
			if(cp != null)
			{
				cp.characterIndex = i;
				var rc = GetCharacterRarityCollection(cp.rarity);
				rc.list.Add(cp);
			}
		}
	}
	/// <summary>
	/// Never returns null: an unknown rarity gets a new empty group, which stays in the list, so
	/// queries alone can add groups.
	/// </summary>
	public CharacterRarityCollection GetCharacterRarityCollection(int rarity)
	{
		for(int i=0;i<characterRarityCollections.Count;i++)
		{
			if(characterRarityCollections[i].rarity == rarity)
			{
				return characterRarityCollections[i];
			}
		}
		CharacterRarityCollection c = new CharacterRarityCollection();
		c.rarity = rarity;
		characterRarityCollections.Add(c);
		return c;
	}


	public void Awake()
	{
	}

	private static bool hasSetupMixerChain;

	/// <summary>
	/// Unity calls this after loading the asset, so rarity groups and character indices are rebuilt
	/// each time it is deserialized.
	/// </summary>
	public void OnAfterDeserialize()
	{
		RestoreCharactersRarities();
	}

	class CuttoutMaterial
	{
		public Material newMaterial;
		public Material originalMaterial;
	}
}
