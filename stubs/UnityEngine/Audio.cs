// A plain stand-in for the Unity engine: sound. A device, so it plays nothing, but each source keeps what
// it was asked to play so that a run can read it back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1f;
        public float volume = 1f;
        public float spatialBlend;

        /// <summary>Each one-shot asked for: the clip, its volume scale and the source's pitch at the time.</summary>
        public readonly List<(AudioClip clip, float volumeScale, float pitch)> played = new List<(AudioClip, float, float)>();

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) => played.Add((clip, volumeScale, pitch));
    }

    public static class AudioListener
    {
        static AudioListener() => Engine.ResetHooks += () => { volume = 1f; pause = false; };

        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
