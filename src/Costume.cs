/*
 * A menu-creatable asset describing a costume: its model, display title, body properties,
 * per-piece overrides and lighting states.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class Costume : ScriptableObject
{
    public GameObject costumeModel;
    public string title;
    public string[] blankOverrideEveryPieceExcept;
    
    public Character.NamedBodyProperties[] bodyProperties;
    public CharacterPieceOverrides[] characterPieceOverrides;
    public LightingStateFile[] lightingSettings;
    
    [System.Serializable]
    public class CharacterPieceOverrides
    {
        public string pieceToOverride;
        public CharacterPiece[] pieces;
    }

    public static Costume Instance
    {
        get { 
            return null; 
        }
    }

    /// <summary>
    /// Returns a fixed default title whenever Instance is null.
    /// </summary>
    public static string ActiveTitle
    {
        get
        {
            if (Instance != null)
                return Instance.title;
            return "Street Clothes";
        }
    }
}
