using UnityEngine;

/// <summary>
/// The bitmap (PCF) font that FontRenderer and NumericCounter draw with: one mesh per glyph and
/// each glyph's advance (DWidth) in font texels, on a font 10 texels high. The font file is art that
/// isn't here, so every glyph is the same blank mesh with the same advance, the width of a counter
/// digit; text still lays out and reads back.
/// </summary>
public class PCFFont
{
    const int placeholderDWidth = 8;

    static PCFFont instance;

    public static PCFFont Instance
    {
        get
        {
            if (instance == null || instance.glyphMesh == null)
            {
                instance = new PCFFont();
            }
            return instance;
        }
    }

    public int size = 10;
    public Material sharedMaterial = new Material();
    /// <summary>
    /// The material for text on the world and ground layers.
    /// </summary>
    public Material sharedMaterial_Flyback = new Material();

    Mesh glyphMesh = new Mesh();

    public int GetDWidthForGlyph(int codepoint)
    {
        return placeholderDWidth;
    }

    /// <summary>
    /// Glyphs are ready once the font has built them; the placeholder glyphs are all ready at once.
    /// </summary>
    public bool HasProcessedGlyph(int codepoint)
    {
        return true;
    }

    public Mesh ReferenceMesh(int codepoint)
    {
        return glyphMesh;
    }

    /// <summary>
    /// Called each frame to build glyphs still waiting; the placeholder font has none.
    /// </summary>
    public void Update()
    {
    }
}
