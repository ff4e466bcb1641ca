/*
 * A scene singleton that routes sounds to separate AudioSources. UI clips and game one-shots go to
 * UiSource and GameSource as one-shots. The held point's catch sound goes to CatchSource, where it
 * can be stopped alone. Looping blows go to a pool of sources addressed by index handles. Two
 * flags decide muting: _isMuted follows the sound setting and mutes every source, while
 * _isGameMuted mutes only the game sources. Start applies the stored setting once.
 */
using System;
using UnityEngine;

public class SoundManager : SingletonBehaviour<SoundManager>
{
    // UI sounds (clicks, location in/out, repair).
    public AudioSource UiSource;
    // Game one-shots (dash, collisions, task completed, contact catches).
    public AudioSource GameSource;
    // The catch sound of the point the player holds; stopped on leaving it.
    public AudioSource CatchSource;
    // Looping blow sounds, one per PlayBlow handle.
    public AudioSource[] BlowSources;

    public AudioClip ClickClip;
    public AudioClip LocationInClip;
    public AudioClip LocationOutClip;
    public AudioClip RepairClip;
    public AudioClip DashClip;
    public AudioClip PositiveCollisionClip;
    public AudioClip NegativeCollisionClip;
    public AudioClip TaskCompletedClip;
    public AudioClip BlowClip;
    // Indexed by catch quality (Consts.Waypoint.CatchQualities: bad, good, perfect).
    public AudioClip[] CatchClips;

    [NonSerialized]
    private bool _isMuted;
    [NonSerialized]
    private bool _isGameMuted;

    #region UI sounds

    public void PlayClick()
    {
        UiSource.PlayOneShot(ClickClip);
    }

    public void PlayLocationIn()
    {
        UiSource.PlayOneShot(LocationInClip);
    }

    public void PlayLocationOut()
    {
        UiSource.PlayOneShot(LocationOutClip);
    }

    public void PlayRepair()
    {
        UiSource.PlayOneShot(RepairClip);
    }

    #endregion

    #region Game sounds

    public void PlayDash()
    {
        GameSource.PlayOneShot(DashClip);
    }

    public void PlayCatch(WaypointType type, int qualityIndex, bool isOnPoint = false)
    {
        // qualityIndex picks the clip directly, so it must lie within CatchClips.
        var clip = CatchClips[qualityIndex];

        if (isOnPoint)
        {
            // Setting the clip and calling Play replaces any catch sound still playing on
            // CatchSource, so StopCatch can end it. One-shots on GameSource overlap instead.
            CatchSource.clip = clip;
            CatchSource.Play();
        }
        else
        {
            GameSource.PlayOneShot(clip);
        }
    }

    public void StopCatch()
    {
        CatchSource.Stop();
    }

    public void PlayCollisionWithObject(bool isNegative)
    {
        GameSource.PlayOneShot(isNegative ? NegativeCollisionClip : PositiveCollisionClip);
    }

    public void PlayTaskCompleted()
    {
        GameSource.PlayOneShot(TaskCompletedClip);
    }

    // Returns the handle for StopBlow, -1 when every blow source is busy.
    public int PlayBlow()
    {
        // The handle is the index of the first idle source. Example: with three sources and the
        // first two busy, it returns 2.
        for (var i = 0; i < BlowSources.Length; i++)
        {
            var source = BlowSources[i];
            if (!source.isPlaying)
            {
                source.clip = BlowClip;
                // Looping keeps the source busy until StopBlow or StopGameSounds, so the pool slot
                // stays taken.
                source.loop = true;
                source.Play();
                return i;
            }
        }

        return -1;
    }

    public void StopBlow(int index)
    {
        // Ignoring a negative handle lets callers pass back the -1 from a full pool without
        // checking it.
        if (index >= 0)
        {
            BlowSources[index].Stop();
        }
    }

    public void StopGameSounds()
    {
        GameSource.Stop();
        CatchSource.Stop();

        foreach (var source in BlowSources)
        {
            source.Stop();
        }
    }

    #endregion

    #region Mute

    public void MuteGameSounds()
    {
        _isGameMuted = true;
        ApplyGameMute();
    }

    public void UnmuteGameSounds()
    {
        _isGameMuted = false;
        ApplyGameMute();
    }

    // isMuted follows Settings.IsSfxOn; game sounds muted by the pause stay muted until UnmuteGameSounds.
    public void GlobalMute(bool isMuted, bool isGameSoundsAffected)
    {
        // The flag is stored even when game sounds are not touched now, so the next Mute or Unmute
        // call applies it. Example: GlobalMute(true, false) followed by UnmuteGameSounds still
        // leaves game sources muted.
        _isMuted = isMuted;
        UiSource.mute = isMuted;

        if (isGameSoundsAffected)
        {
            ApplyGameMute();
        }
    }

    private void ApplyGameMute()
    {
        // Either flag mutes the game sources; only clearing both unmutes them.
        var mute = _isMuted || _isGameMuted;
        GameSource.mute = mute;
        CatchSource.mute = mute;

        foreach (var source in BlowSources)
        {
            source.mute = mute;
        }
    }

    #endregion

    private void Start()
    {
        // Applies the stored sound setting to UI and game sources at startup.
        GlobalMute(!Settings.IsSfxOn, true);
    }
}
