/*
 * Fallback character class that keeps every default hook of CharacterClassBase unchanged.
 */
using UI;
using UnityEngine;

public class GenericClass : CharacterClassBase
{
}
