/*
 * Plays looping music on one AudioSource and ramps its volume. Every volume change goes through
 * FadeTo, and Update advances it by linear interpolation toward a target that folds in the pause
 * and dying states. Changing tracks takes two phases: a fade down, then, once that fade ends,
 * Update calls StartTrack to swap the clip and fade back in. _isSwitching holds off other fades
 * during a switch. A track asked for in mid-switch only replaces _track.
 */
using System;
using UnityEngine;

public class MusicManager : SingletonBehaviour<MusicManager>
{
    public AudioSource Source;
    public AudioClip MenuTrack;
    public AudioClip PlateauTrack;
    // Indexed by Level.TrackIndex.
    public AudioClip[] LevelTracks;

    [NonSerialized]
    private AudioClip _track;
    /// <summary>
    /// Before Game is initialized PlayNext keeps this true. It becomes false only when PlayNext
    /// runs with the world active, so calls made while the world is hidden keep the previous
    /// choice.
    /// </summary>
    [NonSerialized]
    private bool _isMenu = true;
    [NonSerialized]
    private bool _isSwitching;
    [NonSerialized]
    private float _switchFadeInTime;
    [NonSerialized]
    private bool _isPaused;
    [NonSerialized]
    private bool _isDying;
    [NonSerialized]
    private float _volume;
    [NonSerialized]
    private float _fadeFrom;
    [NonSerialized]
    private float _fadeTo;
    [NonSerialized]
    private float _fadeTime;
    [NonSerialized]
    private float _fadeTimer;

    public bool IsFadeOut
    {
        get { return _isPaused || _isDying; }
    }

    private float TargetVolume
    {
        get
        {
            // Dying wins over pausing: with both set, the dying multiplier is used.
            if (_isDying)
            {
                return Consts.Music.DieFadeOutVolumeMultiplier;
            }

            return _isPaused ? Consts.Music.PauseVolumeMultiplier : 1f;
        }
    }

    // Menu track in the menus, else the level's track or the plateau track; nothing changes when it already plays.
    public void PlayNext(bool playMenuMusic = false)
    {
        if (playMenuMusic || !Game.IsInitialized)
        {
            _isMenu = true;
        }
        else if (World.Instance.gameObject.activeSelf)
        {
            _isMenu = false;
        }

        _isDying = false;

        if (_isMenu)
        {
            Switch(MenuTrack, Consts.Music.MenuTrackSwitchFadeOutTime, Consts.Music.MenuTrackSwitchFadeInTime);
        }
        else if (Game.Player.IsLevelPlateau)
        {
            Switch(PlateauTrack, Consts.Music.PlateauTrackSwitchFadeOutTime, Consts.Music.PlateauTrackSwitchFadeInTime);
        }
        else
        {
            var level = World.Levels[Game.Player.LevelIndex];
            Switch(LevelTracks[level.TrackIndex], Consts.Music.LevelTrackSwitchFadeOutTime, Consts.Music.LevelTrackSwitchFadeInTime);
        }
    }

    // The next track starts from its beginning after a fade-out, even when it is the same one.
    public void PlayJumpToNextLevel()
    {
        // If no Switch arrives before the fade ends, StartTrack stops the source with no clip, and
        // the next Switch then starts at once because Source.clip is null.
        _track = null;
        _switchFadeInTime = Consts.Music.LevelTrackSwitchFadeInTime;
        _isSwitching = true;
        FadeTo(0, Consts.Music.LevelTrackSwitchFadeOutTime);
    }

    public void FadeOutToPause()
    {
        _isPaused = true;
        FadeToTarget(Consts.Music.PauseFadeOutTime);
    }

    public void FadeInFromPause()
    {
        _isPaused = false;
        FadeToTarget(Consts.Music.PauseFadeInTime);
    }

    public void BeforeRestart(bool isInGame)
    {
        _isPaused = false;
        _isDying = false;
        FadeToTarget(Consts.Music.StartFadeInTime);
    }

    public void Mute(bool isMuted)
    {
        Source.mute = isMuted;
    }

    private void Switch(AudioClip track, float fadeOutTime, float fadeInTime)
    {
        // The clip keeps playing and only the volume returns to the target, unless a switch is
        // running.
        if (track == _track)
        {
            FadeToTarget(Consts.Music.StartFadeInTime);
            return;
        }

        _track = track;
        _switchFadeInTime = fadeInTime;

        // A fade-out is already under way; when it ends, StartTrack plays the track just stored.
        if (_isSwitching)
        {
            return;
        }

        if (Source.clip == null)
        {
            StartTrack();
            return;
        }

        _isSwitching = true;
        FadeTo(TargetVolume * Consts.Music.TrackSwitchFadeOutVolumeMultiplier, fadeOutTime);
    }

    private void StartTrack()
    {
        _isSwitching = false;
        Source.Stop();
        Source.clip = _track;
        Source.loop = true;

        if (_track != null)
        {
            Source.Play();
        }

        FadeTo(TargetVolume, _switchFadeInTime);
    }

    private void FadeToTarget(float time)
    {
        if (!_isSwitching)
        {
            FadeTo(TargetVolume, time);
        }
    }

    private void FadeTo(float volume, float time)
    {
        // A repeated request for the volume already being faded to, or already reached, leaves the
        // running fade alone instead of restarting its timer.
        if (_fadeTo == volume && (_fadeTimer < _fadeTime || _volume == volume))
        {
            return;
        }

        _fadeFrom = _volume;
        _fadeTo = volume;
        _fadeTime = time;
        _fadeTimer = 0;
    }

    private void Update()
    {
        if (_fadeTimer < _fadeTime)
        {
            _fadeTimer += Time.deltaTime;
            // The last step lands exactly on _fadeTo. From 1 to 0.5 over 0.5 s, the volume is 0.75
            // after 0.25 s.
            _volume = _fadeTimer < _fadeTime ? Mathf.Lerp(_fadeFrom, _fadeTo, _fadeTimer / _fadeTime) : _fadeTo;
            Source.volume = _volume;
        }
        else if (_isSwitching)
        {
            // The quiet point of the switch has been reached, so the new clip starts and fades in.
            StartTrack();
        }
    }

    private void Start()
    {
        Mute(!Settings.IsMusicOn);
        Game.Player.StateChanged += Player_StateChanged;
    }

    private void Player_StateChanged(Player sender, StateChangedEventArgs<PlayerState> e)
    {
        if (e.State == PlayerState.Dying)
        {
            _isDying = true;
            FadeToTarget(Consts.Music.DieFadeOutTime);
        }
    }
}
