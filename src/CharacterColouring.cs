/*
 * A singleton ScriptableObject, loaded from Resources, that builds a randomised character texture.
 * MakeTextureForRandomNumber copies the character material's main texture into a new
 * RenderTexture. For each configured portion it then draws one randomly chosen cell from that
 * portion's source strip over a fixed pixel rectangle, tinted with a random colour. Every random
 * choice comes from the System.Random passed in, so the same seed reproduces the same texture. The
 * returned RenderTexture belongs to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UI;

[ExcludeFromCodeCoverage]
public class CharacterColouring : ScriptableObject {
    
    private static CharacterColouring __instance;

    public static CharacterColouring Instance {
        get {
            if (__instance == null) {
                // If the asset is not found, the field stays null and the next access tries the
                // load again.
                __instance = (CharacterColouring) Resources.Load("Characters/Colours/CharacterColouring");
            }

            return __instance;
        }
    }

    [Serializable] 
    public class TexturePortion {
        public string name;

        public Vector2 uv;
        public Vector2 portionSize;
        public float sourceY;
        
        public Texture sourceTexture;
        public int options;

        /// <summary>
        /// Picks one of `options` cells laid side by side, each portionSize wide, in a row that
        /// starts sourceY pixels from the top. The y values are flipped to bottom-up and the result
        /// is normalised to UVs. For example, a 32x16 cell on a 256-tall texture at sourceY 0 and
        /// index 2 covers pixels x 64 to 96 and y 240 to 256.
        /// </summary>
        public Rect GetPortionToGrabFrom(System.Random rand) {
            var index = rand.Next(options);
            var rect = Rect.MinMaxRect(index * portionSize.x, sourceTexture.height - (sourceY + portionSize.y), (index + 1) * portionSize.x, sourceTexture.height - sourceY);

            var invUs = new Vector2(1f / sourceTexture.width, 1f / sourceTexture.height);
            rect.min = Vector2.Scale(rect.min, invUs);
            rect.max = Vector2.Scale(rect.max, invUs);

            return rect;
        }
    }

    public float greyscaleVariation = 0.85f, redVariation = 0.93f, greenVariation = 0.93f, blueVariation = 0.93f;

    public List<TexturePortion> portions;

    /// <summary>
    /// Never returns null: an unknown name adds a new empty portion to the list.
    /// </summary>
    public TexturePortion GetPortionWithName(string name) {
        foreach (var portion in portions) {
            if (portion.name == name) {
                return portion;
            }
        }
        
        var newPortion = new TexturePortion {name = name};
        portions.Add(newPortion);
        return newPortion;
    }

    public RenderTexture MakeTextureForRandomNumber(System.Random rand, string costumeTextureName) {
        var mat = GlobalReferences.Instance.characterMaterial;
        var costumeTexture = mat.mainTexture;
        var outTex = new RenderTexture(costumeTexture.width, costumeTexture.height, 0, RenderTextureFormat.Default);
        outTex.wrapMode = TextureWrapMode.Clamp;
        outTex.filterMode = FilterMode.Point;
        outTex.anisoLevel = 0;
        outTex.Create();

        Graphics.Blit(costumeTexture, outTex);

        GL.PushMatrix();
        // With top set to 0, y grows downward, so each portion's uv is read as pixels from the
        // top-left.
        GL.LoadPixelMatrix(0, costumeTexture.width, costumeTexture.height, 0f);
        // The previously active render target is saved here and restored after drawing.
        var prevRT = RenderTexture.active;
        Graphics.SetRenderTarget(outTex);

        foreach (var portion in portions) {
            var sourceTexture = portion.sourceTexture;

            if (sourceTexture != null) {
                var x = Mathf.RoundToInt(portion.uv.x);
                var y = Mathf.RoundToInt(portion.uv.y);

                var outRect = Rect.MinMaxRect(x, y, x + portion.portionSize.x, y + portion.portionSize.y);
                var inRect = portion.GetPortionToGrabFrom(rand);


                var col = Color.white;
                // Each channel is the product of a shared grey factor, halved, and its own random
                // factor.
                var shadeCol = (Utils.NextScalar(rand, greyscaleVariation) * 0.5f);
                col.r *= Utils.NextScalar(rand, redVariation) * shadeCol;
                col.g *= Utils.NextScalar(rand, greenVariation) * shadeCol;
                col.b *= Utils.NextScalar(rand, blueVariation) * shadeCol;

                // Zero border values draw the source rectangle stretched over the whole output
                // rectangle.
                Graphics.DrawTexture(outRect, sourceTexture, inRect, 0, 0, 0, 0, col);
            }
        }

        GL.PopMatrix();
        RenderTexture.active = prevRT;
        return outTex;
    }

    private void Start() {
        
    }

    private void Update() {
        
    }
}
