/*
 * Draws a number as 3D digit meshes each frame, easing it toward a target taken from the score,
 * the coin total or a custom value. The eased value's fraction drives an odometer-style flip: the
 * lowest digit rotates away about the x axis while the next digit rotates in, and while lower
 * digits are 9 the flip carries into higher digits. The digits are placed from the alignment
 * settings, and an optional child named "Icon" is kept to their left. Colors reach the font
 * material through a shared MaterialPropertyBlock. A second copy can be drawn on another layer at
 * a fixed world position.
 */
using UnityEngine;

public class NumericCounter : MonoBehaviour {
	public float thickness = 2f;
	[Tooltip("Basically font size, but as a multiplier instead of a size.")]
	public float fontSize = 1f;
	public Color insideColor = Color.white;
	public Color outsideColor = Color.black;
	public float smoothTime = 0.1f;
	public float maxSpeed = 15f;
	public bool castShadows = true;
	public bool recieveShadows = false;

	public float iconAlignementOffset = 0f;

	public float alignment = 0.5f;

	public bool drawZero = false;

	public SingleUnityLayer alsoDrawOnLayer;
	public Vector3 alsoDrawAtPosition;
	public float alsoDrawAtScale;
	
	
	[System.Serializable]
	public enum CounterType : int {
		Custom = 0,
		Score = 1,
		Coins = 2,
	}

	public float customDesiredValue;
	public CounterType type = CounterType.Custom;
	/// <summary>
	/// The Score and Coins cases read live game state on every access, so the counter follows those
	/// values without being fed.
	/// </summary>
	public float desiredValue {
		get {
			if (type == CounterType.Score) {
				return Score.Instance.score;
			}
			else if (type == CounterType.Coins) {
				// Coins already counted as collected but still moving toward the counter are
				// subtracted, so the display does not run ahead of them.
				return (float)Inventory.Instance.Coins.Value - Game.Instance.transientCollectedCoinValue;
			}
			else {
				return customDesiredValue;
			}
		}
		// Assigning a value always switches the counter to Custom, so setting it on a Score or
		// Coins counter stops it from following that source.
		set {
			this.type = CounterType.Custom;
			this.customDesiredValue = value;
		}
	}
	float currentValue;

	/// <summary>
	/// While true, the next LateUpdate jumps straight to the target instead of animating. OnDisable
	/// sets it again, so re-enabling shows the current value at once.
	/// </summary>
	bool isFirstFrame = true;
	
	Transform iconMesh;
	Vector3 baseIconMeshScale;
	
	void Awake() {
		iconMesh = transform.FindDirectChild("Icon");
		if (iconMesh != null) {
			baseIconMeshScale = iconMesh.localScale;
		}
	}

	static bool EnsureGlyphsLoaded() {
		return true;
	}
	
	public static Mesh GetDigitMesh(int digit) {
		return PCFFont.Instance.ReferenceMesh(('0' + (digit % 10)));
	}


	MaterialPropertyBlock matProperties;

	/// <summary>
	/// Graphics.DrawMesh draws for a single frame, so LateUpdate must call this every frame. On the
	/// UI_World3D layer with shadows enabled, a second shadows-only copy goes on the UI layer.
	/// </summary>
	void DrawMesh(Mesh mesh, Matrix4x4 mtx, int layer) {
		var mat = GlobalReferences.GetDefaultFontMaterialForLayer(layer);
		Graphics.DrawMesh(mesh, mtx, mat, layer, null, 0, matProperties, castShadows, recieveShadows);
		if (castShadows && layer == (int)Layers.UI_World3D) {
			Graphics.DrawMesh(mesh, mtx, mat, (int)Layers.UI, null, 0, matProperties, UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly, false);
		}
	}
	
	/// <summary>
	/// Jumps to the target and clears the SmoothDamp velocity, so no animation or leftover momentum
	/// remains.
	/// </summary>
	public void Reset() {
		currentValue = desiredValue;
		vel = 0f;
	}

