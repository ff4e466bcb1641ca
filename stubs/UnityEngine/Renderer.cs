// Stand-in for the Unity engine (UnityEngine): renderers, ParticleSystem, Animator and audio as state holders (nothing is drawn or heard).
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public float startWidth = 1f;
        public float endWidth = 1f;
    }

    /// <summary>Plays for <see cref="duration"/> seconds of game time after Play; alive while playing.</summary>
    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public float startRotation;
        [NonSerialized] private bool _playing;
        [NonSerialized] private float _stopTime;

        public float duration { get { return 1f; } }

        public bool isPlaying { get { return _playing && Time.time < _stopTime; } }

        public void Play(bool withChildren = true)
        {
            _playing = true;
            _stopTime = Time.time + duration;
        }

        public void Stop(bool withChildren = true) { _playing = false; }

        public void Clear(bool withChildren = true) { }

        public bool IsAlive(bool withChildren = true) { return isPlaying; }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            if (restart) Play(withChildren);
            _stopTime -= t;
        }
    }

    /// <summary>Keeps the normalized time it was told to play from.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] private float _normalizedTime;

        public void Play(string stateName, int layer, float normalizedTime)
        {
            _normalizedTime = normalizedTime;
        }

        public void Update(float deltaTime) { _normalizedTime += deltaTime; }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>Holds the clip and whether it is playing.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool mute;
        [NonSerialized] private bool _playing;

        public bool isPlaying { get { return _playing; } }

        public void Play() { _playing = true; }
        public void Stop() { _playing = false; }
        public void Pause() { _playing = false; }
        public void PlayOneShot(AudioClip clip) { }
    }
}
