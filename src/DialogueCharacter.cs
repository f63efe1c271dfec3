/*
 * Serializable per-speaker data (name, name color, talk sound), collected in a ScriptableObject
 * asset that the dialogue manager searches by name.
 */
using System;
using UnityEngine;

// --- CHARACTER DATABASE ---
[Serializable]
public class DialogueCharacter
{    
    public string characterName = "Character";
    public Color nameColor = Color.white;
    public AudioClip talkSFX;
    /// <summary>
    /// Volume scale, 0 to 1, for each talk sound.
    /// </summary>
    [Range(0, 1)] public float sfxVolume = 0.6f; 
}

[CreateAssetMenu(fileName = "CharacterDatabase", menuName = "Dialogue/Character Database")]
public class DialogueCharacterDatabase : ScriptableObject
{
    public System.Collections.Generic.List<DialogueCharacter> characters = new System.Collections.Generic.List<DialogueCharacter>();
}
