/*
 * Plays a looping blow animation that fades in on Show and out on Hide over 0.3 seconds, runs
 * faster for stronger force, and starts or stops a blow sound along with it. _isShowing and
 * _fadeTimer together form the fade state that Update advances each frame, and a finished fade-out
 * deactivates the object.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSpriteAnimator))]
public class BlowEffect : CachedBehaviour
{
	private const int ZOffsetDelta = -2;
	private const float FadeTime = 0.3f;

	/// <summary>
	/// Shared by all instances and lowered by 2 at each Start, so each effect started later sits 2
	/// units closer in z relative to the player.
	/// </summary>
	private static int ZOffset = -200;
	private static readonly Range<float> FPSRange = new Range<float>(20, 40);

	private tk2dSpriteAnimator _animator;
	private Color _invisibleColor;
	private bool _isShowing;
	private Color _visibleColor = Color.clear;
	private float _fadeTimer = FadeTime;
	private int _blowSoundIndex = -1;

	public tk2dSpriteAnimator Animator
	{
		get
		{
			if (_animator == null)
			{
				_animator = GetComponent<tk2dSpriteAnimator>();
			}
			return _animator;
		}
	}

	public bool IsForward
	{
		get
		{
			return Animator.CurrentClip.name == "Forward";
		}
		set
		{
			if (value)
			{
				Animator.Play("Forward", true);
			}
			else
			{
				Animator.Play("Backward", true);
			}
		}
	}

	public override void Reset()
	{
		base.Reset();
		InitColors();
		_fadeTimer = FadeTime;
	}

	public void Show(float forcePercent)
	{
		UpdateFPS(forcePercent);

		if (gameObject.activeSelf && _isShowing)
			return;

		// Reverses a fade midway: 0.1 s into the 0.3 s fade-out the timer becomes 0.2, so the
		// fade-in resumes at the same alpha of two thirds instead of jumping.
		if (gameObject.activeSelf && !_isShowing && _fadeTimer < FadeTime)
			_fadeTimer = FadeTime - _fadeTimer;
		else
		{
			_fadeTimer = 0;
			gameObject.SetActive(true);
		}
		_isShowing = true;
		Update();

		_blowSoundIndex = SoundManager.Instance.PlayBlow();
	}

	public void Hide()
	{
		// Returns when the object is inactive or a fade-out is already running.
		if (!gameObject.activeSelf || (!_isShowing && _fadeTimer < FadeTime))
			return;
		if (_isShowing && _fadeTimer < FadeTime)
			_fadeTimer = FadeTime - _fadeTimer;
		else
			_fadeTimer = 0;
		_isShowing = false;
		Update();

		SoundManager.Instance.StopBlow(_blowSoundIndex);
	}

	private void UpdateFPS(float percent)
	{
		// Maps force 0 to 1 onto 20 to 40 fps, e.g. 0.5 gives 30.
		Animator.ClipFps = Mathf.Lerp(FPSRange.Min, FPSRange.Max, percent);
	}

	protected void Start()
	{
		Animator.Play();
		InitColors();
		ZOffset += ZOffsetDelta;
		transform.ReplaceZ(Game.Player.transform.position.z + ZOffset);
	}

	protected void Update()
	{
		if (_fadeTimer < FadeTime)
		{
			_fadeTimer += Time.deltaTime;
			if (_isShowing)
			{
				Animator.Sprite.color = Color.Lerp(_invisibleColor, _visibleColor, _fadeTimer / FadeTime);
			}
			else
			{
				Animator.Sprite.color = Color.Lerp(_visibleColor, _invisibleColor, _fadeTimer / FadeTime);
				if (_fadeTimer >= FadeTime)
				{
					gameObject.SetActive(false);
				}
			}
		}
	}

	private bool InitColors()
	{
		// A clear visible colour means the sprite's own colour has not been captured yet, so this
		// runs only once.
		if (_visibleColor != Color.clear)
			return false;
		_visibleColor = Animator.Sprite.color;
		_invisibleColor = _visibleColor;
		_invisibleColor.a = 0;
		return true;
	}
}
