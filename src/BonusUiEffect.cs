/*
 * Plays a short bonus banner when a health, shield or speed pickup is worth announcing. Show
 * rejects the pickup if the player already has its benefit. Otherwise it picks the sprite and
 * flash color, places the banner near the top, resets _lerp and starts a strobe-then-fade screen
 * flash. Each frame, Update walks _lerp through five stages: slide in, snap back, settle, hold,
 * then fade while stretching, and finally hides the banner.
 */
using UnityEngine;

public class BonusUiEffect : SingletonBehaviour<BonusUiEffect>
{
	private static readonly Color InvisibleColor = new Color(1, 1, 1, 0);
	private static readonly Color VisibleColor = new Color(1, 1, 1, 1);

	private static readonly Vector3 StartScale = Vector3.one;
	private static readonly Vector3 EndScale = new Vector3(1, 2, 1);

	[SerializeField]
	private tk2dSprite _sprite;
	[System.NonSerialized]
	private float _lerp;
	[System.NonSerialized]
	private int[] _xPositions;

	[SerializeField]
	private Color _hpBoostColor = Color.white;
	[SerializeField]
	private Color _shieldColor = Color.white;
	[SerializeField]
	private Color _speedBonusColor = Color.white;

	/// <summary>
	/// Returns false and changes nothing when the type is not one of the three bonuses or the
	/// player already has the benefit (health above 70, a shell, or a positive speed bonus). Health
	/// of exactly 70 still shows.
	/// </summary>
	public bool Show(ObjectType obj)
	{
		Color bgColor;

		if (obj == ObjectType.HpBoost)
		{
			if (Game.Player.Health > 70)
			{
				return false;
			}
			_sprite.SetSprite("HpBoostUiEffect");
			bgColor = _hpBoostColor;
		}
		else if (obj == ObjectType.Shield)
		{
			if (Game.Player.HasShell())
			{
				return false;
			}
			_sprite.SetSprite("ShieldUiEffect");
			bgColor = _shieldColor;
		}
		else if (obj == ObjectType.SpeedBonus)
		{
			if (Game.Player.HasPositiveSpeedBonus())
			{
				return false;
			}
			_sprite.SetSprite("SpeedBonusUiEffect");
			bgColor = _speedBonusColor;
		}
		else
		{
			return false;
		}

		var bounds = _sprite.GetBoundsNotScaled();
		// Places the sprite's vertical half-extent plus 80 units below UICamera.Height.
		transform.ReplaceYLocal(UICamera.Height - bounds.extents.y - 80);
		var xFrom = (int)bounds.size.x;
		// Keyframes for the x value: it starts off to the left by the sprite's full width,
		// overshoots to 40, eases back to 25, then returns to 40. For a 300-wide sprite the path
		// is -300, 40, 25, 40.
		_xPositions = new int[] {
			  -xFrom
			, 40
			, 25
			, 40
		};
		_sprite.color = VisibleColor;
		_sprite.scale = StartScale;
		_lerp = 0;

		this.gameObject.SetActive(true);
		GameScreenFlash.Instance.ShowStrobeBlind(bgColor);
		Update(0);
		return true;
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
	}

	private void Update()
	{
		Update(Time.deltaTime);
	}

	private void Update(float deltaTime)
	{
		// Each whole-number band of _lerp is one stage, and its rate sets the duration. The stages
		// last about 0.21 s, 0.04 s, 0.21 s, 0.2 s (hold) and 0.37 s (fade). SmoothStep clamps, so
		// overshooting a band's end lands exactly on that keyframe.
		if (_lerp < 1)
		{
			_lerp += deltaTime * 4.8f;
			transform.ReplaceXLocal(Mathf.SmoothStep(_xPositions[0], _xPositions[1], _lerp));
			return;
		}

		if (_lerp < 2)
		{
			_lerp += deltaTime * 24;
			transform.ReplaceXLocal(Mathf.SmoothStep(_xPositions[1], _xPositions[2], _lerp - 1));
			return;
		} 
		
		if (_lerp < 3)
		{
			_lerp += deltaTime * 4.8f;
			transform.ReplaceXLocal(Mathf.SmoothStep(_xPositions[2], _xPositions[3], _lerp - 2));
			return;
		}

		if (_lerp < 4)
		{
			_lerp += deltaTime * 5;
			return;
		}

		if (_lerp < 5)
		{
			_lerp += deltaTime * 2.67f;
			var t = Mathf.SmoothStep(0, 1, _lerp - 4);
			_sprite.color = Color.Lerp(VisibleColor, InvisibleColor, t);
			_sprite.scale = Vector3.Lerp(StartScale, EndScale, t);
			return;
		}

		// Reached once _lerp is 5 or more, after the fade has finished.
		Hide();
	}
}
