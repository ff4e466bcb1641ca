// Replacement for 2D Toolkit (tk2d): plays clips of its Library on the sprite of its GameObject over game time.
using System;
using UnityEngine;

/// <summary>
/// Unlike the tk2d class, there is no playAutomatically flag and no Start that plays the default
/// clip, so nothing runs until some code calls Play.
/// </summary>
public class tk2dSpriteAnimator : MonoBehaviour
{
    [SerializeField]
    private tk2dSpriteAnimation library;
    [SerializeField]
    private int defaultClipId;

    [NonSerialized]
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    [NonSerialized]
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

    [NonSerialized]
    private tk2dSpriteAnimationClip _currentClip;
    [NonSerialized]
    private float _clipTime; // in frames
    [NonSerialized]
    private float _clipFps;
    [NonSerialized]
    private int _shownStep = -1;
    [NonSerialized]
    private bool _playing;

    public tk2dSpriteAnimation Library
    {
        get { return library; }
        set { library = value; }
    }

    public tk2dBaseSprite Sprite
    {
        get { return GetComponent<tk2dBaseSprite>(); }
    }

    public bool Playing
    {
        get { return _playing; }
    }

    public tk2dSpriteAnimationClip CurrentClip
    {
        get { return _currentClip; }
    }

    // Overrides the clip's fps until the next Play.
    public float ClipFps
    {
        get { return _clipFps; }
        set
        {
            if (_currentClip != null)
            {
                _clipFps = value > 0f ? value : _currentClip.fps;
            }
        }
    }

    public float ClipTimeSeconds
    {
        get { return _clipTime / (_clipFps > 0f ? _clipFps : _currentClip.fps); }
    }

    private tk2dSpriteAnimationClip DefaultClip
    {
        get
        {
            return library != null && defaultClipId >= 0 && defaultClipId < library.clips.Length
                ? library.clips[defaultClipId]
                : null;
        }
    }

    public bool IsPlaying(string name)
    {
        return _playing && _currentClip != null && _currentClip.name == name;
    }

    public void Play()
    {
        Play(_currentClip ?? DefaultClip);
    }

    public void Play(string name)
    {
        Play(ClipByName(name));
    }

    public void Play(tk2dSpriteAnimationClip clip)
    {
        Begin(clip, 0f);
    }

    public void PlayFrom(tk2dSpriteAnimationClip clip, float clipStartTime)
    {
        Begin(clip, clip == null ? 0f : clipStartTime * clip.fps);
    }

    public void PlayFromFrame(int frame)
    {
        Begin(_currentClip ?? DefaultClip, frame);
    }

    public void PlayFromFrame(string name, int frame)
    {
        Begin(ClipByName(name), frame);
    }

    public void Stop()
    {
        _playing = false;
    }

    // Shows a frame of the current clip (raising its event) without changing the playing state.
    public void SetFrame(int currFrame)
    {
        if (_currentClip == null)
        {
            _currentClip = DefaultClip;
        }

        _clipTime = currFrame % _currentClip.frames.Length;
        _shownStep = -1;
        ShowFrames();
    }

    private void Update()
    {
        if (!_playing)
        {
            return;
        }

        tk2dSpriteAnimationClip clip = _currentClip;
        _clipTime += Time.deltaTime * _clipFps;
        ShowFrames();
        if (_currentClip == clip && _playing && clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once
            && _clipTime >= clip.frames.Length)
        {
            _playing = false;
            if (AnimationCompleted != null)
            {
                AnimationCompleted(this, clip);
            }
        }
    }

    private tk2dSpriteAnimationClip ClipByName(string name)
    {
        tk2dSpriteAnimationClip clip = library == null ? null : library.GetClipByName(name);
        if (clip == null)
        {
            Debug.LogError("Unable to find clip named '" + name + "' in library of " + this.name);
        }

        return clip;
    }

    private void Begin(tk2dSpriteAnimationClip clip, float clipTime)
    {
        if (clip == null || clip.frames.Length == 0)
        {
            return;
        }

        tk2dSpriteAnimationClip.WrapMode mode = clip.wrapMode;
        if (mode == tk2dSpriteAnimationClip.WrapMode.Single)
        {
            clipTime = 0f;
        }
        else if (mode == tk2dSpriteAnimationClip.WrapMode.RandomFrame || mode == tk2dSpriteAnimationClip.WrapMode.RandomLoop)
        {
            clipTime = UnityEngine.Random.Range(0, clip.frames.Length);
        }

        _currentClip = clip;
        _clipFps = clip.fps;
        _clipTime = clipTime;
        _playing = mode != tk2dSpriteAnimationClip.WrapMode.Single && mode != tk2dSpriteAnimationClip.WrapMode.RandomFrame;
        _shownStep = -1;
        ShowFrames();
    }

    // Shows every frame stepped over since the last shown one and raises their events.
    private void ShowFrames()
    {
        tk2dSpriteAnimationClip clip = _currentClip;
        int step = (int)_clipTime;
        if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once)
        {
            step = Mathf.Min(step, clip.frames.Length - 1);
        }

        for (int s = _shownStep < 0 ? step : _shownStep + 1; s <= step; s++)
        {
            _shownStep = s;
            int index = FrameAt(clip, s);
            tk2dSpriteAnimationFrame frame = clip.frames[index];
            tk2dBaseSprite sprite = Sprite;
            if (sprite != null)
            {
                if (frame.spriteCollection != null)
                {
                    sprite.Collection = frame.spriteCollection;
                }

                sprite.spriteId = frame.spriteId;
            }

            if (frame.triggerEvent && AnimationEventTriggered != null)
            {
                AnimationEventTriggered(this, clip, index);
                if (_currentClip != clip || _shownStep != s)
                {
                    return; // the handler started another clip
                }
            }
        }
    }

    private static int FrameAt(tk2dSpriteAnimationClip clip, int step)
    {
        int count = clip.frames.Length;
        switch (clip.wrapMode)
        {
            case tk2dSpriteAnimationClip.WrapMode.Once:
                return Mathf.Min(step, count - 1);
            case tk2dSpriteAnimationClip.WrapMode.Single:
                return 0;
            case tk2dSpriteAnimationClip.WrapMode.LoopSection:
                return step < clip.loopStart ? step : clip.loopStart + (step - clip.loopStart) % (count - clip.loopStart);
            case tk2dSpriteAnimationClip.WrapMode.PingPong:
                int period = Mathf.Max(1, 2 * count - 2);
                int frame = step % period;
                return frame < count ? frame : period - frame;
            default:
                return step % count;
        }
    }
}
