/*
 * Animates a ring of sprite parts around the player body by sliding each part's local position
 * between its rest position and precomputed target positions, in response to player state changes.
 * Init records rest positions, derives each target as a fraction of the way toward a fixed extreme
 * position, and subscribes to the player's StateChanged event. Each play method gives the per-part
 * tweens new targets and switches an internal state. Update advances every tween each frame, then
 * uses the state and whether any tween is still moving to chain into the next state. In Stopped
 * the component disables itself, so Unity stops calling Update until the next animation.
 */
using System;
using UnityEngine;

public class PlayerAnimator : CachedBehaviour {
    private enum State {
        Stopped,
        CatchOpening,
        Closing,
        FollowDirection,
        Dash,
        Dying
    }

    /// <summary>
    /// One tween per part: moves Part's local XY from StartPos to EndPos with SmoothStep as Lerp
    /// runs from 0 to 1. A Lerp of 1 or more means idle.
    /// </summary>
    private class AnimationDetail {
        public readonly Transform Part;
        public Vector2 StartPos;
        public Vector2 EndPos;
        public float Lerp;

        float _speed;

        public AnimationDetail(Transform part) {
            Part = part;
        }

        public void Stop() {
            Lerp = 1;
        }

        public void Play(Vector2 endPos, float speed, bool canOverrideSpeed = false) {
            // Asking again for the same target while the tween runs is ignored, so it is not
            // restarted from mid-flight. canOverrideSpeed forces a restart with the new speed.
            if (Lerp < 1 && endPos == EndPos && !canOverrideSpeed) {
                return;
            }

            var pos = (Vector2)Part.localPosition;
            // Already at the target, so the tween is marked finished rather than starting a
            // zero-length move.
            if (pos == endPos) {
                Stop();
                return;
            }

            StartPos = pos;
            EndPos = endPos;
            _speed = speed;
            Lerp = 0;
        }

        public bool Update(float deltaTime) {
            if (Lerp < 1) {
                // Speed is in whole tweens per second, so 1/0.17 finishes in about 0.17 s. Lerp
                // may overshoot 1, but Mathf.SmoothStep clamps it, so the last frame lands exactly
                // on EndPos.
                Lerp += _speed * deltaTime;
                Part.ReplaceXYLocal(Mathf.SmoothStep(StartPos.x, EndPos.x, Lerp), Mathf.SmoothStep(StartPos.y, EndPos.y, Lerp));
            }

            // Returns true while still moving; Update combines these results to decide when a
            // state has finished.
            return Lerp < 1;
        }
    }

    /// <summary>
    /// Amplitudes are fractions of the distance from a part's rest position to its max position,
    /// and values above 1 overshoot it. Speeds are reciprocals of durations in seconds.
    /// </summary>
    const float CatchAmplitude = 0.7f;
    const float CatchSpeed = 1/0.17f;
    const float DashFrontAmplitude = 0.1f;
    const float DashFrontNearestAmplitude = 0.2f;
    const float DashBackAmplitude = 1.8f;
    const float DashBackNearestAmplitude = 0.9f;
    /// <summary>
    /// The body offset during a dash, as a multiple of Player.BodyRadius.
    /// </summary>
    const float DashBodyMovementPercent = 1.1f;
    const float DashOpenSpeed = 1/0.1f;
    const float DashCloseSpeed = 1/0.4f;
    const float FollowDirectionNearestAmplitude = 0.3f;
    const float FollowDirectionOpenSpeed = 1/0.15f;
    const float FollowDirectionCloseSpeed = 1/0.35f;
    const float JumpCloseSpeed = 1/0.9f;

    public tk2dSprite[] Parts;

    /// <summary>
    /// Static, so shared by every instance; each Init overwrites them.
    /// </summary>
    static Vector2[] _startPositions;
    static Vector2[] _maxPositions;
    Vector2[] _catchPositions;
    Vector2[] _followNearestPositions;
    Vector2[] _dashFrontPositions;
    Vector2[] _dashFrontNearestPositions;
    Vector2[] _dashBackPositions;
    Vector2[] _dashBackNearestPositions;

    [NonSerialized] bool _isInitialized;
    [NonSerialized] float _catchOpeningLerp = 1;
    /// <summary>
    /// float.MaxValue means no dash. A value from 0 to 1 is the opening phase and 1 to 2 is the
    /// return; IsPlayingDash tests below 2.
    /// </summary>
    [NonSerialized] float _dashLerp = float.MaxValue;
    /// <summary>
    /// Stays zero, so the dash offset goes from rest out to _dashEndValue and back.
    /// </summary>
    [NonSerialized] Vector2 _dashStartValue = Vector2.zero;
    [NonSerialized] Vector2 _dashEndValue;
    [NonSerialized] float _angleBetweenParts;
    /// <summary>
    /// -1 forces FollowDirection to re-target on its next call.
    /// </summary>
    [NonSerialized] int _lastDirectionIndex = -1;
    [NonSerialized] static AnimationDetail[] _details;
    [NonSerialized] State _state;
    [NonSerialized] int[] _regularPartSpriteIds;
    [NonSerialized] int[] _blurryPartSpriteIds;

