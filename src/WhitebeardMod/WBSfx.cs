using System.Collections.Generic;
using UnityEngine;
using WhitebeardMod;

/// <summary>
/// Plays the mod's sounds from the survivor's bundle, scaled by the volume setting. The instance
/// the plug-in adds moves following voices and cleans up finished and stopped ones.
/// </summary>
public sealed class WBSfx : MonoBehaviour
{
    /// <summary>
    /// Set by the survivor once its bundle is loaded; clips are looked up in it by name.
    /// </summary>
    public static AssetBundle bundle;
    private static WBSfx instance;
    private readonly List<Voice> voices = new List<Voice>();

    public sealed class Voice
    {
        internal AudioSource source;
        internal Transform follow;
        private bool isStopped;
        /// <summary>
        /// Setting this stops the sound at once; the next Update frees it.
        /// </summary>
        public bool stopped
        {
            get { return isStopped; }
            set { isStopped = value; if (value && source) source.Stop(); }
        }
    }

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>
    /// A maxDistance of 0 is heard everywhere (2D); otherwise the sound fades out linearly up to
    /// that distance. Returns null when the clip or the instance is missing.
    /// </summary>
    public static Voice Play(string sound, Vector3 position, Transform follow, float volume, float maxDistance)
    {
        AudioClip clip = bundle ? bundle.LoadAsset<AudioClip>(sound) : null;
        if (!instance || !clip) return null;
        AudioSource source = new GameObject("WB Sfx " + sound).AddComponent<AudioSource>();
        source.transform.position = follow ? follow.position : position;
        source.clip = clip;
        source.playOnAwake = false;
        source.volume = Mathf.Clamp01(volume * WhitebeardPlugin.WhitebeardVolume.Value / 100f);
        source.spatialBlend = maxDistance > 0f ? 1f : 0f;
        if (maxDistance > 0f) { source.rolloffMode = AudioRolloffMode.Linear; source.maxDistance = maxDistance; }
        source.Play();
        Voice voice = new Voice { source = source, follow = follow };
        instance.voices.Add(voice);
        return voice;
    }

    private void Update()
    {
        for (int i = voices.Count - 1; i >= 0; i--)
        {
            Voice voice = voices[i];
            if (voice.stopped || !voice.source || !voice.source.isPlaying)
            {
                if (voice.source) Destroy(voice.source.gameObject);
                voices.RemoveAt(i);
            }
            else if (voice.follow) voice.source.transform.position = voice.follow.position;
        }
    }
}
