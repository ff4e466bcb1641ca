/*
 * Draws a full-screen tinted overlay. A strobe holds the color at 0.5 alpha briefly, then drops it
 * to clear. A blind fades from 0.35 alpha to 0 over 0.5 s. Strobe-blind runs the strobe and then
 * chains into the blind with the same color.
 */
using UnityEngine;

public class GameScreenFlash : SingletonBehaviour<GameScreenFlash>
{
	[SerializeField]
	private tk2dSprite _whitePoint;

	[System.NonSerialized]
	private bool _isStrobe;
	[System.NonSerialized]
	private bool _isBlind;
	[System.NonSerialized]
	private bool _isStrobeAndBlind;
	[System.NonSerialized]
	private float _lerp;
	[System.NonSerialized]
	private Color _colorFrom = Color.white;
	[System.NonSerialized]
	private Color _colorTo = Color.white;

	public void ShowStrobe(Color color)
	{
		_isStrobe = true;
		_isBlind = false;
		_isStrobeAndBlind = false;
		_colorFrom = color;
		_colorFrom.a = 0.5f;
		_colorTo = color;
		_colorTo.a = 0;
		Show();
	}

	public void ShowBlind(Color color, bool updateImmediate = true)
	{
		_isStrobe = false;
		_isBlind = true;
		_isStrobeAndBlind = false;
		_colorFrom = color;
		_colorFrom.a = 0.35f;
		_colorTo = color;
		_colorTo.a = 0;
		Show(updateImmediate);
	}

	public void ShowStrobeBlind(Color color)
	{
		ShowStrobe(color);
		// This is set after ShowStrobe, because ShowStrobe clears the flag.
		_isStrobeAndBlind = true;
	}

	public void Hide()
	{
		this.gameObject.SetActive(false);
	}

	private void Show(bool updateImmediate = true)
	{
		this.gameObject.SetActive(true);
		_lerp = 0;
		
		if (updateImmediate)
		{
			Update(0);
		}
	}

	private void Start()
	{
		// Scales the sprite so its height covers twice the larger screen side.
		var scale = (float)(Mathf.Max(UICamera.Width, UICamera.Height) * 2) / _whitePoint.GetHeight();
		_whitePoint.scale = new Vector3(scale, scale, 1);
	}

	private void Update()
	{
		Update(Time.deltaTime);
	}

	private void Update(float deltaTime)
	{
		if (_isStrobe)
		{
			// At 12 per second, the color switches after about 0.042 s and the strobe ends after
			// about 0.083 s.
			_lerp += deltaTime * 12;

			if (_lerp <= 0.5f)
			{
				_whitePoint.color = _colorFrom;
			}
			else
			{
				_whitePoint.color = _colorTo;
			}
		}
		else if(_isBlind)
		{
			_lerp += deltaTime * 2;
			_whitePoint.color = Color.Lerp(_colorFrom, _colorTo, _lerp);
		}

		if (_lerp >= 1)
		{
			if (_isStrobe && _isStrobeAndBlind)
			{
				// ShowBlind resets the alpha to 0.35 and clears the strobe flags. It skips the
				// extra Update, so the blind starts advancing next frame.
				ShowBlind(_colorFrom, false);
			}
			else
			{
				Hide();
			}
		}
	}
}