    /// <summary>
    /// Runs only once; Stop calls it, and it must run before any play method because they all use
    /// _details.
    /// </summary>
    public void Init() {
        if (_isInitialized) { return; }
        _isInitialized = true;

        ChangeState(State.Stopped);
        _regularPartSpriteIds = new int[Parts.Length];
        _blurryPartSpriteIds = new int[Parts.Length];

        _startPositions = new Vector2[Parts.Length];
        for (var i = 0; i < _startPositions.Length; i++) {
            _startPositions[i] = Parts[i].transform.localPosition;
            _regularPartSpriteIds[i] = Parts[i].spriteId;
            // The blurry variant is looked up by the current sprite's name plus "Blurry".
            _blurryPartSpriteIds[i] = Parts[i].GetSpriteIdByName(Parts[i].CurrentSprite.name + "Blurry");
        }

        // Indices 0 to 5 are fixed here, so this needs exactly six parts. Parts 0 and 3 keep their
        // rest x and move only vertically.
        _maxPositions = new[] {
            new Vector2(_startPositions[0].x, 34),
            new Vector2(27, 10),
            new Vector2(28, -22),
            new Vector2(_startPositions[3].x, -27),
            new Vector2(-28, -22),
            new Vector2(-27, 10)
        };

        _catchPositions = new Vector2[_maxPositions.Length];
        _followNearestPositions = new Vector2[_maxPositions.Length];
        _dashFrontPositions = new Vector2[_maxPositions.Length];
        _dashFrontNearestPositions = new Vector2[_maxPositions.Length];
        _dashBackPositions = new Vector2[_maxPositions.Length];
        _dashBackNearestPositions = new Vector2[_maxPositions.Length];

        for (var i = 0; i < _catchPositions.Length; i++) {
            var startPos = _startPositions[i];
            // Example: a rest position of (10,5) with max (27,10) gives an amplitude of (17,5) and
            // a catch target of (10,5)+(17,5)*0.7 = (21.9,8.5).
            var amplitude = _maxPositions[i] - _startPositions[i];
            _catchPositions[i] = startPos + amplitude * CatchAmplitude;
            _followNearestPositions[i] = startPos + amplitude * FollowDirectionNearestAmplitude;
            _dashFrontPositions[i] = startPos + amplitude * DashFrontAmplitude;
            _dashFrontNearestPositions[i] = startPos + amplitude * DashFrontNearestAmplitude;
            _dashBackPositions[i] = startPos + amplitude * DashBackAmplitude;
            _dashBackNearestPositions[i] = startPos + amplitude * DashBackNearestAmplitude;
        }

        // With six parts this is 60 degrees, used to map a direction angle to a part index.
        _angleBetweenParts = 360f/Parts.Length;

        _details = new AnimationDetail[Parts.Length];
        for (var i = 0; i < _details.Length; i++) {
            _details[i] = new AnimationDetail(Parts[i].transform);
        }

        // Player state changes drive catch, dying and closing, via Player_StateChanged.
        Game.Player.StateChanged += Player_StateChanged;
    }

    /// <summary>
    /// Snaps every part straight to rest, with no tween.
    /// </summary>
    public void Stop() {
        Init();

        StopDash();
        _lastDirectionIndex = -1;
        ChangeState(State.Stopped);

        for (var i = 0; i < _details.Length; i++) {
            _details[i].Stop();
            Parts[i].transform.ReplaceXYLocal(_startPositions[i]);
        }
    }

    /// <summary>
    /// Only acts while a dash is running: it zeroes the body and trail container offsets and
    /// restores the normal sprites.
    /// </summary>
    void StopDash() {
        if (IsPlayingDash()) {
            _dashLerp = float.MaxValue;
            Game.Player.BodyContainer.ReplaceXYLocal(0, 0);
            Game.Player.TrailContainer.ReplaceXYLocal(0, 0);
            SetRegularPartSprites();
        }
    }

    void SetRegularPartSprites() {
        for (var i = 0; i < Parts.Length; i++) {
            Parts[i].SetSprite(_regularPartSpriteIds[i]);
        }
    }

    public bool IsPlayingDash() {
        return _dashLerp < 2;
    }

