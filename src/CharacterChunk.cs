/*
 * An empty ScriptableObject type with no fields or behaviour of its own.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[ExcludeFromCodeCoverage]
class CharacterChunk : ScriptableObject {
}
