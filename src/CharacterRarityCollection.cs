/*
 * Groups the character properties that share one rarity value.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterRarityCollection
{
	public int rarity;
	public List<CharacterProperties> list = new List<CharacterProperties>();
}