    /// <summary>
    /// Opens all parts toward their catch positions. On a point, it also aims at the rotation
    /// direction without closing other parts, since they are opening. Update(0) applies the first
    /// frame at once without advancing time.
    /// </summary>
    public void PlayCatch() {
        for (var i = 0; i < _details.Length; i++) {
            _details[i].Play(_catchPositions[i], CatchSpeed);
        }

        if (Game.Player.State == PlayerState.OnPoint) {
            FollowDirection(false);
        }

        // A timer separate from the tweens: once it reaches 1, after about 0.17 s, Update closes
        // all parts.
        _catchOpeningLerp = 0;
        ChangeState(State.CatchOpening);
        Update(0);
    }

    /// <summary>
    /// The part facing the dash and its neighbours move slightly out, and the opposite three move
    /// far out (1.8 passes the max). Override is on, so every one of them restarts at dash speed.
    /// </summary>
    public void PlayDash(Vector2 directionNormalized) {
        var directionIndex = GetDirectionPartIndex(directionNormalized);
        _details[directionIndex].Play(_dashFrontPositions[directionIndex], DashOpenSpeed, true);

        var nextIndex = GetNextPartIndex(directionIndex);
        _details[nextIndex].Play(_dashFrontNearestPositions[nextIndex], DashOpenSpeed, true);

        var prevIndex = GetPrevPartIndex(directionIndex);
        _details[prevIndex].Play(_dashFrontNearestPositions[prevIndex], DashOpenSpeed, true);

        // Half a turn away: with six parts, part 1 maps to part 4 and part 4 to (4+3)%6 = 1.
        var oppositeDirectionIndex = (directionIndex + Parts.Length/2) % Parts.Length;
        _details[oppositeDirectionIndex].Play(_dashBackPositions[oppositeDirectionIndex], DashOpenSpeed, true);

        var oppositeNextIndex = GetNextPartIndex(oppositeDirectionIndex);
        _details[oppositeNextIndex].Play(_dashBackNearestPositions[oppositeNextIndex], DashOpenSpeed, true);

        var oppositePrevIndex = GetPrevPartIndex(oppositeDirectionIndex);
        _details[oppositePrevIndex].Play(_dashBackNearestPositions[oppositePrevIndex], DashOpenSpeed, true);

        _dashLerp = 0;
        _dashEndValue = directionNormalized*(DashBodyMovementPercent*Game.Player.BodyRadius);
        
        for (var i = 0; i < Parts.Length; i++) {
            Parts[i].SetSprite(_blurryPartSpriteIds[i]);
        }
        ChangeState(State.Dash);
        Update(0);
    }

    /// <summary>
    /// Opens every part to its max position; Update returns to Stopped once all of them stop
    /// moving.
    /// </summary>
    public void PlayDying() {
        for (var i = 0; i < _details.Length; i++) {
            _details[i].Play(_maxPositions[i], CatchSpeed);
        }

        ChangeState(State.Dying);
    }

    /// <summary>
    /// Every state change resets _lastDirectionIndex so following re-targets. Disabling the
    /// component in Stopped stops Unity calling Update.
    /// </summary>
    void ChangeState(State state) {
        _state = state;
        _lastDirectionIndex = -1;
        enabled = state != State.Stopped;

        if (state == State.Stopped) {
            StopDash();
        }
    }

    void CloseAll(float speed) {
        ChangeState(State.Closing);
        for (var i = 0; i < _details.Length; i++) {
            // Override is on, so the closing speed replaces whatever speed a running tween had.
            _details[i].Play(_startPositions[i], speed, true);
        }
    }

    void Update() {
        Update(Time.deltaTime);
    }