	float vel = 0f;
	void OnDisable() {
		isFirstFrame = true;
	}
	void LateUpdate() {
		if (isFirstFrame) {
			isFirstFrame = false;
			this.currentValue = this.desiredValue;
			vel = 0f;
		}
		if (matProperties == null) {
			matProperties = new MaterialPropertyBlock();
		}

		var insideColor = this.insideColor;
		var outsideColor = this.outsideColor;
		// maxColorComponent ignores alpha. When both colors are black, only Coins counters take
		// the global coin colors. When only the outline is black, the global default outline is
		// used.
		if (insideColor.maxColorComponent <= 0f && outsideColor.maxColorComponent <= 0f) {
			if (this.type == CounterType.Coins) {
				insideColor = GlobalReferences.Instance.coinCounterTextInsideColor;
				outsideColor = GlobalReferences.Instance.coinCounterTextOutsideColor;
			}
		}
		else if (outsideColor.maxColorComponent <= 0f) {
			outsideColor = GlobalReferences.Instance.defaultTextOutline;
		}

		matProperties.SetColor("_OutlineColor", outsideColor);
		
		
		matProperties.SetColor("_Color", insideColor);
		
		// The target is clamped at zero, so a negative desired value shows as 0.
		currentValue = Mathf.SmoothDamp(currentValue, Mathf.Max(0f, desiredValue), ref vel, smoothTime, maxSpeed, Game.unscaledDeltaTime);
		
		if (EnsureGlyphsLoaded() && fontSize > 0f) {
			var digitFont = PCFFont.Instance;
			
			int valueFloored = Mathf.FloorToInt(currentValue);
			float decimalPower = Mathf.Clamp01(currentValue - valueFloored);
			
			// For 99.3: Log10 is about 1.997, floor 1, so 2 digits and valueMax 100. Values below
			// 1 count as one digit.
			int digitCount = Mathf.FloorToInt(Mathf.Log10(Mathf.Max(1f, currentValue))) + 1;
			int valueMax = Mathf.RoundToInt (Mathf.Pow(10, digitCount));

			float digitsScale = Utils.SafeRatio0(fontSize, digitFont.size);

			float digitScreenWidth = 8f;
			float xIcon = digitCount*digitScreenWidth;
			// When every digit is 9 the number is about to gain a digit, so the width grows
			// smoothly: for 99.3 it is 16 + 0.3 × 8 = 18.4 units.
			if (valueFloored == valueMax - 1) {
				xIcon += decimalPower * digitScreenWidth;
			}
			
			// With alignment 0.5 the block is centered on the transform. With 0 it starts at the
			// origin and is shifted left by the full iconAlignementOffset.
			Vector3 digitsOffset = Vector3.right * (xIcon * -alignment + digitScreenWidth*0.5f - iconAlignementOffset*(1f-alignment)) * digitsScale;  
			
			Matrix4x4 digitsTransform = this.transform.localToWorldMatrix * Matrix4x4.TRS(digitsOffset, Quaternion.identity, Vector3.one * digitsScale);
			Matrix4x4 alsoDrawTransform = Matrix4x4.TRS(alsoDrawAtPosition, Quaternion.Euler(0, -105, 0), Vector3.one * alsoDrawAtScale);
			
			if (iconMesh != null) {
				// The icon sits 1.5 digit widths left of the digit block and is raised one unit
				// while the lowest digit is in the first half of its flip.
				iconMesh.localPosition = digitsOffset - Vector3.right * digitScreenWidth * digitsScale * 1.5f;
				if (decimalPower > 0.01f && decimalPower <= 0.5f) {
					iconMesh.localPosition += Vector3.up * digitsScale;
				}
			}
			
			int at = 0;
			int iteratingVal = valueFloored;
			bool first = true;
			
			// Digits are walked from least significant up. The loop keeps running while `first` is
			// set, so a carry can produce one digit past the last: for 99.3, at = 2 draws the
			// incoming leading 1.
			while (first || iteratingVal > 0) {
				float decimalPart = first ? decimalPower : 0f;
				
				int digit = iteratingVal % 10;
				
				Vector3 offset = Vector3.right * (xIcon - digitScreenWidth * (at+1));
				
				var mesh = GetDigitMesh(digit);
				var nextMesh = GetDigitMesh(digit+1);
				
				// Marks that extra position past the current digit count. Only the incoming digit
				// is drawn there, never its 0.
				bool overturning = digit == 0 && at == digitCount;
				var epsilon = 0.01f;
				if (mesh != null && !overturning && decimalPart < 1f - epsilon) {
					// A lone 0 is hidden unless drawZero is set.
					if (drawZero || digitCount != 1 || digit != 0) { 
						float scale = 1f;
						// The outgoing digit keeps full size up to a fraction of 0.5, then shrinks
						// to nothing at 0.99.
						scale = Mathf.InverseLerp(1f-epsilon, 0.5f, decimalPart);

						// The glyph is first centered on its bounds and stretched to `thickness`
						// in depth, so the 180° × fraction rotation turns it about its own center.
						Matrix4x4 glyphTransform =
							Matrix4x4.TRS(offset, Quaternion.Euler(180f * decimalPart, 0, 0), Vector3.one*scale)
							* Matrix4x4.TRS(-mesh.bounds.center - Vector3.forward*0.5f*thickness, Quaternion.identity, new Vector3(1f,1f,thickness));
						
						DrawMesh(mesh, digitsTransform * glyphTransform, gameObject.layer);
						if (alsoDrawOnLayer.LayerIndex > 0 && alsoDrawAtScale > 0) {
							DrawMesh(mesh, alsoDrawTransform * glyphTransform, alsoDrawOnLayer.LayerIndex);
						}
					}
				}

				// GetDigitMesh wraps 9 + 1 to 0. The incoming digit grows from 0.01 to 0.5. A new
				// leading digit only grows between 0.4 and 0.8 (0 at 0.3, 0.5 at 0.6). It starts
				// rotated −180° and reaches 0° at a whole value.
				if (nextMesh && decimalPart >= epsilon) {
					float scale = 1f;

					if (overturning) {
						scale = Mathf.InverseLerp(0.4f, 0.8f, decimalPart);
					}
					else {
						scale = Mathf.InverseLerp(epsilon, 0.5f, decimalPart);
					}
					Matrix4x4 glyphTransform =
							Matrix4x4.TRS(offset, Quaternion.Euler(180f * (decimalPart-1f), 0, 0), Vector3.one*scale)
							* Matrix4x4.TRS(-nextMesh.bounds.center - Vector3.forward*0.5f*thickness, Quaternion.identity, new Vector3(1f,1f,thickness));
					
					DrawMesh(nextMesh, digitsTransform * glyphTransform, gameObject.layer);
					if (alsoDrawOnLayer.LayerIndex > 0 && alsoDrawAtScale > 0) {
						DrawMesh(nextMesh, alsoDrawTransform * glyphTransform, alsoDrawOnLayer.LayerIndex);
					}
				}
                
				// A 9 passes the fraction on to the next digit, as an odometer carries into the
				// next wheel.
				if (digit != 9) {
					first = false;
				}
				at++;
				iteratingVal /= 10;
			}
			
		}

	}
	
}
