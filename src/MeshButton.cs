/*
 * Draws a button from meshes with Graphics.DrawMesh every LateUpdate. It is sized from its
 * RectTransform and coloured from its own fields or from global defaults. Pointer handlers and an
 * optional key track press state. OnPressed invokes onClick and may flip a linked inventory item
 * between 0 and 1. LateUpdate turns the press state into an animated depth, press and release
 * sounds and colour inversion, and pushes the content colour to child font and mesh renderers.
 * Interactable controls input and the disabled look, while isDisabled, which is also true when the
 * linked item is 0, only changes colours.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
public class MeshButton : UIBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	public bool interactable = true;
	public Button.ButtonClickedEvent onClick;
	public Mesh icon;
	public bool recieveShadows = true;
	public bool castShadowOnWorld = false;
	private MaterialPropertyBlock mainPropertyBlock;
	private MaterialPropertyBlock borderPropertyBlock;
	private MaterialPropertyBlock contentPropertyBlock;
	public Texture scrollingTexture;
	public Texture scrollingTextureInverted;
	public Button alternateHitButton;
	public Button[] alternateHitButtons = new Button[0];
	public float collisionBorder = 0.25f;
	public float zScale = 1f;

	public Color mainColor;
	public Color borderColor;
	public FontRenderer[] fontRenderers;
	public MeshRenderer[] meshRenderers;

	public string toggleInventoryItem;
	InventoryItem _inventoryItemToToggle;
	/// <summary>
	/// Looks the item up by name on demand and caches it. The setter keeps the cache and the name
	/// in step, and an empty name means no item.
	/// </summary>
	public InventoryItem inventoryItemToToggle
	{
		get
		{
			// compare the names to check if the inventory item was changed in the inspector!
			if(_inventoryItemToToggle != null && _inventoryItemToToggle.name != toggleInventoryItem)
				_inventoryItemToToggle = null;

			if(_inventoryItemToToggle == null && toggleInventoryItem.IsNotNullOrEmpty())
				_inventoryItemToToggle = Inventory.Instance.GetItem(toggleInventoryItem);
				
			return _inventoryItemToToggle;
		}
		set
		{
			if(value == null)
			{
				_inventoryItemToToggle = null;
				toggleInventoryItem = string.Empty;
			}
			else
			{
				_inventoryItemToToggle = value;
				toggleInventoryItem = value.name;
			}
		}
	}

	public RectTransform innerTransform;
	public RectTransform disabledInnerTransform;
	bool _isDisabled;
	public bool isDisabled
	{
		get
		{
			// A linked item with value 0 reports disabled whatever the stored flag says.
			if(inventoryItemToToggle != null && inventoryItemToToggle.Value == 0)
				return true;
				
			return _isDisabled;
		}
		set
		{
			_isDisabled = value;
		}
	}

	public bool flashInvertColours;
	public bool invertColours;
	public KeyCode respondToKey;
	public float iconDistanceFromEdge;

	#region Button Triggering stuffs
	
	public virtual void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
			return;
		
		OnPressed();
	}
	
	public static ColorBlock defaultColorBlock = new ColorBlock()
	{
		colorMultiplier = 1f,
		disabledColor = Color.white * 0f,
		fadeDuration = 0f,
		highlightedColor = Color.white * 0.5f,
		normalColor = Color.white * 0.75f,
		pressedColor = Color.white,
	};
	float timeSincePressed = 1f;

	/// <summary>
	/// Static, so it is shared by every button. The first button to see a key press in a frame
	/// stamps the time, and all the others ignore keys for 0.1 s.
	/// </summary>
	static float lastRespondedToKeyAtTime = -100;
	public void OnPressed()
	{ 
		if (interactable)
		{
			timeSincePressed = 0;
			onClick.Invoke();

			if(inventoryItemToToggle != null)
				inventoryItemToToggle.Value = (inventoryItemToToggle.Value == 0) ? 1 : 0;
		}
	}
	
	bool isPointerDown;
	public virtual void OnPointerDown(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
			return;
		
		if (interactable)
			isPointerDown = true;
	}
	
	public virtual void OnPointerUp(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
			return;
		
		isPointerDown = false;
	}
	
	bool isPointerInside;
	public virtual void OnPointerEnter(PointerEventData eventData)
	{
		isPointerInside = true;
	}
	
	public virtual void OnPointerExit(PointerEventData eventData)
	{
		isPointerInside = false;
	}
	
	#endregion
	
	
	protected override void Start()
	{
		base.Start();
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		pressedAmount = 0f;
		timeSincePressed = 1f;
	}
	
	/// <summary>
	/// Uses the world material on the UI_World3D and World layers. On UI_World3D, when both shadow
	/// flags are set, a second shadow-only copy is drawn on the UI layer.
	/// </summary>
	static void DrawMesh(int layer, bool castShadow, bool castShadowOnWorld, Mesh mesh, Matrix4x4 mtx, MaterialPropertyBlock properties, bool recieveShadows)
	{
		Material material = GlobalReferences.Instance.defaultMaterial;
		
		if (layer == Layers.UI_World3D.Index || layer == Layers.World.Index)
			material = GlobalReferences.Instance.defaultWorldMaterial;
		
		Graphics.DrawMesh(mesh, mtx, material, layer, null, 0, properties, castShadow, recieveShadows);
		
		if (layer == (int)Layers.UI_World3D && castShadow && castShadowOnWorld)
		{
			Graphics.DrawMesh(mesh, mtx, material, (int)Layers.UI, null, 0, properties, UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly, false);
		}
	}
	
	

	public bool isPressed
	{
		get
		{
			return isPointerDown && isPointerInside;
		}
	}
	
	float pressedAmount = 0f;
	void LateUpdate()
	{
		var globalRefs = GlobalReferences.Instance;
		
		// Sampled before the timer advances, so the sound branches below fire only on the frame
		// the pressed state changes.
		bool wasPressed = timeSincePressed < 0.1f;
		
		timeSincePressed += Game.unscaledDeltaTime;
		
		if(isPressed)
			timeSincePressed = 0f;
		
		bool wasDisabled = !interactable;
		
		if (interactable)
		{
			if (Game.unscaledTime - lastRespondedToKeyAtTime > 0.1f && Input.GetKeyDown(respondToKey))
			{
				lastRespondedToKeyAtTime = Game.unscaledTime;
				OnPressed();
			}
		}
		
		// Holding the button resets the timer every frame, so the pressed look lasts until 0.1 s
		// after release. At a rate of 20 per second, pressedAmount goes from 0 to 1 in 0.05 s.
		if (timeSincePressed < 0.1f)
		{
			pressedAmount = Mathf.MoveTowards(pressedAmount, 1f, Game.unscaledDeltaTime * 20f);
			
			if (!wasPressed)
			{
				MainCamera.PlaySound(globalRefs.buttonDownSound, AudioMixerType.UI, 0.5f);
			}
		}
		else
		{
			pressedAmount = Mathf.MoveTowards(pressedAmount, 0f, Game.unscaledDeltaTime * 20f);
			if (wasPressed)
			{
				MainCamera.PlaySound(globalRefs.buttonUpSound, AudioMixerType.UI, 0.5f);
			}
		}
		
		
		const float kScrollSpeed = 0.25f;
		
		float scrollSpeed = kScrollSpeed;
		// A disabled button without a scrolling texture is drawn fully pressed. With a scrolling
		// texture, the texture just stops scrolling.
		if (wasDisabled)
		{
			// check if disabled button has a scrolling texture or it will not draw anything =[
			if (scrollingTexture != null)
				scrollSpeed = 0f;
			else
			{
				pressedAmount = 1f;
				timeSincePressed = 1f;
				wasPressed = true;
			}
			
		}
		Rect rect = GetComponent<RectTransform>().rect;
		
		const float borderUvScale = 2.5f;
		
		// Example: a 10 by 3 rect with border 0.25 gives size_y 1 and size_x 10 − 0.5 − 1.5 = 8.
		// Caps of size 1 then sit at x ±4, either side of the middle section.
		float size_y = (rect.size.y - collisionBorder * 2f) / borderUvScale;
		float size_x = rect.size.x - collisionBorder * 2f - 1.5f * size_y;
		
		Color mainColor = this.mainColor;
		Color borderColor = this.borderColor;
		
		// Black in RGB, whatever its alpha, means the colour is unset and picks the global default
		// for the current disabled state.
		if (mainColor.r == 0 && mainColor.g == 0 && mainColor.b == 0)
			mainColor = (isDisabled) ? globalRefs.disabledButtonColour : globalRefs.defaultButtonColour;
		
		if (borderColor.r == 0 && borderColor.g == 0 && borderColor.b == 0)
			borderColor = (isDisabled) ? globalRefs.disabledButtonBorderColour : globalRefs.defaultButtonBorderColour;
		
		// Content takes the border colour before a disabled button's border is replaced by the
		// default border colour.
		Color contentColor = borderColor;
		
		if(isDisabled)
			borderColor = globalRefs.defaultButtonBorderColour;
		
		// Flashing inverts during the second half of every second. Pressing also inverts, except
		// for a disabled button with no scrolling texture.
		bool doInverting = flashInvertColours && (Game.unscaledTime % 1f) >= 0.5f && !wasDisabled;
		
		if (invertColours)
			doInverting = true;
		
		if (scrollingTexture == null && wasDisabled)
		{
			doInverting = false;
			borderColor = UnityEngine.Color.Lerp(borderColor, mainColor, 0.5f);
			contentColor = borderColor;
		}
		else if (pressedAmount > 0)
		{
			doInverting = true;
		}
		
		
		// When there is no inverted texture, inversion is done by swapping the main and border
		// colours.
		if (scrollingTextureInverted == null && doInverting)
		{
			Utils.Swap(ref borderColor, ref mainColor);
			contentColor = borderColor;
		}
		
		
		
		
		
		Vector3 iconSize 				= new Vector3(size_y, size_y, zScale);
		Vector3 pressableSurfaceSize	= new Vector3(size_x + 0.001f, size_y, zScale);
		
		float depth = 0;
		float pressedDepth = Mathf.Lerp(1,0,pressedAmount);
		
		Vector3 objectScale = Vector3.one;
		// Pressing sinks the surface by up to 0.25 × zScale along local z, and the border pieces
		// use half that depth.
		depth = 0.25f * pressedAmount * zScale;
		
		
		Matrix4x4 matrix = transform.localToWorldMatrix * Matrix4x4.TRS (rect.center, Quaternion.identity, objectScale);
		
		
		float iconOffset = 0f;
		if (iconDistanceFromEdge != 0f)
		{
			// Example: width 10, size_y 1 and iconDistanceFromEdge 2 give 5 − 2 = 3, which is 2
			// units in from the right edge. A value of −2 gives −3, the same distance in from the
			// left.
			iconOffset = Mathf.Sign(iconDistanceFromEdge) * rect.size.x * 0.5f - size_y * iconDistanceFromEdge;
		}
		// move down by a pixel to be in sync with layer being drawn
		Matrix4x4 iconMtx = matrix * Matrix4x4.TRS (new Vector3(iconOffset, 0f, depth-0.01f), Quaternion.identity, iconSize);
		Matrix4x4 bodyMtx = matrix * Matrix4x4.TRS (new Vector3(0f, 0f, depth), Quaternion.identity, pressableSurfaceSize);
		
		Matrix4x4 mtxColourLeft 	 = matrix * Matrix4x4.TRS (new Vector3(size_x * -0.5f, 0f, depth), Quaternion.identity, iconSize);
		Matrix4x4 mtxColourRight = matrix * Matrix4x4.TRS (new Vector3(size_x * 0.5f, 0f, depth), Quaternion.identity, iconSize);
		
		Matrix4x4 mtxBorderCenter = matrix * Matrix4x4.TRS (new Vector3(0f, 0f, depth * 0.5f), Quaternion.identity, pressableSurfaceSize);
		Matrix4x4 mtxColourBorderLeft 	 = matrix * Matrix4x4.TRS (new Vector3(size_x * -0.5f, 0f, depth * 0.5f), Quaternion.identity, iconSize);
		Matrix4x4 mtxColourBorderRight = matrix * Matrix4x4.TRS (new Vector3(size_x * 0.5f, 0f, depth * 0.5f), Quaternion.identity, iconSize);
		
		
		
		
		int drawLayer = gameObject.layer;
		
		// Keeps the child content a fixed 0.375 behind the surface, so it moves with the press.
		float innerTransformPos = (depth - 0.25f - 0.0625f * 2) * objectScale.z;
		
		if (innerTransform != null)
			innerTransform.SetLocalZPosition(innerTransformPos);
		
		if (disabledInnerTransform != null)
			disabledInnerTransform.SetLocalZPosition(innerTransformPos);
		
		bool drawIcon = (icon != null);
		// Only when both inner transforms exist does the disabled one replace the normal one and
		// hide the icon.
		if (innerTransform != null && disabledInnerTransform != null)
		{
			innerTransform.gameObject.SetActive(!wasDisabled);
			disabledInnerTransform.gameObject.SetActive(wasDisabled);
			
			if (wasDisabled)
				drawIcon = false;
		}
		
		
		if (borderPropertyBlock == null)
		{
			borderPropertyBlock = new MaterialPropertyBlock();
		}
		
		if (mainPropertyBlock == null)
		{
			mainPropertyBlock = new MaterialPropertyBlock();
		}
		
		if (contentPropertyBlock == null)
		{
			contentPropertyBlock = new MaterialPropertyBlock();
		}
		
		// When an inverted texture exists it replaces colour swapping. A flashing button that is
		// not currently inverted uses the global flashing border colour instead.
		if (scrollingTexture != null)
		{
			if (scrollingTextureInverted != null && doInverting)
				mainPropertyBlock.SetTexture("_MainTex", scrollingTextureInverted);
			else
			{
				if(flashInvertColours && !wasDisabled && scrollingTextureInverted != null)
				{
					borderColor = GlobalReferences.Instance.flashingButtonBorderColor;
					contentColor = borderColor;
				}
				mainPropertyBlock.SetTexture("_MainTex", scrollingTexture);
			}
		}
		else
		{
			mainPropertyBlock.SetTexture("_MainTex", GlobalReferences.Instance.blankTexture);
		}
		borderPropertyBlock.SetColor("_Color", borderColor);
		
		mainPropertyBlock.SetColor("_Color", mainColor);
		contentPropertyBlock.SetColor("_Color", contentColor);
		
		float usingTime = Time.time;
		
		float scrollUvScaleMul = 0.5f;
		float uvScalar = 0.6f;
		
		// The scroll offsets follow scaled Time.time. Example: speed 0.25 at time 4 gives offsets
		// 0.5 and 1.
		float posX = usingTime * scrollSpeed * scrollUvScaleMul;
		float posY = usingTime * scrollSpeed;
		
		mainPropertyBlock.SetVector("_MainTex_ST", new Vector4(uvScalar, uvScalar, posX, posY));
		
		DrawMesh(drawLayer, true, castShadowOnWorld, globalRefs.UIButtonLeft, 		mtxColourLeft, 	mainPropertyBlock, recieveShadows);
		// The middle section's U tiling grows with its width ratio so texel size matches the caps.
		// The right cap's U offset is shifted by half that tiling.
		float uvX = uvScalar * size_x / size_y;
		mainPropertyBlock.SetVector("_MainTex_ST", new Vector4(uvX, uvScalar, posX, posY));
		DrawMesh(drawLayer, true, castShadowOnWorld, globalRefs.UIButtonMiddle, 	bodyMtx, 		mainPropertyBlock, recieveShadows);
		mainPropertyBlock.SetVector("_MainTex_ST", new Vector4(uvScalar, uvScalar, posX + uvX * 0.5f, posY));
		DrawMesh(drawLayer, true, castShadowOnWorld, globalRefs.UIButtonRight, 		mtxColourRight, mainPropertyBlock, recieveShadows);
		
		// A disabled button with a scrolling texture is drawn without its border.
		if (!wasDisabled || scrollingTexture == null)
		{
			

			DrawMesh(drawLayer, true, castShadowOnWorld, globalRefs.UIButtonBorderMiddle, 	mtxBorderCenter, 		borderPropertyBlock, recieveShadows);
			DrawMesh(drawLayer, true, castShadowOnWorld, globalRefs.UIButtonBorderLeft, 	mtxColourBorderLeft, 	borderPropertyBlock, recieveShadows);
			DrawMesh(drawLayer, true, castShadowOnWorld, globalRefs.UIButtonBorderRight, 	mtxColourBorderRight, 	borderPropertyBlock, recieveShadows);
		}
		
		 
		if(drawIcon)
		{
			// The icon is drawn in the content colour and casts no shadow.
			DrawMesh(drawLayer, false, castShadowOnWorld, icon, iconMtx, contentPropertyBlock, recieveShadows);
		}
		
		if (fontRenderers != null)
		{
			foreach(var renderer in fontRenderers)
			{
				if (renderer != null)
				{
					renderer.color = contentColor;
				}
			}
		}
		
		if (meshRenderers != null)
		{
			foreach(var renderer in meshRenderers)
			{
				if (renderer != null)
				{
					renderer.SetPropertyBlock(contentPropertyBlock);
				}
			}
		}
	}
}