    /// <summary>
    /// Tweens advance first, so isChanging reflects this frame before the state checks below use
    /// it.
    /// </summary>
    void Update(float deltaTime) {
        var isChanging = false;
        for (var i = 0; i < _details.Length; i++) {
            if (_details[i].Update(deltaTime)) {
                isChanging = true;
            }
        }

        if (IsPlayingDash()) {
            var bodyPos = Game.Player.transform.localPosition;
            // The opening phase takes 0.1 s. In the else branch, _dashLerp - 1 maps 1..2 to 0..1,
            // bringing the offset back over 0.4 s.
            if (_dashLerp < 1) {
                _dashLerp += deltaTime*DashOpenSpeed;

                var value = new Vector2(bodyPos.x + Mathf.SmoothStep(_dashStartValue.x, _dashEndValue.x, _dashLerp),
                                        bodyPos.y + Mathf.SmoothStep(_dashStartValue.y, _dashEndValue.y, _dashLerp));
                Game.Player.BodyContainer.ReplaceXY(value);
                Game.Player.TrailContainer.ReplaceXY(value);
            } else {
                _dashLerp += deltaTime*DashCloseSpeed;

                var value = new Vector2(bodyPos.x + Mathf.SmoothStep(_dashEndValue.x, _dashStartValue.x, _dashLerp - 1),
                                        bodyPos.y + Mathf.SmoothStep(_dashEndValue.y, _dashStartValue.y, _dashLerp - 1));
                Game.Player.BodyContainer.ReplaceXY(value);
                Game.Player.TrailContainer.ReplaceXY(value);

                // Sprites return halfway through the return phase. Checking part 0 alone keeps the
                // swap from repeating every frame.
                if (_dashLerp >= 1.5f && Parts[0].spriteId != _regularPartSpriteIds[0]) {
                    SetRegularPartSprites();
                }
            }
        }

        switch (_state) {
            case State.CatchOpening:
                _catchOpeningLerp += deltaTime*CatchSpeed;
                // CloseAll sets Closing, and on a point the state moves straight on to
                // FollowDirection. The closing tweens keep running, and following re-targets only
                // the three parts it aims.
                if (_catchOpeningLerp >= 1) {
                    CloseAll(CatchSpeed);

                    if (Game.Player.State == PlayerState.OnPoint) {
                        ChangeState(State.FollowDirection);
                    }
                }
                break;
            case State.Closing:
                // Closing ends only when every tween is idle.
                if (!isChanging) {
                    if (Game.Player.State == PlayerState.OnPoint) {
                        ChangeState(State.FollowDirection);
                    } else {
                        ChangeState(State.Stopped);
                    }
                }
                break;
            case State.Dying:
                if (!isChanging) {
                    ChangeState(State.Stopped);
                }
                break;
            case State.FollowDirection:
                FollowDirection(true);
                break;
            case State.Dash:
                // Once the dash tweens have fully opened, all parts close at the slower dash
                // speed; the body offset keeps running on its own.
                if (!isChanging) {
                    CloseAll(DashCloseSpeed);
                }
                break;
        }
    }

    int GetDirectionPartIndex(Vector2 direction) {
        // The angle from the body's up vector divided by 60 gives the nearest part. If it rounds
        // to 6 (for example 350/60 = 5.83), it wraps to part 0.
        var angle = ((Vector2)Game.Player.BodyContainer.up).Angle(direction);
        var index = MathExtensions.RoundArithmetic(angle/_angleBetweenParts);
        if (index == Parts.Length) {
            index = 0;
        }
        return index;
    }

    int GetNextPartIndex(int index) {
        return (index + 1) % Parts.Length;
    }

    int GetPrevPartIndex(int index) {
        // Wraps part 0 back to the last part.
        return index == 0 ? Parts.Length - 1 : index - 1;
    }

    /// <summary>
    /// Re-targets only when the aimed part changes, so calling it every frame does not restart
    /// tweens. The aimed part opens fully and its neighbours partly. A neighbour still at rest uses
    /// the faster open speed, and one already displaced uses the slower close speed.
    /// </summary>
    void FollowDirection(bool canCloseInactive) {
        // A zero direction leaves the parts where they are.
        if (Game.Player.RotationForceDirection != Vector2.zero) {
            var directionIndex = GetDirectionPartIndex(Game.Player.RotationForceDirection);

            if (directionIndex != _lastDirectionIndex) {
                _lastDirectionIndex = directionIndex;

                var nextPartIndex = GetNextPartIndex(directionIndex);
                var prevPartIndex = GetPrevPartIndex(directionIndex);

                _details[directionIndex].Play(_maxPositions[directionIndex], FollowDirectionOpenSpeed);

                var pos = (Vector2)_details[nextPartIndex].Part.localPosition;
                _details[nextPartIndex].Play(_followNearestPositions[nextPartIndex], pos == _startPositions[nextPartIndex]
                                                                                         ? FollowDirectionOpenSpeed
                                                                                         : FollowDirectionCloseSpeed);

                pos = (Vector2) _details[prevPartIndex].Part.localPosition;
                _details[prevPartIndex].Play(_followNearestPositions[prevPartIndex], pos == _startPositions[prevPartIndex]
                                                                                         ? FollowDirectionOpenSpeed
                                                                                         : FollowDirectionCloseSpeed);

                // PlayCatch passes false so the catch opening of the other parts is not undone.
                if (canCloseInactive) {
                    for (var i = 0; i < _details.Length; i++) {
                        if (i != directionIndex && i != nextPartIndex && i != prevPartIndex) {
                            _details[i].Play(_startPositions[i], FollowDirectionCloseSpeed);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// On a point it refreshes the joystick, then catches. Dying or zero health plays dying. Any
    /// other change closes the parts over about 0.9 s, but only while following a direction.
    /// </summary>
    void Player_StateChanged(Player sender, StateChangedEventArgs<PlayerState> e) {
        if (e.State == PlayerState.OnPoint) {
            PlayerController.Instance.RefreshJoystickDirection();
            PlayCatch();
        } else if (e.State == PlayerState.Dying || Game.Player.Health == 0) {
            PlayDying();
        } else if (_state == State.FollowDirection) {
            CloseAll(JumpCloseSpeed);
        }
    }
}
