/*
 * Runs a physics-driven player that flies through the air, latches onto waypoints with a hand and
 * a joint, and keeps health, score, combo, task, star and level progress. Input calls
 * StartCatchPoint, Jump, Dash and ChangeCenterOfMass; collisions report through CollideWithObject
 * and CollideWithPoint. While catching is armed, FixedUpdate polls for a catchable point and
 * ForceCatchPoint attaches to it. From then on, each physics step tunes the joint, applies
 * rotation and push-out forces, and grades the catch once to award score and combo. Update drives
 * the visuals, counts down the bonus and combo timers, drains health on the point, and detects
 * falling below the camera's fixed line. Restart and Revive both go through PrepareToRestart,
 * which resets the per-run state, makes an initial jump and re-arms catching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Player : CachedBehaviour, INotifyStateChanged<Player, PlayerState> 
{
	/// <summary>
	/// Seconds after a catch during which push-out force is withheld; ForceCatchPoint sets the
	/// timer and FixedUpdate counts it down.
	/// </summary>
	private const float WaitBeforePushOutTime = 0.07f;
	/// <summary>
	/// Tolerance around Point.Radius: a hand length within plus or minus this value counts as
	/// matching the radius, so the joint may lock.
	/// </summary>
	private const int HandFixingPixelOffset = 2;
	/// <summary>
	/// Update frames during which the hand sprites keep being re-aimed after the joint locks.
	/// UpdateHand decrements the timer only while the joint is fixed and stops once it reaches
	/// zero.
	/// </summary>
	private const int HandSpriteFixFrames = 10;
	/// <summary>
	/// Trail widths are fractions of the body diameter; with a body radius of 10, the start width
	/// is 20 and the end width is (int)2.0 = 2.
	/// </summary>
	private const float TrailStartWidthPercent = 1f;
	private const float TrailEndWidthPercent = 0.1f;
	private const float DefaultTrailTime = 0.5F;
	/// <summary>
	/// Divides the outgoing trail's time to get its fade duration; a 0.5 s trail fades over 0.5 /
	/// 0.5 = 1 s.
	/// </summary>
	private const float TrailDisappearanceSpeed = 0.5F;
	private const float MaxHealth = 100f;
	/// <summary>
	/// Dash requires Health strictly above this cost, so a dash alone never drops health to zero;
	/// 20.5 becomes 0.5, while exactly 20 blocks the dash.
	/// </summary>
	private const float DashHealthCost = 20f;
	/// <summary>
	/// Combo window, in seconds, that starts at each catch; Jump keeps the combo only while this
	/// timer is still positive.
	/// </summary>
	private const float BreakComboWaitingTime = 1.5f;
	/// <summary>
	/// Scaled by the world scale and subtracted from the appearance sprite height in Init to get
	/// the lightning's base length.
	/// </summary>
	private const float LightningPixelOffset = 22f;
	private const float AngularDrag = 0.9f;
	/// <summary>
	/// Initial size of the pooled stretching-lightning animators; AddStretchingLightning grows the
	/// pool when every animator in it is active.
	/// </summary>
	private const int StretchingLightningCount = 5;
	private const string BodyLayer = "PlayerBody";
	private const string AppearanceAnimationName = "Appearance";
	private const string DisappearanceAnimationName = "Disappearance";
	private const string IdleAnimationName = "Idle";

	// =============== VISUAL COMPONENTS ===============
	public Transform Hand;
	public tk2dSpriteAnimator HandMain;
	public tk2dSpriteAnimator Lightning;

	public Transform BodyContainer;
	public tk2dSprite Body;

	public Transform TrailContainer;
	public TrailRenderer RegularTrail;
	public TrailRenderer HighSpeedTrail;
	public TrailRenderer LowSpeedTrail;

	public PlayerShellAnimator Shell;
	public PlayerAnimator Animator;
	public PlayerHealthAnimator HealthAnimator;
	public tk2dSprite HealthState;

	public PlayerTalkBaloon TalkBaloon;

	// =============== BEHAVIOR COMPONENTS ===============
	public SphereCollider ObjectCollider;
	public SphereCollider BodyCollider;

	// =============== GAMEPLAY PARAMETERS ===============
	private int _stageIndex;

	private float _rotationForceAmount;
	/// <summary>
	/// Armed by StartCatchPoint while in the air; FixedUpdate looks for a catchable point only
	/// while this is true, and a catch clears it.
	/// </summary>
	[NonSerialized] private bool _isCatching;
	/// <summary>
	/// Sprite heights measured in Init; they are the lengths that give a y scale of 1 in
	/// UpdateSize.
	/// </summary>
	[NonSerialized] private int _lightningAppearanceLength;
	[NonSerialized] private int _lightningDisappearanceLength;

	// =============== STATE ===============
	private ConfigurableJoint _jointToPoint;
	/// <summary>
	/// Becomes true once the hand length is locked; it decides the jump boost, which combo-break
	/// rule applies and whether the hand-fix frame timer runs.
	/// </summary>
	private bool _isJointFixed;
	/// <summary>
	/// False right after a catch; it becomes true once the hand has been inside the radius or has
	/// been pulled back from outside it, and locking at the radius waits for it.
	/// </summary>
	private bool _canFixJoint;
	/// <summary>
	/// Ensures the catch is graded and scored only once per point.
	/// </summary>
	private bool _isGotScore;
	/// <summary>
	/// Base score of the current catch; the Combo setter awards this times (combo - 1) as a bonus.
	/// </summary>
	private int _comboScore;

	/// <summary>
	/// Quality from the last graded catch; null means no graded catch yet, which stops combos from
	/// continuing.
	/// </summary>
	private WaypointCatchQuality _lastCatchQuality;


	// =============== SCORE ===============
	private ScoreChangedEventArgs _scoreArgs = new ScoreChangedEventArgs
	(
		0, 0, false, Color.white, null
	);
	private int _combo;
	private float _comboTimer;
	[NonSerialized] private float _health;
	[NonSerialized] private int _levelIndex;
	[NonSerialized] private int _handLength;
	/// <summary>
	/// Seconds left on non-default speed settings; Update restores the defaults when this crosses
	/// zero.
	/// </summary>
	[NonSerialized] private float _speedTime;
	/// <summary>
	/// Seconds left on the land bonus, which forces a perfect catch grade and swaps in the
	/// LandBonus push-out forces.
	/// </summary>
	[NonSerialized] private float _landBonusTime;
	/// <summary>
	/// Fade countdown for _trailToDisable; UpdateTrail shortens that trail's time to this value
	/// until it is switched off.
	/// </summary>
	[NonSerialized] private float _trailDisableTimer;
	[NonSerialized] private TrailRenderer _trailToDisable;
	[NonSerialized] private TrailRenderer _activeTrail;
	[NonSerialized] private PlayerSpeedSettings _speedSettings;

	// =============== LEVEL PROGRESSION ===============
	[NonSerialized] private bool _caughtFirstLevelPoint;
	[NonSerialized] private int _starCount;
	[NonSerialized] private int _taskConsecutiveCompleteCount;
	/// <summary>
	/// The point caught before PrevPoint. GetRevivePoint prefers it, so it must still be valid to
	/// be used.
	/// </summary>
	[NonSerialized] private Waypoint _revivePoint;
	/// <summary>
	/// Point the player was revived on; Update skips per-second health change while the player
	/// holds it.
	/// </summary>
	[NonSerialized] private Waypoint _pointPlayerRevived;
	/// <summary>
	/// Body rotation frozen at a catch or dash and reapplied every frame, so the body does not spin
	/// with the joint transform.
	/// </summary>
	[NonSerialized] private Quaternion _fixedBodyRotation;

	[NonSerialized] private bool _isInitialized;
	[NonSerialized] private Quaternion _zeroRotation;
	[NonSerialized] private float _pushOutTimer;

	/// <summary>
	/// Reused for every StateChanged; its State is overwritten before each raise.
	/// </summary>
	private StateChangedEventArgs<PlayerState> _stateArgs = new StateChangedEventArgs<PlayerState>(PlayerState.InAir);
	private Vector3 _tmpVector3 = Vector3.zero;
	private bool _canDash = true;
	private Vector3 _rotationForce = Vector3.zero;
	private Vector2 _rotationForceDirection = Vector2.zero;
	private int _handFixTimer = HandSpriteFixFrames;
	/// <summary>
	/// Pool of stretching-lightning animators, each mapped to the waypoint it stretches toward;
	/// idle entries map to null.
	/// </summary>
	private Dictionary<tk2dSpriteAnimator, Waypoint> _stretchingLightnings = new Dictionary<tk2dSpriteAnimator, Waypoint>(StretchingLightningCount);

	private static readonly Color DefaultScoreColor = Color.white;

	// ===============  COMPONENTS ACCESS ===============
	public event EventHandler<Player, StateChangedEventArgs<PlayerState>> StateChanged;
	public event EventHandler<Player, ScoreChangedEventArgs> ScoreChanged;
	public event EventHandler<Player, EventArgs> ComboChanged;
	public event EventHandler<Player, EventArgs> ComboCompleted;
	public event EventHandler<Player, EventArgs> LevelChanged;
	public event EventHandler<Player, LevelCompletedEventArgs> LevelCompleted;
	public event EventHandler<Player, EventArgs> PlateauReached;
	public event EventHandler<Player, EventArgs> TaskChanged;
	public event EventHandler<Player, EventArgs> TaskProgress;
	public event EventHandler<Player, EventArgs> TaskCompleted;
	public event EventHandler<Player, EventArgs> StarCountChanged;

	public bool IsCompletedLevelTask { get; private set; }
	public bool IsCompletedPlateauTask { get; private set; }
	public bool HasReviveBonus { get; private set; }

	public Vector2 RotationForceDirection
	{
		get { return _rotationForceDirection; }
	}

	public Task Task { get; private set; }

	/// <summary>
	/// The setter raises StarCountChanged on every assignment, even when the value does not change.
	/// </summary>
	public int StarCount
	{
		get { return _starCount; }
		private set
		{
			_starCount = value;
			StarCountChanged.InvokeThreadSafe(this, EventArgs.Empty);
		}
	}

	public int TaskCompleteCount { get; private set; }
	public int BodyRadius { get { return Consts.Player.BodyRadius; } }
	/// <summary>
	/// The setter ignores equal values and ignores any decrease while the shell is active. The
	/// stored value is clamped to 0..MaxHealth, but the delta passed to the animator is unclamped:
	/// at 90, adding 30 stores 100 and reports +30.
	/// </summary>
	public float Health
	{
		get { return _health; }
		set
		{
			if (_health == value || (value < _health && HasShell())) return;

			float delta = value - _health;
			float prevHealth = _health;

			_health = Mathf.Clamp(value, 0f, MaxHealth);

			// At zero, a player still on a point is detached through Jump; Jump then sees no
			// health and adds no boost. Otherwise the dying animation plays.
			if (_health == 0f)
			{
				if (State == PlayerState.OnPoint)
				{
					Jump();
				}
				else
				{
					Animator.PlayDying();
				}

				// With the shell active, decreases return early, so this only sees real drops. A
				// negative value while already at 0 passes the equality check, clamps to 0, and
				// shows no balloon.
				if (_health - prevHealth < 0)
				{
					TalkBaloon.Show(PlayerTalkEvent.ZeroHealth);
				}
			}

			HealthAnimator.Apply(false, delta);
			LowHpIndicator.Instance.Apply(_health, false);
		}
	}
	public Waypoint Point { get; private set; }
	public Line PrevLine { get; private set; }
	public Waypoint PrevPoint { get; set; }
	public PlayerState State { get; private set; }

	public bool CanDash { get { return Settings.IsDashUnlocked && _canDash && State == PlayerState.InAir; } }

	public int LevelHighScore { get; private set; }

	public int Score { get; private set; }

	/// <summary>
	/// Dropping from a positive value to 0 raises ComboCompleted first. Any change to a value above
	/// 1 with a non-zero base awards the bonus; for example, base 50 and combo 3 gives 100, flagged
	/// as combo. The same change reports the whole combo to the CollectCombo task.
	/// </summary>
	public int Combo
	{
		get { return _combo; }
		private set
		{
			if (_combo == value)
			{
				return;
			}

			if (_combo > 0 && value == 0)
			{
				ComboCompleted.InvokeThreadSafe(this, EventArgs.Empty);
			}

			_combo = value;
			if (_combo > 1 && _comboScore != 0)
			{
				ChangeScore(_comboScore * (_combo - 1), 1, true);
				IncrementTask(TaskType.CollectCombo, _combo);

				switch (_combo)
				{
					case 6:
						TalkBaloon.Show(PlayerTalkEvent.Combo6);
						break;
					case 12:
						TalkBaloon.Show(PlayerTalkEvent.Combo12);
						break;
					case 18:
						TalkBaloon.Show(PlayerTalkEvent.Combo18);
						break;
					case 24:
						TalkBaloon.Show(PlayerTalkEvent.Combo24);
						break;
				}
			}

			ComboChanged.InvokeThreadSafe(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Clears the plateau and task-completion flags before ApplyLevel, so the new level starts off
	/// the plateau with zero stars.
	/// </summary>
	public int LevelIndex
	{
		get { return _levelIndex; }

		set
		{
			IsLevelPlateau = false;
			IsCompletedLevelTask = false;
			IsCompletedPlateauTask = false;

			_levelIndex = value;
			ApplyLevel();
		}
	}

	public bool IsLevelPlateau { get; private set; }

	/// <summary>
	/// Both branches call PlayNext, so music advances on every assignment, whether or not the value
	/// changes.
	/// </summary>
	public int StageIndex
	{
		get { return _stageIndex; }

		private set
		{
			if (_stageIndex == value)
			{
				MusicManager.Instance.PlayNext();
			}
			else
			{
				_stageIndex = value;
				MusicManager.Instance.PlayNext();
			}
		}
	}

	/// <summary>
	/// Prefers _revivePoint and falls back to PrevPoint. Each must pass IsReviveAllowed and still
	/// be in World.Points; returns null when neither qualifies.
	/// </summary>
	public Waypoint GetRevivePoint()
	{
		return ValidateRevivePoint(_revivePoint) ?? ValidateRevivePoint(PrevPoint);
	}

	/// <summary>
	/// Applies the IsReviveAllowed rules to the same two candidates, without the World.Points
	/// membership test that GetRevivePoint adds.
	/// </summary>
	public bool CanRevive()
	{
		return IsReviveAllowed(_revivePoint) || IsReviveAllowed(PrevPoint);
	}

	/// <summary>
	/// Ignored unless the player is on a point or the call is forced. Vectors longer than 1 are
	/// normalized, so (3,4) becomes (0.6,0.8), while shorter inputs keep their length and scale the
	/// force down.
	/// </summary>
	public void ChangeCenterOfMass(Vector2 pos, bool isForced = false)
	{
		if (!isForced && State != PlayerState.OnPoint )
		{
			return;
		}

		if (pos.sqrMagnitude > 1f) pos.Normalize();
		UpdateRotationForce(direction: pos);
	}

	public void Jump()
	{
		Jump(isInitial: false, applyForce: true);
	}

	/// <summary>
	/// The initial form skips the OnPoint check, the lightning and leave effects, the jump boost
	/// and the combo check; PrepareToRestart uses it to put the player in the air.
	/// </summary>
	private void Jump(bool isInitial, bool applyForce)
	{
		if (!isInitial && State != PlayerState.OnPoint)
		{
			return;
		}

		RemoveJoint();

		Hand.gameObject.SetActive(false);
		// Captured before anything changes, because the Health setter calls this method when
		// health hits zero on a point; in that case no boost is added.
		var hadHealth = Health > 0.0f;

		if (Point != null)
		{
			if (!isInitial)
			{
				AddStretchingLightning(Point);
				Point.Leave();
				SoundManager.Instance.StopCatch();
			}

			// Shifts the history: after catching A and then B, leaving B sets _revivePoint to A
			// and PrevPoint to B.
			if (PrevPoint != null)
			{
				_revivePoint = PrevPoint;
			}

			PrevLine = Point.Line;
			PrevPoint = Point;
			Point = null;
		}

		constantForce.force = Consts.Player.GravityInAir;
		rigidbody.drag = Consts.Player.DragInAir;

		if (!isInitial)
		{
			// The boost goes along the current velocity and is given only when the hand was locked
			// and health was left.
			if (_isJointFixed && hadHealth && applyForce)
			{
				rigidbody.AddForce(rigidbody.velocity.normalized * _speedSettings.JumpForce);
			}

			if (!CanContinueCombo())
			{
				BreakCombo();
			}
		}

		_canDash = true;

		// On a normal jump the state is still OnPoint here, so the unforced call is accepted. It
		// zeroes the rotation direction, and with it _rotationForce, before the state turns InAir,
		// where unforced calls are ignored.
		ChangeCenterOfMass(Vector2.zero, isInitial);
		ChangeState(PlayerState.InAir);
	}

	private bool CanContinueCombo()
	{
		return Health > 0f
			&& _comboTimer > 0f
			&& _lastCatchQuality != null
			&& ((_isJointFixed && !_lastCatchQuality.IsBreakComboOnFixedHand)
				|| (!_isJointFixed && !_lastCatchQuality.IsBreakComboOnShortHand));
	}

	/// <summary>
	/// A health decrease is ignored while the shell is active, so a shielded dash spends no health
	/// but still uses up the dash until the next jump or catch.
	/// </summary>
	public void Dash(Vector2 direction)
	{
		if (!CanDash || Health <= DashHealthCost)
		{
			return;
		}

		direction.Normalize();
		// Freezes the body rotation; Update reapplies it while the dash animation plays.
		_fixedBodyRotation = BodyContainer.rotation;
		Animator.PlayDash(direction);
		SoundManager.Instance.PlayDash();
		Health -= DashHealthCost;
		rigidbody.AddForce(direction * _speedSettings.DashForce);
		_canDash = false;
		DashUI.Instance.Show(direction);
		IncrementTask(TaskType.DoDashes);
	}

	/// <summary>
	/// Arms catching only in the air; in any other state it makes sure catching is disarmed.
	/// </summary>
	public void StartCatchPoint()
	{
		if (State != PlayerState.InAir)
		{
			EndCatchPoint();
			return;
		}

		_isCatching = true;
	}

	public void EndCatchPoint()
	{
		_isCatching = false;
	}

	/// <summary>
	/// Point and the OnPoint state must be set first, because GetDirectionToPoint and Point.Catch
	/// depend on them. Disarming catching means one arming catches at most one point.
	/// </summary>
	public void ForceCatchPoint(Waypoint catchablePoint)
	{
		if (State != PlayerState.InAir)
		{
			return;
		}
		Point = catchablePoint;
		ChangeState(PlayerState.OnPoint);
		_fixedBodyRotation = BodyContainer.rotation;
		_pushOutTimer = WaitBeforePushOutTime;

		Hand.gameObject.SetActive(true);

		HandMain.Play(AppearanceAnimationName, true);
		Lightning.gameObject.SetActive(false);

		constantForce.force = Consts.Player.GravityOnPoint;
		rigidbody.drag = Consts.Player.DragRotation;

		_isJointFixed = false;
		_handFixTimer = HandSpriteFixFrames;

		var directionToPoint = GetDirectionToPoint();

		Point.Catch(directionToPoint);

		_canFixJoint = false;

		EndCatchPoint();

		Health += Point.Type.CatchHealthDelta;
		_isGotScore = false;
		// Restarts the combo window; Update counts it down while on the point, and Jump checks it.
		_comboTimer = BreakComboWaitingTime;

		// A plateau point of the current level moves the player to the plateau; GoToPlateau does
		// nothing if the player is already there.
		if (Point.IsPlateau)
		{
			if (Point.LevelIndex == LevelIndex)
			{
				GoToPlateau();
			}

			if (Point.Style != WaypointStyle.Portal)
			{
				IncrementTask(TaskType.CollectPlateauPoints);
			}
		}
		else if (!_caughtFirstLevelPoint)
		{
			Point.Type = Consts.Waypoint.StartType;
			_caughtFirstLevelPoint = true;
			MusicManager.Instance.PlayNext();
			UpdateTask();
		}
		else if (Point.Type != Consts.Waypoint.StartType)
		{
			IncrementTask(TaskType.CollectPoints);

			if (Point.Type.IsHealthPoint)
			{
				IncrementTask(TaskType.CollectWarmPoints);
				IncrementTask(TaskType.CollectWarmPointsConsecutive);
			}
			else
			{
				IncrementTask(TaskType.CollectColdPoints);
				IncrementTask(TaskType.CollectColdPointsConsecutive);
			}

			switch (Point.Style)
			{
				case WaypointStyle.Disappearing:
					IncrementTask(TaskType.CollectDisappearingPoints);
					break;
				case WaypointStyle.Rotating:
					IncrementTask(TaskType.CollectRotatingPoints);
					break;
				case WaypointStyle.Sector:
					IncrementTask(TaskType.CollectSectorPoints);
					break;
				case WaypointStyle.Sticky:
					IncrementTask(TaskType.CollectStickyPoints);
					break;
			}
		}

		StageIndex = Point.StageIndex;
	}

	/// <summary>
	/// Keeps the current level, PrevPoint and _revivePoint; PrepareToRestart resets score only off
	/// the plateau.
	/// </summary>
	public void Revive(Waypoint point)
	{
		PrepareToRestart();
		_pointPlayerRevived = point;
		ReviveUsedEffect.Instance.Show();
		Analytics.ReviveLevel(LevelIndex);
	}

	/// <summary>
	/// Init is guarded, so only the first call does work. ApplyLevel keeps the current
	/// IsLevelPlateau, so a restart on the plateau stays there with the plateau task.
	/// </summary>
	public void Restart()
	{
		StageIndex = 0;

		Init();

		IsCompletedPlateauTask = false;
		ApplyLevel();

		PrevLine = null;
		PrevPoint = null;
		_revivePoint = null;
		_pointPlayerRevived = null;

		PrepareToRestart();

		if (!IsLevelPlateau)
		{
			TalkBaloon.Show(PlayerTalkEvent.LevelStart);
		}
	}

	/// <summary>
	/// Effects, score and tasks are applied first. A negative object hit with the shell active
	/// stops there, before health, forces and bonus effects.
	/// </summary>
	public void CollideWithObject(WorldObject obj)
	{
		SoundManager.Instance.PlayCollisionWithObject(obj.IsNegative);
		Animator.PlayCatch();

		var hasShell = HasShell();

		if (!hasShell && obj.IsNegative)
		{
			BreakCombo();
		}

		if (obj.Score != 0)
		{
			// Score is scaled by the combo, with a floor of 1: an object worth 10 gives 40 at
			// combo 4 and 10 at combo 0.
			ChangeScore(obj.Score * Math.Max(Combo, 1), 1, false, null, null, obj);
		}

		if (obj.IsNegative)
		{
			IncrementTask(TaskType.KillMonsters);
			WorldCamera.Instance.Shake();
		}

		BonusUiEffect.Instance.Show(obj.Type);

		if (hasShell && obj.IsNegative)
		{
			return;
		}

		if (obj.IsNegative)
		{
			TalkBaloon.Show(PlayerTalkEvent.NegativeObjectCollision);
			GameScreenFlash.Instance.ShowBlind(Color.black, true);

			if (Settings.IsVibrationOn)
			{
				Handheld.Vibrate();
			}
		}

		Health += obj.HealthDelta;

		// Jump(false, false) detaches only if the player is on a point and adds no boost. The
		// velocity direction is sampled afterwards, and both the player and the object are pushed
		// along it with forces scaled by the world scale.
		if (obj.PlayerCollisionForceNonScaled != 0f
			|| obj.ObjectCollisionForceNonScaled != 0f)
		{
			Jump(false, false);
			var velNorm = rigidbody.velocity.normalized;

			if (obj.PlayerCollisionForceNonScaled != 0f)
			{
				rigidbody.velocity = Vector3.zero;
				rigidbody.AddForce(velNorm * obj.PlayerCollisionForceNonScaled * Consts.World.Scale);
			}

			if (obj.ObjectCollisionForceNonScaled != 0f)
			{
				obj.rigidbody.isKinematic = false;
				obj.rigidbody.AddForce(velNorm * obj.ObjectCollisionForceNonScaled * Consts.World.Scale);
			}
		}

		switch (obj.Type)
		{
			// The shield widens the object collider to the shell radius; Shell_Completed restores
			// it.
			case ObjectType.Shield:
				Shell.Show(obj.ActiveTime);
				ObjectCollider.radius = Shell.Radius;
				HealthState.gameObject.SetActive(false);
				IncrementTask(TaskType.CollectShieldBonuses);
				break;
			case ObjectType.Puzzle1:
			case ObjectType.Puzzle2:
			case ObjectType.Puzzle3:
				GoToPlateau();
				IncrementTask(TaskType.CollectDroidParts);
				break;
			case ObjectType.HpBoost:
				IncrementTask(TaskType.CollectHealthBonuses);
				break;
			case ObjectType.SpeedBonus:
				IncrementTask(TaskType.CollectSpeedBonuses);
				break;
			case ObjectType.ReviveBonus:
				HasReviveBonus = true;
				break;
			case ObjectType.LandBonus:
				_landBonusTime = obj.ActiveTime;
				break;
		}

		// Speed pickup rules. A default pickup only cancels a negative effect and leaves a
		// positive one alone. From default, the pickup applies with its timer. A pickup of the
		// same sign replaces the current effect and restarts the timer. A pickup of the opposite
		// sign cancels back to default instead of applying; for example, a speed bonus taken while
		// slowed leaves normal speed.
		if (obj.SpeedSettings == null)
		{
			return;
		}

		var isNeedApply = true;

		if (obj.SpeedSettings == Consts.Player.DefaultSpeedSettings)
		{
			// reset existing negative settings
			if (_speedSettings.IsNegative)
			{
				_speedSettings = Consts.Player.DefaultSpeedSettings;
				_speedTime = 0f;
			}
			else
			{
				isNeedApply = false;
			}
		}
		else if (_speedSettings == Consts.Player.DefaultSpeedSettings)
		{
			// apply and start timer
			_speedSettings = obj.SpeedSettings;
			_speedTime = obj.ActiveTime;
		}
		else if (_speedSettings.IsNegative == obj.SpeedSettings.IsNegative)
		{
			// apply and start or restart timer
			_speedSettings = obj.SpeedSettings;

			if (_speedTime < 0f)
				_speedTime = 0f;

			_speedTime = obj.ActiveTime;
		}
		else
		{
			// reset extisting settings and timer
			_speedSettings = Consts.Player.DefaultSpeedSettings;
			_speedTime = 0f;
		}

		if (isNeedApply)
		{
			ApplySpeedSettings();
		}
	}

	/// <summary>
	/// Health changes at the point's per-second rate scaled by the given time. Catch effects happen
	/// only on first contact, and BlowingIn points count only for their own task.
	/// </summary>
	public void CollideWithPoint(Waypoint point, float time, bool isFirstTime)
	{
		Health += point.Type.HealthDeltaPerSecond * time;

		if (isFirstTime)
		{
			StageIndex = point.StageIndex;
			Health += point.Type.CatchHealthDelta;

			if (point.Style != WaypointStyle.BlowingIn)
			{
				Animator.PlayCatch();

				_comboScore = point.Type.Score[0];

				// The award and the catch sound use the last CatchQualities entry, while the score
				// comes from Score[0]. Combo grows only when that score is positive.
				var qualityIndex = Consts.Waypoint.CatchQualities.Length - 1;
				ChangeScore(_comboScore, 1, false, Consts.Waypoint.CatchQualities[qualityIndex], point);

				if (_comboScore > 0)
				{
					Combo++;
				}
				else
				{
					BreakCombo();
				}

				if (point.Type != Consts.Waypoint.StartType)
				{
					switch (point.Style)
					{
						case WaypointStyle.BlowingOutSector:
							IncrementTask(TaskType.CollectBlowingOutSectorPoints);
							// Sector blowing-out points fall through, so they also count for both
							// blowing-out tasks.
							goto case WaypointStyle.BlowingOut;
						case WaypointStyle.BlowingOut:
							IncrementTask(TaskType.CollectBlowingOutPoints);
							IncrementTask(TaskType.CollectBlowingOutPointsConsecutive);
							break;
						case WaypointStyle.Pinball:
							IncrementTask(TaskType.CollectPinballPoints);
							break;
						case WaypointStyle.Railway:
							IncrementTask(TaskType.CollectRailwayPoints);
							break;
					}
				}

				if (point.IsPlateau && point.Style != WaypointStyle.Portal)
				{
					IncrementTask(TaskType.CollectPlateauPoints);
				}

				_canDash = true;
				SoundManager.Instance.PlayCatch(point.Type, qualityIndex);
			}
			else
			{
				IncrementTask(TaskType.CollectBlowingInPoints);
			}
		}
	}

	public bool HasShell()
	{
		return Shell.IsActive();
	}

	public bool HasPositiveSpeedBonus()
	{
		return _speedTime > 0 && !_speedSettings.IsNegative;
	}

	/// <summary>
	/// A candidate must belong to the current level, match its plateau status and not be the start
	/// type. On the plateau, the first plateau point of this level found in World.Points is
	/// excluded; if none is found, the candidate is allowed.
	/// </summary>
	private bool IsReviveAllowed(Waypoint point)
	{
		if (point == null || point.LevelIndex != LevelIndex || point.IsPlateau != IsLevelPlateau ||
		    point.Type == Consts.Waypoint.StartType)
		{
			return false;
		}

		if (IsLevelPlateau)
		{
			foreach (var levelPoint in World.Points)
			{
				if (levelPoint.LevelIndex == LevelIndex && levelPoint.IsPlateau)
				{
					return point != levelPoint;
				}
			}
		}

		return true;
	}

	private Waypoint ValidateRevivePoint(Waypoint point)
	{
		if (!IsReviveAllowed(point) || !World.Points.Contains(point))
		{
			return null;
		}

		return point;
	}

	/// <summary>
	/// Resets per-run state in place: UI, shell, speed, trails, combo and health. It then jumps
	/// initially and re-arms catching two frames later, so the next catchable point is taken
	/// without input.
	/// </summary>
	private void PrepareToRestart()
	{
		DashUI.Instance.Hide();
		BonusUiEffect.Instance.Hide();
		ReviveUsedEffect.Instance.Hide();
		GameScreenFlash.Instance.Hide();
		TalkBaloon.Hide();
		Animator.Stop();
		Shell.Hide(true);

		BodyContainer.rotation = _zeroRotation;

		HasReviveBonus = false;
		_trailDisableTimer = 0f;
		_trailToDisable = null;
		_activeTrail = RegularTrail;
		_landBonusTime = 0;
		_speedTime = 0f;
		_speedSettings = Consts.Player.DefaultSpeedSettings;
		RegularTrail.gameObject.SetActive(false);
		HighSpeedTrail.gameObject.SetActive(false);
		LowSpeedTrail.gameObject.SetActive(false);
		RegularTrail.time = DefaultTrailTime;
		HighSpeedTrail.time = DefaultTrailTime;
		LowSpeedTrail.time = DefaultTrailTime;

		// The regular trail turns back on after its own time (0.5 s).
		Game.DelayForSeconds(() => RegularTrail.gameObject.SetActive(true), RegularTrail.time);

		_combo = 0;
		_comboTimer = 0f;
		_comboScore = 0;
		_lastCatchQuality = null;

		if (!IsLevelPlateau)
		{
			// Off the plateau, score is zeroed through ChangeScore so listeners hear of it;
			// IncrementTask drops the negative amount.
			ChangeScore(-Score);
		}
		HealthState.gameObject.SetActive(true);
		Shell.gameObject.SetActive(false);

		// The keys are copied first so the dictionary is not enumerated while its values are being
		// assigned.
		foreach (var anim in _stretchingLightnings.Keys.ToArray())
		{
			_stretchingLightnings[anim] = null;
			anim.gameObject.SetActive(false);
		}

		rigidbody.isKinematic = false;
		EndCatchPoint();
		ObjectCollider.radius = BodyRadius;
		// Written directly to skip the setter's shell check and zero-health handling; the
		// animators are then refreshed in immediate mode.
		_health = MaxHealth;
		HealthAnimator.Apply(true, 0);
		LowHpIndicator.Instance.Apply(_health, true);
		Jump(isInitial: true, applyForce: false);

		Game.DelayFrames(StartCatchPoint, 2);
	}

	/// <summary>
	/// Recomputes the rotation strength when on a point, then picks the trail: regular for the
	/// defaults, low for negative settings, high otherwise. Switching trails fades out the old one
	/// and cuts off any trail that was still fading.
	/// </summary>
	private void ApplySpeedSettings()
	{
		if (Point != null)
		{
			UpdateRotationForce(distance: GetDirectionToPoint().magnitude);
		}

		TrailRenderer trail;

		if (_speedSettings == Consts.Player.DefaultSpeedSettings)
		{
			trail = RegularTrail;
		}
		else if (_speedSettings.IsNegative)
		{
			trail = LowSpeedTrail;
		}
		else
		{
			trail = HighSpeedTrail;
		}

		if (trail == _activeTrail)
		{
			return;
		}

		if (_trailToDisable != null)
		{
			_trailToDisable.gameObject.SetActive(false);
		}

		_trailToDisable = _activeTrail;
		_trailDisableTimer = _activeTrail.time / TrailDisappearanceSpeed;
		trail.gameObject.SetActive(true);
		trail.time = DefaultTrailTime;
		_activeTrail = trail;
	}

	/// <summary>
	/// Does its work only when World.Levels is the main level list. The non-portal branch reads
	/// Point, so the player must be on a point. Stars are saved before LevelIndex changes, because
	/// ApplyLevel resets StarCount to 0.
	/// </summary>
	public void CompleteLevel(bool isPortal, out bool isNewLevelsUnlocked, out bool isReviveReceived)
	{
		BreakCombo();

		isNewLevelsUnlocked = false;
		isReviveReceived = false;

		if (World.Levels == Consts.Levels.List)
		{
			StarCount++;
			Settings.CompleteLevel(LevelIndex, StarCount, out isNewLevelsUnlocked, out isReviveReceived);
			Settings.Save();

			LevelCompleted.InvokeThreadSafe(this, new LevelCompletedEventArgs(isNewLevelsUnlocked));

			Analytics.CompleteLevel(_levelIndex, StarCount);

			if (!isPortal)
			{
				World.Instance.DisableLevelPoints(LevelIndex, true);
				LevelIndex = Point.LevelIndex + 1;
				World.Instance.EnableLevelPoints(LevelIndex);
				ResetPlayerHealth();
			}
		}
	}

	/// <summary>
	/// Returns false when already on the plateau. Otherwise it switches to the plateau task,
	/// restores health and raises PlateauReached.
	/// </summary>
	private bool GoToPlateau()
	{
		if (IsLevelPlateau)
		{
			return false;
		}

		IsLevelPlateau = true;
		World.Instance.DisableLevelPoints(LevelIndex, false);
		MusicManager.Instance.PlayNext();
		TalkBaloon.Show(PlayerTalkEvent.PlateauReached);
		ResetPlayerHealth();

		UpdateTask();
		PlateauReached.InvokeThreadSafe(this, EventArgs.Empty);

		return true;
	}

	/// <summary>
	/// Raises health to max through the setter. Active bonus timers are cut to 0.01 so they expire
	/// on the next frames; Update then restores the speed defaults and trail.
	/// </summary>
	private void ResetPlayerHealth()
	{
		if (Health < MaxHealth)
		{
			Health = MaxHealth;
		}

		Shell.Hide(false);

		if (_speedTime > 0f)
		{
			_speedTime = 0.01f;
		}

		if (_landBonusTime > 0f)
		{
			_landBonusTime = 0.01f;
		}
	}

	/// <summary>
	/// Reuses the first inactive pooled animator, or grows the pool. The disappearance clip's
	/// completion deactivates the animator, which returns it to the pool.
	/// </summary>
	private void AddStretchingLightning(Waypoint point)
	{
		var lightning = _stretchingLightnings.FirstOrDefault(l => !l.Key.gameObject.activeSelf).Key;

		if (lightning == null)
		{
			lightning = CreateStretchingLightning();
		}

		lightning.gameObject.SetActive(true);
		lightning.Play(DisappearanceAnimationName, false);
		_stretchingLightnings[lightning] = point;

		UpdateLightnings();
	}

	/// <summary>
	/// The clone is parented and placed like the main Lightning but is not registered; the caller
	/// adds it to the dictionary.
	/// </summary>
	private tk2dSpriteAnimator CreateStretchingLightning()
	{
		var lightning = (tk2dSpriteAnimator) Instantiate(Lightning);

		lightning.AnimationCompleted += Lightning_AnimationCompleted;
		lightning.transform.parent = transform;
		lightning.transform.position = Lightning.transform.position;

		return lightning;
	}

	/// <summary>
	/// A distance sets the strength and a direction sets the direction; an omitted argument keeps
	/// its old value. Strength is scaled by Point.Radius / BaseRadius. Beyond the radius it blends
	/// from normal toward max across the catch zone; halfway through the zone it uses the average.
	/// A distance requires Point to be set.
	/// </summary>
	private void UpdateRotationForce(Vector2? direction = null, float? distance = null)
	{
		if (distance.HasValue)
		{
			var modifier = Point.Radius / (float)Consts.Waypoint.BaseRadius;

			if (distance.Value <= Point.Radius)
			{
				_rotationForceAmount = _speedSettings.RotationForceNormalHand * modifier;
			}
			else
			{
				_rotationForceAmount = modifier * Mathf.Lerp(
					_speedSettings.RotationForceNormalHand,
					_speedSettings.RotationForceMaxHand,
					(distance.Value - Point.Radius) / Consts.Waypoint.CatchZoneLength
				);
			}
		}

		if (direction.HasValue)
		{
			_rotationForceDirection = direction.Value;
		}

		_rotationForce = _rotationForceDirection * _rotationForceAmount;
	}

	/// <summary>
	/// Per-frame work: hand and lightning visuals, trail fade, fixed-rotation labels, bonus and
	/// combo timers, health on the point, and the fall check in the air.
	/// </summary>
	void Update()
	{
		UpdateHand();
		UpdateLightnings();
		UpdateTrail();

		HealthState.transform.rotation = _zeroRotation;

		if (TalkBaloon.gameObject.activeSelf)
		{
			TalkBaloon.transform.rotation = _zeroRotation;
		}

		if (_landBonusTime > 0)
		{
			_landBonusTime -= Time.deltaTime;
		}

		if (_speedTime > 0)
		{
			_speedTime -= Time.deltaTime;

			if (_speedTime <= 0)
			{
				_speedSettings = Consts.Player.DefaultSpeedSettings;
				ApplySpeedSettings();
			}
		}
        
		switch (State)
		{
			case PlayerState.OnPoint:
				if (_comboTimer > 0)
				{
					_comboTimer -= Time.deltaTime;

					if (_comboTimer <= 0)
					{
						BreakCombo();
					}
				}

				// On the point the player was revived on, per-second health change is skipped.
				if (Point != _pointPlayerRevived)
				{
					Health += Point.Type.HealthDeltaPerSecond * Time.deltaTime;
				}

				BodyContainer.rotation = _fixedBodyRotation;

				break;
			case PlayerState.InAir:
				if (Animator.IsPlayingDash())
				{
					BodyContainer.rotation = _fixedBodyRotation;
				}

				// When the camera has a fixed Y, the player dies once the top of its body (local y
				// plus radius) drops below that line.
				if (WorldCamera.Instance.FixedCameraY != null)
				{
					var pos = transform.localPosition;

					if (pos.y + BodyRadius < WorldCamera.Instance.FixedCameraY.Value)
					{
						ChangeState(PlayerState.Dying);
						BreakCombo();
					}
				}

				break;
		}
	}

	private void UpdateTrail()
	{
		if (_trailDisableTimer <= 0)
		{
			return;
		}

		_trailDisableTimer -= Time.deltaTime;

		if (_trailDisableTimer <= 0)
		{
			_trailDisableTimer = 0f;
			_trailToDisable.gameObject.SetActive(false);
			_trailToDisable = null;
		}
		else
		{
			// Shrinking the trail's time with the countdown shortens the trail as it fades.
			_trailToDisable.time = _trailDisableTimer;
		}
	}

	private void UpdateLightnings()
	{
		foreach (var kvp in _stretchingLightnings)
		{
			if (!kvp.Key.gameObject.activeSelf)
			{
				continue;
			}

			var handDirection = UpdateDirection(kvp.Key.transform, kvp.Value);
			UpdateSize(kvp.Key.Sprite, handDirection, _lightningDisappearanceLength);
		}
	}

	/// <summary>
	/// Runs only on a point. The fix timer counts down only once the joint is locked, so the hand
	/// tracks indefinitely until then and for ten frames after.
	/// </summary>
	private void UpdateHand()
	{
		if (State != PlayerState.OnPoint || _handFixTimer <= 0)
		{
			return;
		}

		var handDirection = UpdateDirection(Hand, Point);
		var length = handDirection.magnitude;

		UpdateSize(HandMain.Sprite, handDirection, _handLength, length);
		UpdateSize(Lightning.Sprite, handDirection, _lightningAppearanceLength, length);

		if (_isJointFixed)
		{
			_handFixTimer--;
		}
	}

	/// <summary>
	/// Sets the y scale to length / normalLength, so a distance of 60 against a 40-unit sprite
	/// gives 1.5. A length of -1 means the length is taken from handDirection.
	/// </summary>
	private void UpdateSize(tk2dBaseSprite hand, Vector2 handDirection, int normalLength, float length = -1)
	{
		if (length == -1f)
		{
			length = handDirection.magnitude;
		}

		var scale = length / normalLength;
		_tmpVector3.Set(1, scale, 1);
		hand.scale = _tmpVector3;
	}

	/// <summary>
	/// LookAt with forward as the target and the offset as the up vector turns the sprite so its
	/// local up points at the waypoint.
	/// </summary>
	private Vector2 UpdateDirection(Transform hand, Waypoint point)
	{
		var handDirection = (Vector2) (point.transform.position - transform.position);
		hand.LookAt(hand.position + Vector3.forward, handDirection);
		return handDirection;
	}

	private Vector2 GetDirectionToPoint()
	{
		return (Vector2)Point.transform.position - (Vector2)transform.position;
	}

	/// <summary>
	/// Skips physics while kinematic. Speed is clamped first: with a max of 10, a velocity of
	/// (12,16), speed 20, becomes (6,8). The clamped speed is cached for grading.
	/// </summary>
	void FixedUpdate()
	{
		if (rigidbody.isKinematic)
		{
			return;
		}
		
		var velocity = (Vector2) rigidbody.velocity;
		var speedSq = velocity.sqrMagnitude;

		float? speed = null;

		if (speedSq > _speedSettings.MaxSpeedSquare)
		{
			speed = _speedSettings.MaxSpeed;
			velocity = velocity / Mathf.Sqrt(speedSq) * _speedSettings.MaxSpeed;
			rigidbody.velocity = velocity;
		}

		switch (State)
		{
			case PlayerState.InAir:
				if (_isCatching)
				{
					var point = World.Instance.GetCatchablePoint();

					if (point != null)
					{
						ForceCatchPoint(point);
						// A catch made in this step falls straight through to the on-point
						// handling in the same step.
						goto case PlayerState.OnPoint;
					}
				}

				break;
			case PlayerState.OnPoint:
				_pushOutTimer -= Time.deltaTime;

				// A combo still in its window breaks if the player moves too slowly while on the
				// point.
				if (_comboTimer > 0 && speedSq < Consts.Score.MinComboSpeedSquare)
				{
					BreakCombo();
				}

				// Until the hand is locked, the hand length picks a zone. Near the radius, and
				// once allowed, the joint locks at zero slack. Beyond the radius the joint limits
				// stretch, locking once the player stops moving toward the point. Inside the
				// radius, push-out may apply.
				if (!_isJointFixed)
				{
					var handLength = GetDirectionToPoint();
					var handLengthMagnitude = handLength.magnitude;

					UpdateRotationForce(distance: handLengthMagnitude);

					if (_canFixJoint && handLengthMagnitude.IsBetween(Point.Radius - HandFixingPixelOffset,
						Point.Radius + HandFixingPixelOffset))
					{
						if (_jointToPoint == null)
						{
							AddJoint();
						}
						else
						{
							UpdateJointAnchor();
						}

						var limit = _jointToPoint.linearLimit;
						limit.limit = 0f;
						_jointToPoint.linearLimit = limit;

						_isJointFixed = true;
					}
					else if (handLengthMagnitude > Point.Radius)
					{
						if (_jointToPoint == null)
						{
							AddJoint();
						}

						var limit = _jointToPoint.linearLimit;

						// Sticky points beyond the catch radius pull the player toward the point,
						// with force growing from min to max across the sticky zone, and leave the
						// joint slack.
						if (Point.Style == WaypointStyle.Sticky
							&& handLengthMagnitude > Point.CatchRadius)
						{
							rigidbody.AddForce(handLength.normalized * Mathf.Lerp(Consts.Waypoint.StickyMinForce,
								                  Consts.Waypoint.StickyMaxForce,
								                  (handLengthMagnitude - Point.CatchRadius) /
								                  Consts.Waypoint.StickyZoneLength));
							limit.limit = 10000f;
						}
						else
						{
							if (Vector2.Dot(velocity, handLength) > 0)
							{
								limit.limit = 10000f;
							}
							else
							{
								limit.limit = 0f;
								_canFixJoint = true;
								_isJointFixed = true;
							}
						}

						_jointToPoint.linearLimit = limit;

						// Moves the anchor inward when the player is closer than the stored
						// anchor, so the joint length follows the shrinking distance.
						if (handLengthMagnitude < _jointToPoint.anchor.magnitude)
						{
							UpdateJointAnchor();
						}
					}
					else
					{
						_canFixJoint = true;

						// Push-out needs the delay to have passed, the player to be within the
						// push-out radius and moving toward the point. The push points away from
						// the point with any downward part removed. Its force runs from max at the
						// center to min at the edge; at half the radius it is the midpoint.
						if (_pushOutTimer <= 0f && handLengthMagnitude <= Point.PushOutForceRadius &&
						    Vector2.Dot(velocity, handLength) > 0)
						{
							var pushOutForceDirection = -handLength.normalized;
							if (pushOutForceDirection.y < 0)
							{
								pushOutForceDirection.y = 0;
							}

							int minForce;
							int maxForce;

							if (_landBonusTime > 0)
							{
								minForce = LandBonus.PushOutMinForce;
								maxForce = LandBonus.PushOutMaxForce;
							}
							else
							{
								minForce = Point.Stage.PushOutMinForce;
								maxForce = Point.Stage.PushOutMaxForce;
							}

							// Subtracts the rotation force's component along the push direction,
							// so the rotation force added below does not weaken or strengthen the
							// push.
							pushOutForceDirection = pushOutForceDirection *
							                        Mathf.Lerp(maxForce, minForce,
								                        handLengthMagnitude / Point.PushOutForceRadius) -
							                        (Vector2)Vector3.Project(_rotationForce, pushOutForceDirection);
							rigidbody.AddForce(pushOutForceDirection);
						}
					}

					if (!_isGotScore)
					{
						// Grade input. With the land bonus it is 1. With the hand unlocked it is
						// 0.5 * (1 - |cos| of the angle between velocity and hand + length / catch
						// radius); moving perpendicular at the catch radius gives 0.5 * (1 - 0 +
						// 1) = 1. With the hand locked it is only the length ratio.
						var catchPercent = handLengthMagnitude / Point.CatchRadius;
						float catchQualityPercent;

						if (_landBonusTime > 0)
						{
							catchQualityPercent = 1;
						}
						else if (!_isJointFixed)
						{
							if (speed == null)
							{
								speed = Mathf.Sqrt(speedSq);
							}

							// Zero speed or zero length are replaced by 1 so the cosine term never
							// divides by zero.
							if (speed.Value == 0)
							{
								speed = 1;
							}

							if (handLengthMagnitude == 0)
							{
								handLengthMagnitude = 1;
							}

							catchQualityPercent =
								0.5f * (1 - Mathf.Abs(Vector2.Dot(velocity, handLength)) / (speed.Value * handLengthMagnitude) + catchPercent);
						}
						else
						{
							catchQualityPercent = catchPercent;
						}

						int qualityIndex = -1;

						// Picks the first quality whose Percent exceeds the grade; if none does,
						// it logs an error and uses index 0. The same index selects the score.
						for (int i = 0; i < Consts.Waypoint.CatchQualities.Length; i++)
						{
							if (Consts.Waypoint.CatchQualities[i].Percent > catchQualityPercent)
							{
								qualityIndex = i;
								break;
							}
						}

						if (qualityIndex == -1)
						{
							Debug.LogError("Unknown catch quality: " + catchQualityPercent);
							qualityIndex = 0;
						}

						SoundManager.Instance.PlayCatch(Point.Type, qualityIndex, isOnPoint: true);
						_lastCatchQuality = Consts.Waypoint.CatchQualities[qualityIndex];
						_comboScore = Point.Type.Score[qualityIndex];

						if (_comboScore == 0)
						{
							BreakCombo();
						}
						else
						{
							ChangeScore(_comboScore, 1, false, _lastCatchQuality, Point);

							if (CanContinueCombo())
							{
								Combo++;
							}
							else
							{
								BreakCombo();
							}
						}

						_isGotScore = true;
					}
				}

				rigidbody.AddForce(_rotationForce);

				// A quality that breaks combos on a locked hand keeps breaking it every step while
				// the hand stays locked.
				if (_isJointFixed && _lastCatchQuality != null && _lastCatchQuality.IsBreakComboOnFixedHand)
				{
					BreakCombo();
				}

				break;
		}
	}

	/// <summary>
	/// The base score and timer are cleared before Combo is set, so the setter awards no bonus and
	/// raises ComboCompleted only if a combo existed.
	/// </summary>
	private void BreakCombo()
	{
		_comboTimer = 0;
		_comboScore = 0;
		Combo = 0;
	}

	/// <summary>
	/// Locks x and z and limits y. Because UpdateJointAnchor turns local up toward the point, the y
	/// limit bounds the hand length.
	/// </summary>
	private void AddJoint()
	{
		if (_jointToPoint != null)
		{
			DebugUtility.LogError("Unexpected state: adding joints, while old joints are not removed");
		}

		_jointToPoint = gameObject.AddComponent<ConfigurableJoint>();

		_jointToPoint.xMotion = ConfigurableJointMotion.Locked;
		_jointToPoint.zMotion = ConfigurableJointMotion.Locked;
		_jointToPoint.yMotion = ConfigurableJointMotion.Limited;
		_jointToPoint.axis = Vector3.forward;

		UpdateJointAnchor();
	}

	private void UpdateJointAnchor()
	{
		// Rotates the whole object toward the point, then restores the body rotation, so only the
		// joint frame turns; the anchor is the point in local coordinates.
		transform.LookAt(transform.position + Vector3.forward, (Vector2) Point.transform.position - (Vector2) transform.position);
		BodyContainer.rotation = _fixedBodyRotation;
		_jointToPoint.anchor = (Vector2) transform.InverseTransformPoint(Point.transform.position);
	}

	private void RemoveJoint()
	{
		if (_jointToPoint != null)
		{
			Destroy(_jointToPoint);
			_jointToPoint = null;
		}
	}

	void Start()
	{
		Init();
	}

	/// <summary>
	/// Guarded, because both Start and Restart call it. It measures the lightning heights by
	/// starting each clip, sets the trail widths, hooks the animation and shell events, and fills
	/// the lightning pool.
	/// </summary>
	private void Init()
	{
		if (_isInitialized)
		{
			return;
		}

		_isInitialized = true;

		TalkBaloon.Init();

		LowHpIndicator.Instance.Init();

		_zeroRotation = Quaternion.Euler(0, 0, 0);

		Animator.Init();
		HealthAnimator.Init();

		ObjectCollider.radius = BodyRadius;
		BodyCollider.radius = BodyRadius;
		BodyCollider.gameObject.layer = LayerMask.NameToLayer(BodyLayer);

		Lightning.Play(AppearanceAnimationName, true);
		_lightningAppearanceLength = Lightning.Sprite.GetHeight() - (int) (LightningPixelOffset * Consts.World.Scale);
		Lightning.Play(DisappearanceAnimationName, false);
		_lightningDisappearanceLength = Lightning.Sprite.GetHeight();
		Lightning.Stop();

		_handLength = HandMain.Sprite.GetHeight();

		RegularTrail.startWidth = (int)(BodyRadius * 2 * TrailStartWidthPercent);
		RegularTrail.endWidth = (int)(BodyRadius * 2 * TrailEndWidthPercent);

		HighSpeedTrail.startWidth = RegularTrail.startWidth;
		HighSpeedTrail.endWidth = RegularTrail.endWidth;

		LowSpeedTrail.startWidth = RegularTrail.startWidth;
		LowSpeedTrail.endWidth = RegularTrail.endWidth;

		rigidbody.angularDrag = AngularDrag;

		HandMain.AnimationCompleted += HandMain_AnimationCompleted;
		HandMain.AnimationEventTriggered += HandMain_AnimationEventTriggered;
		Lightning.AnimationCompleted += Lightning_AnimationCompleted;
		Shell.Completed += Shell_Completed;

		for (var i = 0; i < StretchingLightningCount; i++)
		{
			var lightning = CreateStretchingLightning();
			lightning.gameObject.SetActive(false);
			_stretchingLightnings.Add(lightning, null);
		}
	}

	/// <summary>
	/// Repeated states are ignored, so listeners and analytics see each transition once; entering
	/// Dying reports a failed level.
	/// </summary>
	private void ChangeState(PlayerState newState)
	{
		if (newState == State)
		{
			return;
		}

		State = newState;

		_stateArgs.State = newState;
		StateChanged.InvokeThreadSafe(this, _stateArgs);

		if (newState == PlayerState.Dying)
		{
			Analytics.FailLevel(_levelIndex, StageIndex, IsLevelPlateau);
		}
	}

	/// <summary>
	/// A zero total is ignored, and only positive totals count toward the score task. The colour
	/// comes from the point, then the object, else white; combo bonuses therefore show white.
	/// </summary>
	private void ChangeScore(int delta, int multiplier = 1, bool isCombo = false,
		WaypointCatchQuality quality = null, Waypoint point = null, WorldObject obj = null)
	{
		var totalDelta = delta * multiplier;

		if (totalDelta == 0)
		{
			return;
		}

		Score += totalDelta;
		IncrementTask(TaskType.CollectScore, totalDelta);

		Color color;

		if (point != null)
		{
			color = point.Type.ScoreColor;
		}
		else if (obj != null)
		{
			color = obj.ScoreColor;
		}
		else
		{
			color = DefaultScoreColor;
		}

		_scoreArgs.TotalDelta = totalDelta;
		_scoreArgs.Delta = delta;
		_scoreArgs.Multiplier = multiplier;
		_scoreArgs.IsCombo = isCombo;
		_scoreArgs.Color = color;
		_scoreArgs.Quality = quality;
		ScoreChanged.InvokeThreadSafe(this, _scoreArgs);
	}

	/// <summary>
	/// Clears the task and the first-catch flag. A plateau level gets its task at once, while a
	/// normal level gets it at its first catch. Stars start at 1 only on the plateau after the
	/// level task is done.
	/// </summary>
	private void ApplyLevel()
	{
		ResetTask();
		_caughtFirstLevelPoint = false;

		if (IsLevelPlateau)
		{
			UpdateTask();
		}

		LevelHighScore = 0;
		int highScore;

		if (Settings.LevelHighScores.TryGetValue(LevelIndex, out highScore))
		{
			LevelHighScore = highScore;
		}

		StarCount = IsLevelPlateau && IsCompletedLevelTask ? 1 : 0;

		LevelChanged.InvokeThreadSafe(this, EventArgs.Empty);
	}

	/// <summary>
	/// Clears the task without raising an event, then assigns the level's or plateau's task and
	/// raises TaskChanged once.
	/// </summary>
	private void UpdateTask()
	{
		ResetTask(false);

		if (IsLevelPlateau)
		{
			Task = World.Levels[LevelIndex].Plateau.Task;
		}
		else
		{
			Task = World.Levels[LevelIndex].Task;
		}

		TaskChanged.InvokeThreadSafe(this, EventArgs.Empty);
	}

	/// <summary>
	/// Non-matching types do nothing, except for consecutive tasks, where some other types reset
	/// the streak. For example, CollectWarmPointsConsecutive is reset by a cold point but not by
	/// the CollectPoints that comes with every catch. A combo task completes when one combo reaches
	/// the count; other tasks add up. Completion gives a star and clears Task, so no further
	/// progress is counted.
	/// </summary>
	private void IncrementTask(TaskType type, int count = 1)
	{
		if (Task == null || count <= 0)
		{
			return;
		}

		if (Task.IsConsecutive && Task.Type != TaskType.CollectCombo)
		{
			if (type == Task.Type)
			{
				_taskConsecutiveCompleteCount += count;

				if (_taskConsecutiveCompleteCount >= Task.Count)
				{
					TaskCompleteCount = Task.Count;
				}
			}
			else
			{
				switch (Task.Type)
				{
					case TaskType.CollectColdPointsConsecutive:
						if (type == TaskType.CollectWarmPoints
						    || type == TaskType.CollectBlowingInPoints
						    || type == TaskType.CollectBlowingOutPoints)
						{
							_taskConsecutiveCompleteCount = 0;
						}

						break;
					case TaskType.CollectWarmPointsConsecutive:
						if (type == TaskType.CollectColdPoints
						    || type == TaskType.CollectBlowingInPoints
						    || type == TaskType.CollectBlowingOutPoints)
						{
							_taskConsecutiveCompleteCount = 0;
						}

						break;
					case TaskType.CollectBlowingOutPointsConsecutive:
						if (type == TaskType.CollectPoints
						    || type == TaskType.CollectBlowingInPoints)
						{
							_taskConsecutiveCompleteCount = 0;
						}

						break;
				}

				return;
			}
		}
		else if (Task.Type == type)
		{
			if (Task.Type == TaskType.CollectCombo)
			{
				if (count >= Task.Count)
				{
					TaskCompleteCount = Task.Count;
				}
			}
			else
			{
				TaskCompleteCount += count;
			}
		}
		else
		{
			return;
		}

		TaskProgress.InvokeThreadSafe(this, EventArgs.Empty);

		if (TaskCompleteCount >= Task.Count)
		{
			if (IsLevelPlateau)
			{
				IsCompletedPlateauTask = true;
			}
			else
			{
				IsCompletedLevelTask = true;
			}

			StarCount++;
			TaskCompleted.InvokeThreadSafe(this, EventArgs.Empty);
			ResetTask(false);
		}
	}

	/// <summary>
	/// Clears both counters and the task; UpdateTask passes false so TaskChanged is raised only
	/// once.
	/// </summary>
	private void ResetTask(bool fireEvent = true)
	{
		_taskConsecutiveCompleteCount = 0;
		TaskCompleteCount = 0;
		Task = null;

		if (fireEvent)
		{
			TaskChanged.InvokeThreadSafe(this, EventArgs.Empty);
		}
	}

	private void HandMain_AnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (clip.name == AppearanceAnimationName)
		{
			animator.Play(IdleAnimationName, true);
		}
	}

	/// <summary>
	/// The hand's appearance clip starts the main lightning's appearance; the activeSelf check
	/// keeps it from restarting on later events.
	/// </summary>
	private void HandMain_AnimationEventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)
	{
		if (clip.name == AppearanceAnimationName
		    && !Lightning.gameObject.activeSelf)
		{
			Lightning.gameObject.SetActive(true);
			Lightning.Play(AppearanceAnimationName, true);
		}
	}

	/// <summary>
	/// Shared by the main Lightning and the pooled clones. Finishing the disappearance clip
	/// deactivates the animator, which frees a clone for reuse.
	/// </summary>
	private void Lightning_AnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (clip.name == AppearanceAnimationName)
		{
			animator.Play(IdleAnimationName, true);
		}
		else if (clip.name == DisappearanceAnimationName)
		{
			animator.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Ends the shield: restores the health display and the normal object collider radius.
	/// </summary>
	private void Shell_Completed()
	{
		Shell.Hide(true);
		HealthState.gameObject.SetActive(true);
		ObjectCollider.radius = BodyRadius;
	}
}
