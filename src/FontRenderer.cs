/*
 * Lays out a text string as one mesh per character, taken from a shared bitmap font, and draws
 * those meshes every frame with Graphics.DrawMesh. UpdateText, run from Start, Update, LateUpdate
 * and OnValidate, turns the text or its translation into Word entries and GlyphToRender records in
 * newGlyphsToRender. It then wraps the words into lines through LayoutGlyphs and PlaceWordsInLine.
 * That pending list replaces renderingGlyphs only once the font returns a mesh for every glyph in
 * it. LateUpdate draws renderingGlyphs against currentFontTexelBounds, shrinking the text to fit
 * the size limits and applying the per-letter animation curves. Sizes stay in font texels until
 * they are multiplied by unitsPerFontTexel, and the drawn size is reported to Unity UI through
 * ILayoutElement.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FontRenderer : MonoBehaviour, ILayoutElement {

	/// <summary>
	/// Created lazily in LateUpdate; it carries this renderer's _Color and _OutlineColor, so every
	/// glyph can share one font material.
	/// </summary>
	MaterialPropertyBlock colorProperties;
	
	/// <summary>
	/// renderingGlyphs is what LateUpdate draws. newGlyphsToRender is filled by UpdateText and
	/// swapped in once its meshes are loaded, and UpdateText starts no new layout while it is
	/// non-empty.
	/// </summary>
	List<GlyphToRender> renderingGlyphs = new List<GlyphToRender>();
	List<GlyphToRender> newGlyphsToRender = new List<GlyphToRender>();

	public bool recieveShadows;
	public bool castShadows = true;
	
	/// <summary>
	/// renderingText holds the string last laid out, before number formatting. ReleaseMeshes sets
	/// it to null to force a rebuild.
	/// </summary>
	string text;
	string renderingText;

	public int numberToInsert;
	/// <summary>
	/// The numberToInsert used by the last layout; when it differs, the text is laid out again.
	/// </summary>
	int renderingInstertedNumber;

	public TranslationReference translationKey;

	public bool changeBlackToDefaultOutlineColour = true;

	public Color color = Color.white, outlineColor = Color.black;
	public Vector3 alignment = new Vector3(0.5f, 0.5f, 0.5f);

	/// <summary>
	/// Bounds in font texels: x is the widest line, y is the negated total height because lines go
	/// downward, and z is thickness. The new bounds belong to the pending layout and are copied to
	/// the current bounds at the swap.
	/// </summary>
	Vector3 newFontTexelBounds = Vector3.zero;
	Vector3 currentFontTexelBounds = Vector2.zero;

	/// <summary>
	/// Static and shared by every instance, so its contents only mean something during a single
	/// UpdateText call.
	/// </summary>
	static List<Word> layoutWords = new List<Word>();

	public float fontSize = 1.0f;
	public float thickness = 2;

	public float verticalSpacingOffset;

	public float maxWidth;
	public int maxLines;

	public RectTransform useRectTransformAsMaxWidth;

	public bool scaleToFitWithinHeight;

	public BoxCollider colliderBounds;

	public float animateInTimePerLetter;
	public AnimationCurve yPosAnimateIn, yPosAnimateOut, xScaleAnimateIn, yScaleAnimateIn;

	public bool animateInOnEnable;

	public GameObject disableGameObjectWhenFullyAnimatedOut;
	
	/// <summary>
	/// Unscaled start times for the animations. Animate-out counts as running only while its value
	/// is above 0.
	/// </summary>
	[NonSerialized]
	public float animateInStartingAtUnscaledTime = -1000, animateOutStartingAtUnscaledTime = -1000;

	public bool flip;
	
	bool faceCamera;
	
	/// <summary>
	/// Static stack of nested &lt;scale=&gt; values; the top entry gives the scale of the
	/// characters being read.
	/// </summary>
	static List<float> scalePropertyStack = new List<float>();
	/// <summary>
	/// The limits used by the last layout in texels; -1 makes the first UpdateText rebuild.
	/// </summary>
	float maxWidthInUse = -1, maxHeightInUse = -1;
	
	public float minWidth {
		get {
			return 0;
		}
	}

	public float preferredWidth {
		get {
			// Reads the drawn bounds rather than the pending ones, so UI layout follows what is on
			// screen; with 200 texels at 0.1 units each, this gives 20.
			return Utils.Abs(currentFontTexelBounds.x) * unitsPerFontTexel;
		}
	}

	public float flexibleWidth {
		get {
			return -1;
		}
	}

	public float minHeight {
		get {
			return 0;
		}
	}

	public float preferredHeight {
		get {
			return Utils.Abs(currentFontTexelBounds.y) * unitsPerFontTexel;
		}
	}

	public float flexibleHeight {
		get {
			return -1;
		}
	}

	public int layoutPriority {
		get{
			return -1;
		}
	}

	public void CalculateLayoutInputHorizontal() {}

	public void CalculateLayoutInputVertical() {}

	public void SetActualText(string value) {
		translationKey = null;
		text = value;
	}

	/// <summary>
	/// With fontSize 1 and a font size of 10, each texel is 0.1 units; 10 is also used when there
	/// is no font instance.
	/// </summary>
	public float unitsPerFontTexel {
		get {
			float size = 10;
			if (PCFFont.Instance != null) {
				size = PCFFont.Instance.size;
			}
			return (fontSize / size);
		}
	}
	
	/// <summary>
	/// Converts the rect width to texels; a 200-unit rect at 0.1 units per texel allows 2000
	/// texels. The 1000000 return acts as no limit.
	/// </summary>
	public float realMaxWidth {
		get {
			if (useRectTransformAsMaxWidth != null && PCFFont.Instance != null) {
				return Utils.Abs(useRectTransformAsMaxWidth.rect.size.x) / unitsPerFontTexel;
			} else if (maxWidth > 0) {
				return maxWidth;
			} else {
				return 1000000f;
			}
		}
	}

	public float realMaxHeight {
		get {
			if (useRectTransformAsMaxWidth != null && PCFFont.Instance != null) {
				return Utils.Abs(useRectTransformAsMaxWidth.rect.size.y) / unitsPerFontTexel;
			} else {
				return 1000000f;
			}
		}
	}

	void Start() {
		UpdateText();
	}
	
	void Update() {
		UpdateText();
	}

	/// <summary>
	/// Clears both lists and renderingText so an inspector edit is laid out again at once.
	/// </summary>
	void OnValidate() {
		ReleaseMeshes();
		UpdateText();
	}

	/// <summary>
	/// Gives the glyphs of words [firstWord, onePastLastWord) their final positions on line
	/// lineIndex. Shifting the start by lineWidth * alignment.x centres the line at 0.5 and
	/// left-aligns it at 0. Each line sits lineHeight plus spacing below the previous one. The line
	/// is recorded in onLine, which LayoutGlyphs reads back.
	/// </summary>
	void PlaceWordsInLine(List<GlyphToRender> glyphs, List<Word> words, int firstWord, int onePastLastWord, float lineHeight, int lineIndex, float lineWidth) {
		PCFFont font = PCFFont.Instance;
		Vector3 lineStart = new Vector3(-lineWidth * alignment.x, -(lineHeight + verticalSpacingOffset) * lineIndex, 0);
		for (int i = firstWord; i < onePastLastWord; i++) {
			Word w = words[i];
			for (int j = w.firstGlyph; j < w.onePastLastGlyph; j++) {
				GlyphToRender g = glyphs[j];
				g.position = g.positionRelativeToWord + lineStart;
				glyphs[j] = g;
			}
			w.onLine = lineIndex;
			words[i] = w;
			lineStart.x += w.totalWidth;
			if (i < onePastLastWord - 1) {
				lineStart.x += w.spaceWidth;
			}
		}
	}

	/// <summary>
	/// Sums word widths plus the spaces between them, leaving out the space after the last word,
	/// and stops at the end of the list.
	/// </summary>
	float LengthOfLine(List<Word> words, int firstWord, int onePastLastWord) {
		float lineLength = 0;
		for (int i = firstWord; i < onePastLastWord && i < words.Count; i++) {
			Word w = words[i];
			lineLength += w.totalWidth;
			if (i < onePastLastWord - 1) {
				lineLength += w.spaceWidth;
			}
		}
		return lineLength;
	}

	/// <summary>
	/// Wraps the words greedily, then tries to even out a result of exactly two lines that has no
	/// forced breaks.
	/// </summary>
	Vector3 LayoutGlyphs(List<GlyphToRender> glyphs, List<Word> words, float maxPossibleLineLength) {
		// A limit of one line disables wrapping; no other value of maxLines is read here.
		if (maxLines == 1) {
			maxPossibleLineLength = float.MaxValue;
		}
		int lines;
		int forcedLineBreaks;

		Vector3 firstAttempt = LayoutGlyphsInternal(glyphs, words, maxPossibleLineLength, out lines, out forcedLineBreaks);
		if (lines == 2 && forcedLineBreaks == 0) {
			if (scaleToFitWithinHeight && realMaxHeight > 0) {
				// Example: with 30 texels of height against a limit of 20 the height factor is
				// 0.667, and with a 250-texel line against 200 the width factor is 0.8. Since the
				// width factor is larger, a single line scaled by 0.8 wins, and LateUpdate applies
				// that shrink.
				float requiedScaleFactorForHeight = Mathf.Min(1, realMaxHeight / -firstAttempt.y);
				float requiredScaleFactorForWidth = Mathf.Min(1, maxPossibleLineLength / LengthOfLine(words, 0, words.Count));
				if (requiredScaleFactorForWidth > requiedScaleFactorForHeight) {
					return LayoutGlyphsInternal(glyphs, words, float.MaxValue, out lines, out forcedLineBreaks);
				}
			}
			// The index of the first word on the second line, the split point between the two lines.
			int onePastLastWordLastLine = 0;
			for (int i = words.Count - 1; i >= 0; i--) {
				if (words[i].onLine > 0) {
					onePastLastWordLastLine = i;
				}
			}
			float originalLineLength = LengthOfLine(words, 0, onePastLastWordLastLine);
			float secondLineLength = LengthOfLine(words, onePastLastWordLastLine, words.Count);
			// Rebalances only when the second line is under 80% of the first, so for a first line
			// of 100 texels the second must be shorter than 80.
			if (secondLineLength < originalLineLength * 0.8f) {
				int bestSplitPoint = onePastLastWordLastLine;
				float bestSplitPointLengthDifference = originalLineLength - secondLineLength;
				// Moves the split one word left at a time and stops once the second line becomes
				// longer than the first.
				for (int sw = onePastLastWordLastLine - 1; sw > 0; sw--) {
					float undershotLength = LengthOfLine(words, 0, sw);
					float overshotLength = LengthOfLine(words, sw, words.Count);
					float lengthDifference = undershotLength - overshotLength;
					if (Utils.Abs(lengthDifference) < bestSplitPointLengthDifference) {
						bestSplitPointLengthDifference = lengthDifference;
						bestSplitPoint = sw;
					}
					if (lengthDifference < 0) {
						break;
					}
				}
				// Forces a break after the word before the chosen split, lays out again, then
				// resets forceLineBreaks to 0. This keeps only the breaks that come from the text
				// itself in the words list.
				if (bestSplitPoint != onePastLastWordLastLine) {
					Word modifyingWord = words[bestSplitPoint-1];
					modifyingWord.forceLineBreaks = 1;
					words[bestSplitPoint-1] = modifyingWord;
					firstAttempt = LayoutGlyphsInternal(glyphs, words, maxPossibleLineLength, out lines, out forcedLineBreaks);
					modifyingWord = words[bestSplitPoint-1];
					modifyingWord.forceLineBreaks = 0;
					words[bestSplitPoint-1] = modifyingWord;
				}
			}
		}
		return firstAttempt;
	}

	/// <summary>
	/// Single greedy pass: a word joins the current line if it fits; otherwise the line is placed
	/// and the word starts a new one. A word wider than the limit on its own stays alone on its
	/// line, with a break forced after it. A count of several newlines moves onLine down that many
	/// lines, leaving blank lines, and the last word always closes its line.
	/// </summary>
	Vector3 LayoutGlyphsInternal(List<GlyphToRender> glyphs, List<Word> words, float maxPossibleLineLength, out int lines, out int forcedLineBreaks) {
		float fontTexelWidth;
		PCFFont font = PCFFont.Instance;
		int onLine = 0;
		int firstWordOnLine = 0;
		float lineWidthSoFar = 0;		// approximate/upper bound, won't include extra spaces
		fontTexelWidth = 0;
		int totalLines = 0;
		// Every line gets the same height, either 10 or 15 texels.
		float fontTexelHeight = HighestLine(glyphs);
		forcedLineBreaks = 0;
		for (int i = 0; i < words.Count; i++) {
			Word w = words[i];
			// The previous word's trailing space counts only when this word is not the first on
			// the line.
			float newLineWidthSoFar = lineWidthSoFar + w.totalWidth;
			if (i > firstWordOnLine) {
				newLineWidthSoFar += words[i-1].spaceWidth;
			}
			int forcedLineBreaksAfterThisWord = w.forceLineBreaks;
			forcedLineBreaks += forcedLineBreaksAfterThisWord;
			if (newLineWidthSoFar > maxPossibleLineLength) {
				// if there are no previous words, still include this one, even if it is too wide for this line (i.e. only one word on the line)
				// if there are previous words...
				if (firstWordOnLine == i) {	// no previous words on this line
					// The overlong word stays on this line and ends it.
					forcedLineBreaksAfterThisWord = Mathf.Max(forcedLineBreaksAfterThisWord, 1);
					lineWidthSoFar = newLineWidthSoFar;
				} else {
					fontTexelWidth = Mathf.Max(fontTexelWidth, lineWidthSoFar);
					PlaceWordsInLine(glyphs, words, firstWordOnLine, i, fontTexelHeight, onLine++, lineWidthSoFar);
					firstWordOnLine = i;
					totalLines++;
					// The new line holds only this word so far.
					lineWidthSoFar = w.totalWidth;	// having separated lines we re-set lineWidthSoFar to width of only this word
				}
			} else {
				lineWidthSoFar = newLineWidthSoFar;	// word fits within line
			}
			if (i == words.Count - 1) {
				forcedLineBreaksAfterThisWord = Mathf.Max(forcedLineBreaksAfterThisWord, 1);
			}

			if (forcedLineBreaksAfterThisWord > 0) {
				fontTexelWidth = Mathf.Max(fontTexelWidth, lineWidthSoFar);
				PlaceWordsInLine(glyphs, words, firstWordOnLine, i+1, fontTexelHeight, onLine, lineWidthSoFar);
				firstWordOnLine = i+1;
				totalLines += forcedLineBreaksAfterThisWord;
				onLine += forcedLineBreaksAfterThisWord;
				lineWidthSoFar = 0;
			}
		}
		lines = onLine;
		// Example: 3 lines of 10 texels with spacing 2 give 30 + 4 = 34, returned as y = -34.
		float totalHeight = onLine * fontTexelHeight + Mathf.Max(onLine - 1, 0) * verticalSpacingOffset;
		return new Vector3(fontTexelWidth, -totalHeight, thickness);
	}

	/// <summary>
	/// Uses the pending bounds, so a collider sized from it matches the newest layout even before
	/// the swap.
	/// </summary>
	public Vector3 localBoundsSize {
		get {
			Vector3 result = Vector3.zero;
			if (PCFFont.Instance.size > 0) {
				result = newFontTexelBounds * unitsPerFontTexel;
				result.x = Utils.Abs(result.x);
				result.y = Utils.Abs(result.y);
				result.z = Utils.Abs(result.z);
			}
			return result;
		}
	}

	/// <summary>
	/// Works out to bounds * (0.5 - alignment) with y negated: alignment 0.5 gives the origin, and
	/// alignment.x 0 gives +width/2 because the text extends right from the origin.
	/// </summary>
	public Vector3 localCenterPosition {
		get {
			Vector3 bounds = localBoundsSize;
			bounds.y = bounds.y * -1;
			// center position depends on bounds size and alignment
			return Vector3.Scale(bounds, Vector3.one - alignment) + Vector3.Scale(bounds, new Vector3(-0.5f, -0.5f, -0.5f));
		}
	}

	public Vector3 centerPosition {
		get {
			return transform.TransformPoint(localCenterPosition);
		}
	}

	/// <summary>
	/// Returns 15 texels if the font reports a width of 16 or more for any glyph, and 10 otherwise;
	/// such wide glyphs are also scaled by 0.8 in UpdateText.
	/// </summary>
	float HighestLine(List<GlyphToRender> glyphs) {
		PCFFont font = PCFFont.Instance;
		float standardHeight = 10;
		for (int i = 0; i < glyphs.Count; i++) {
			int dwidth = font.GetDWidthForGlyph(glyphs[i].codepoint);
			if (dwidth >= 16) {
				standardHeight = 15;
				break;
			}
		}
		return standardHeight;
	}

	/// <summary>
	/// Runs UpdateText again, so text changed earlier in the frame is laid out before drawing.
	/// </summary>
	void LateUpdate() {
		UpdateText();

		if (faceCamera) {
			transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position, Camera.main.transform.up);
		}

		if (renderingGlyphs.Count > 0) {
			if (colorProperties == null) {
				colorProperties = new MaterialPropertyBlock();
			}

			Color useOutlineColor = outlineColor;
			// Only the RGB channels are compared, so black at any alpha is replaced by the global
			// default outline.
			if (changeBlackToDefaultOutlineColour && useOutlineColor.r == 0 && useOutlineColor.g == 0 && useOutlineColor.b == 0) {
				useOutlineColor = GlobalReferences.Instance.defaultTextOutline;
			}

			colorProperties.SetColor("_Color", color);
			colorProperties.SetColor("_OutlineColor", useOutlineColor);

			float tw = realMaxWidth;
			float th = realMaxHeight;

			float useSizeScale = 1;

			// Example: a 300-texel layout against a limit of 200 gives 0.667. When height fitting
			// is on, the smaller of the width and height factors is kept.
			if (currentFontTexelBounds.x > 0 && currentFontTexelBounds.x > tw) {
				useSizeScale = tw / currentFontTexelBounds.x;
			}
			if (scaleToFitWithinHeight && -currentFontTexelBounds.y > 0 && -currentFontTexelBounds.y > th) {
				useSizeScale = Mathf.Min(useSizeScale, th / -currentFontTexelBounds.y);
			}

			float useUnitsPerFontTexel = unitsPerFontTexel * useSizeScale;

			PCFFont font = PCFFont.Instance;

			Matrix4x4 identityScaleMatrix = transform.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * useUnitsPerFontTexel);
			
			float fontTexelHeight = HighestLine(renderingGlyphs);

			// Builds the offset that moves the text block relative to the origin according to
			// alignment, using the drawn height with one line height added back. A further term
			// proportional to line height adjusts it vertically.
			Vector3 cameraAlignmentPositionRelativeToThisObject = currentFontTexelBounds;
			cameraAlignmentPositionRelativeToThisObject.x = 0;
			cameraAlignmentPositionRelativeToThisObject.y = cameraAlignmentPositionRelativeToThisObject.y + fontTexelHeight;

			Vector3 positionToCameraUp = Vector3.Scale(cameraAlignmentPositionRelativeToThisObject, alignment) * useUnitsPerFontTexel * -1;
			positionToCameraUp.y -= (useUnitsPerFontTexel * (1 - alignment.y - 0.1875f) * fontTexelHeight);
			Matrix4x4 thingLocalToWorldMatrix = transform.localToWorldMatrix * Matrix4x4.TRS(positionToCameraUp, Quaternion.identity, new Vector3(1,1,thickness) * useUnitsPerFontTexel);
			Material fontMaterial = GlobalReferences.GetDefaultFontMaterialForLayer(gameObject.layer);
			// The letter-in length is the longest in-curve. The total length puts the out curve,
			// when present, in place of the y in-curve.
			bool hasYAnimationOut = Utils.GetAnimationCurveLength(yPosAnimateOut) > 0;
			float lettersInAnimationLength = Mathf.Max(Utils.GetAnimationCurveLength(yPosAnimateIn), Mathf.Max(Utils.GetAnimationCurveLength(xScaleAnimateIn), Utils.GetAnimationCurveLength(yScaleAnimateIn)));
			float totalAnimationLength = Mathf.Max(hasYAnimationOut ? Utils.GetAnimationCurveLength(yPosAnimateOut) : Utils.GetAnimationCurveLength(yPosAnimateIn),
				Mathf.Max(Utils.GetAnimationCurveLength(xScaleAnimateIn), Utils.GetAnimationCurveLength(yScaleAnimateIn)));
			// A negative per-letter delay animates from the last letter backward, with its
			// magnitude used as the delay.
			bool reverseAnimateOrder = animateInTimePerLetter < 0;
			// Starts true while animate-out has begun, and any drawn letter still animating out
			// clears it, so the object is disabled only on a frame where all letters have
			// finished.
			bool shouldDisableGameObject = animateOutStartingAtUnscaledTime > 0;
			for (int i = 0; i < renderingGlyphs.Count; i++) {
				GlyphToRender g = renderingGlyphs[i];
				Mesh glyphMesh = font.ReferenceMesh(g.codepoint);
				float useLetterIndex = i;
				if (reverseAnimateOrder) {
					useLetterIndex = renderingGlyphs.Count - 1 - i;
				}
				if (glyphMesh != null) {
					Vector3 positionOffset = Vector3.zero;
					Vector3 scaleFactor = Vector3.one;
					if (lettersInAnimationLength > 0) {
						// Example: a start time of 10 with a delay of 0.05 makes letter 4 begin at
						// 10.2, so at time 10.3 timeIn is 0.1, clamped to the curve length.
						float timeIn = Mathf.Clamp(Game.unscaledTime - (animateInStartingAtUnscaledTime + Utils.Abs(animateInTimePerLetter) * useLetterIndex), 0, lettersInAnimationLength);
						float timeOut = 0;
						if (animateOutStartingAtUnscaledTime > 0) {
							timeOut = Mathf.Clamp(Game.unscaledTime - (animateOutStartingAtUnscaledTime + Utils.Abs(animateInTimePerLetter) * useLetterIndex), 0, totalAnimationLength);
							if (timeOut < totalAnimationLength) {
								shouldDisableGameObject = false;
							}
						}
						if (Utils.GetAnimationCurveLength(yPosAnimateIn) > 0) {
							positionOffset.y += yPosAnimateIn.Evaluate(timeIn);
							// With no out curve, the in-curve is evaluated backward from the total
							// length to give the out motion.
							if (!hasYAnimationOut) {
								positionOffset.y += yPosAnimateIn.Evaluate(totalAnimationLength - timeOut);
							}
						}
						if (hasYAnimationOut) {
							positionOffset.y += yPosAnimateOut.Evaluate(timeOut);
						}
						// Offsets are scaled by line height over 10, so a 15-texel line moves 1.5
						// times as far.
						positionOffset.y = positionOffset.y * (fontTexelHeight/10);	// scale with font height
						if (Utils.GetAnimationCurveLength(xScaleAnimateIn) > 0) {
							// Multiplies the in-curve value by its reversed value, so a single
							// curve drives both appearing and disappearing.
							scaleFactor.x *= xScaleAnimateIn.Evaluate(timeIn) * xScaleAnimateIn.Evaluate(totalAnimationLength - timeOut);
						}
						if (Utils.GetAnimationCurveLength(yScaleAnimateIn) > 0) {
							scaleFactor.y *= yScaleAnimateIn.Evaluate(timeIn) * yScaleAnimateIn.Evaluate(totalAnimationLength - timeOut);
						}
					}
					// The (1 - scale) * center * 0.5 term shifts a scaled glyph toward its mesh
					// centre instead of scaling it about its origin.
					Matrix4x4 m = thingLocalToWorldMatrix * Matrix4x4.TRS(g.position + Vector3.Scale((Vector3.one - scaleFactor), glyphMesh.bounds.center * 0.5f) + positionOffset, Quaternion.identity, scaleFactor * g.scale);
					Graphics.DrawMesh(glyphMesh, m, fontMaterial, gameObject.layer, null, 0, colorProperties, castShadows, recieveShadows);
					// On the UI_World3D layer, a second shadows-only draw on the UI layer lets
					// that layer receive the shadow too.
					if (castShadows && gameObject.layer == (int)Layers.UI_World3D) {
						Graphics.DrawMesh(glyphMesh, m, fontMaterial, (int)Layers.UI, null, 0, colorProperties, UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly, false);
					}
				}
			}
			if (disableGameObjectWhenFullyAnimatedOut != null && shouldDisableGameObject) {
				disableGameObjectWhenFullyAnimatedOut.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Only clears the lists, since the meshes come from the font; the null renderingText forces
	/// the next UpdateText to rebuild.
	/// </summary>
	void ReleaseMeshes() {
		newGlyphsToRender.Clear();
		renderingGlyphs.Clear();
		renderingText = null;
	}

	/// <summary>
	/// An animate-out time of -1 fails the above-0 check, so the letters animate in with no out
	/// motion.
	/// </summary>
	void OnEnable() {
		if (animateInOnEnable) {
			animateInStartingAtUnscaledTime = Game.unscaledTime;
			animateOutStartingAtUnscaledTime = -1;
		}
	}

	void OnDisable() {
		ReleaseMeshes();
	}

	void OnDestroy() {
		ReleaseMeshes();
	}

	/// <summary>
	/// timeOffset delays the start; once every letter has finished, the object in
	/// disableGameObjectWhenFullyAnimatedOut is turned off.
	/// </summary>
	public void AnimateOut(float timeOffset) {
		animateOutStartingAtUnscaledTime = Game.unscaledTime + timeOffset;
	}

	/// <summary>
	/// Swaps only when every pending glyph has a non-null mesh. The old drawn list is cleared and
	/// reused as the next pending list, and the UI layout is rebuilt because the preferred size
	/// reads the new bounds.
	/// </summary>
	public void SwapOutGlyphsToRenderIfAllLoaded() {
		if (newGlyphsToRender.Count > 0) {
			bool allLoaded = true;
			for (int i = 0; i < newGlyphsToRender.Count; i++) {
				GlyphToRender g = newGlyphsToRender[i];
				Mesh m = PCFFont.Instance.ReferenceMesh(g.codepoint);
				if (m == null) {
					allLoaded = false;
				}
			}
			if (allLoaded) {
				renderingGlyphs.Clear();
				// swap
				List<GlyphToRender> swap = newGlyphsToRender;
				newGlyphsToRender = renderingGlyphs;
				renderingGlyphs = swap;
				currentFontTexelBounds = newFontTexelBounds;
				LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
			}
		}
	}

	/// <summary>
	/// A run of glyphs [firstGlyph, onePastLastGlyph) plus the whitespace after it.
	/// onePastLastGlyph is -1 until whitespace closes the word.
	/// </summary>
	public struct Word {
		public float maxScale, spaceWidth, totalWidth;
		public int firstGlyph, onePastLastGlyph;
		public int extraSpaces, forceLineBreaks;
		public int onLine;
		public Word(int first) {
			totalWidth = 0;
			onePastLastGlyph = -1;
			firstGlyph = first;
			extraSpaces = forceLineBreaks = 0;
			onLine = 0;
			spaceWidth = 0;
			maxScale = 0;
		}
	}

	/// <summary>
	/// positionRelativeToWord is set while parsing, and position is set by PlaceWordsInLine.
	/// </summary>
	public struct GlyphToRender {
		public int codepoint;
		public Vector3 positionRelativeToWord, position;
		public float scale;
	}

	/// <summary>
	/// Only a space or a newline separates words; a tab is a control character, so it is dropped
	/// rather than treated as a break.
	/// </summary>
	bool IsWhitespace(char character) {
		return character == '\n' || character == ' ';
	}

	public void UpdateText() {
		// A change of more than 0.1 texels in the available size drops both lists and forces a new
		// layout.
		if (maxWidthInUse < 0 ||
			!Utils.IsAbout(realMaxWidth, maxWidthInUse, 0.1f) ||
			!Utils.IsAbout(realMaxHeight, maxHeightInUse, 0.1f)) {
			ReleaseMeshes();
			maxWidthInUse = realMaxWidth;
			maxHeightInUse = realMaxHeight;
		}
		SwapOutGlyphsToRenderIfAllLoaded();
		PCFFont font = PCFFont.Instance;
		if (font == null) {
			return;
		}
		string textToShow = null;
		if (transform.lossyScale != Vector3.zero) {
			// only try to show this text if it's not the transform scale is zero
			textToShow = text;
		}
		if (translationKey != null && !string.IsNullOrEmpty(translationKey.Key)) {
			// if translation key not null, show the translation
			textToShow = translationKey.Translation;
		} else {
			// if no translation set, set translation key to null
			textToShow = text;
			translationKey = null;
		}
		// A new layout starts only when the text or the inserted number has changed.
		if (textToShow != renderingText || renderingInstertedNumber != numberToInsert) {
			renderingInstertedNumber = numberToInsert;
			if (string.IsNullOrEmpty(textToShow)) {
				ReleaseMeshes();
				return;
			}
			// make sure font has all the characters we need
			int highestCharacter = 0;
			for (int i = 0; i < textToShow.Length; i++) {
				highestCharacter = Mathf.Max(highestCharacter, (int)textToShow[i]);
			}
			// Only the highest code point is checked. If it is not ready, the method returns with
			// renderingText unchanged, so the next frame tries again.
			if (!font.HasProcessedGlyph(highestCharacter)) {
				return;
			}
			// renderingText is left unchanged, so this text is tried again once the pending glyphs
			// have been swapped in.
			if (newGlyphsToRender.Count != 0) {
				// still rendering last thing
				return;
			}
			// The unformatted string is stored so the comparison on the next frame matches.
			renderingText = textToShow;
			try {
				// "Score {0}" with a number of 12 becomes "Score 12".
				textToShow = string.Format(textToShow, numberToInsert);
			} catch (Exception) {
				// if there are no {} in it, ignore the exception caused by string.Format...
			}
			layoutWords.Clear();
			Word nextWord = new Word(0);
			scalePropertyStack.Clear();
			for (int i = 0; i < textToShow.Length; i++) {
				// When flip is set, characters are read from the end of the string to reverse
				// their order.
				char character = textToShow[!flip ? i : textToShow.Length - 1 - i];
				bool whitespace = IsWhitespace(character);
				float characterWidth = font.GetDWidthForGlyph(character);
				if (Utils.StartsWithFromIndex(textToShow, i, "<scale=")) {
					// "<scale=1.5>" pushes 1.5 and "<scale=>" pushes 1; the loop's i++ then steps
					// past the '>'.
					i += "<scale=".Length;
					int start = i;
					while (i < textToShow.Length && textToShow[i] != '>') {
						i++;
					}
					if (start == i) {
						scalePropertyStack.Add(1);
					} else {
						// Tag values are written with a point, whatever the device's culture, and a
						// malformed value throws out of this method.
						scalePropertyStack.Add(float.Parse(textToShow.Substring(start, i-start), System.Globalization.CultureInfo.InvariantCulture));
					}
					continue;
				}
				if (Utils.StartsWithFromIndex(textToShow, i, "</scale>")) {
					if (scalePropertyStack.Count > 0) {
						scalePropertyStack.RemoveAt(scalePropertyStack.Count - 1);
					}
					// One less than the tag length, because the loop's i++ moves past the final
					// '>'.
					i += "</scale>".Length - 1;
					continue;
				}
				float currentScale = 1;
				if (scalePropertyStack.Count > 0) {
					currentScale *= scalePropertyStack[scalePropertyStack.Count - 1];
				}
				if (!whitespace) {
					// A non-negative end means whitespace closed the previous word, so this
					// character starts a new one at the current glyph count.
					if (nextWord.onePastLastGlyph >= 0) {
						layoutWords.Add(nextWord);
						nextWord = new Word(newGlyphsToRender.Count);
					}
					System.Globalization.UnicodeCategory charCategory = Char.GetUnicodeCategory(character);
					// Control and format characters produce no glyph and add no width.
					if (charCategory != System.Globalization.UnicodeCategory.Control && charCategory != System.Globalization.UnicodeCategory.Format) {
						// known characters
						GlyphToRender glyph;
						glyph = new GlyphToRender();
						glyph.scale = currentScale;
						// Example: a 16-texel glyph at scale 1 is drawn at 0.8 and adds 12.8
						// texels to the word.
						if (characterWidth >= 16) {
							glyph.scale *= 0.8f;
						}
						glyph.codepoint = character;
						glyph.positionRelativeToWord = Vector3.right * nextWord.totalWidth;
						newGlyphsToRender.Add(glyph);
						nextWord.maxScale = Mathf.Max(nextWord.maxScale, currentScale);
						// add dWidth to total fontTexelWidth in the font that it is being rendered at
						nextWord.totalWidth += characterWidth * glyph.scale;
					}
				}
				// The first whitespace after a word fixes where its glyphs end.
				if (whitespace && nextWord.onePastLastGlyph < 0) {
					// it's the first character in a word, save position and send case as
					// last in the previous word
					nextWord.onePastLastGlyph = newGlyphsToRender.Count;
				}
				if (character == '\n') {
					nextWord.forceLineBreaks++;
				}
				// Each space adds 4 texels times the current scale, but only spaces before any
				// newline in that gap count.
				if (character == ' ' && nextWord.forceLineBreaks == 0) {
					nextWord.spaceWidth += 4 * currentScale;
				}
			}
			// A string with no drawable glyphs clears the drawn glyphs at once, since no swap will
			// happen.
			if (newGlyphsToRender.Count == 0) {
				renderingGlyphs.Clear();
			}
			// Closes the last word, whether or not whitespace followed it.
			nextWord.onePastLastGlyph = newGlyphsToRender.Count;
			layoutWords.Add(nextWord);
			newFontTexelBounds = LayoutGlyphs(newGlyphsToRender, layoutWords, realMaxWidth);
			newFontTexelBounds.z = thickness;
			// The collider is sized from the pending bounds straight after layout.
			if (colliderBounds != null) {
				colliderBounds.size = localBoundsSize;
				colliderBounds.center = localCenterPosition;
			}
			// If the meshes are already loaded, the new text is swapped in this same frame.
			SwapOutGlyphsToRenderIfAllLoaded();
		}
	}
}
