using System;

/// <summary>
/// One piece of a costume override; the costume data only lists them.
/// </summary>
[Serializable]
public class CharacterPiece
{
}
