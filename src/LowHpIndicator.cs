/*
 * Shows red-corner style sprites whose opacity rises as health falls below 60. Apply records the
 * new health. Drops, small changes and changes that stay above 60 apply at once. Larger rises
 * animate from the currently shown value, with Update interpolating until done and then
 * re-checking visibility.
 */
using UnityEngine;

public class LowHpIndicator : SingletonBehaviour<LowHpIndicator>
{
	private const float MinVisibleHealth = 60f;

	[SerializeField]
	private tk2dSprite _bottomLeft;
	[SerializeField]
	private tk2dSprite _bottomRight;
	[SerializeField]
	private tk2dSprite _topRight;
	[SerializeField]
	private tk2dSprite _topLeft;

	[System.NonSerialized]
	private tk2dSprite[] _allSprites;
	[System.NonSerialized]
	private bool _isInitalized;
	[System.NonSerialized]
	private float _fromHealth;
	[System.NonSerialized]
	private float _toHealth;
	/// <summary>
	/// float.MaxValue means no animation is running; Apply treats it as finished.
	/// </summary>
	[System.NonSerialized]
	private float _lerp = float.MaxValue;
	[System.NonSerialized]
	private float _speed = 1;

	public void Init()
	{
		if (_isInitalized)
		{
			return;
		}

		_isInitalized = true;
		_allSprites = new tk2dSprite[] {
			  _bottomLeft
			, _bottomRight
			, _topLeft
			, _topRight
		};

		_bottomLeft.transform.ReplaceXYLocal(0, 0);
		_bottomRight.transform.ReplaceXYLocal(UICamera.Width, 0);
		_topLeft.transform.ReplaceXYLocal(0, UICamera.Height);
		_topRight.transform.ReplaceXYLocal(UICamera.Width, UICamera.Height);
	}

	public void Apply(float health, bool immediate)
	{
		Init();

		if (_lerp >= 1 || immediate)
		{
			_fromHealth = _toHealth;
		}
		else
		{
			// If an animation is in progress, it restarts from the value currently shown, so the
			// corners don't jump.
			_fromHealth = Mathf.SmoothStep(_fromHealth, _toHealth, _lerp);
		}

		_toHealth = health;

		// Only health rises of more than 5 that start at or below 60 animate; everything else
		// applies immediately. For example, going from 20 to 50 animates, while 50 down to 20
		// snaps.
		if (immediate || Mathf.Abs(_toHealth - _fromHealth) <= 5 || _toHealth - _fromHealth < 0 || (_fromHealth > MinVisibleHealth && _toHealth > MinVisibleHealth))
		{
			if (UpdateActiveState())
			{
				ShowHealth(health);
			}
			_lerp = float.MaxValue;
			this.enabled = false;
		}
		else
		{
			// An endpoint above the threshold is clamped to 61, where alpha is already 0. This
			// makes the duration depend on the visible span: 30 to 100 becomes 30 to 61, speed
			// 126/31 ≈ 4.06, about 0.25 s.
			if (_fromHealth > MinVisibleHealth)
			{
				_fromHealth = MinVisibleHealth + 1;
			}
			else if (_toHealth > MinVisibleHealth)
			{
				_toHealth = MinVisibleHealth + 1;
			}
			this.gameObject.SetActive(true);
			this.enabled = true;
			_speed = Mathf.Abs(MinVisibleHealth * 2.1f / (_toHealth - _fromHealth));
			_lerp = 0;
			Update(0);
		}
	}

	private bool UpdateActiveState()
	{
		if (_toHealth > MinVisibleHealth)
		{
			this.gameObject.SetActive(false);
			return false;
		}
		else
		{
			this.gameObject.SetActive(true);
			return true;
		}
	}

	private void Update()
	{
		Update(Time.deltaTime);
	}

	private void Update(float deltaTime)
	{
		if (_lerp < 1)
		{
			_lerp += deltaTime * _speed;
			ShowHealth(Mathf.SmoothStep(_fromHealth, _toHealth, _lerp));
		}
		else
		{
			UpdateActiveState();
			this.enabled = false;
		}
	}

	private void ShowHealth(float health)
	{
		// Alpha is (60 − health) / 60, clamped. Health 30 gives 0.5, and health 0 gives 1.
		var color = new Color(1, 1, 1, Mathf.InverseLerp(MinVisibleHealth, 0, health));

		foreach (var spr in _allSprites)
		{
			spr.color = color;
		}
	}
}
