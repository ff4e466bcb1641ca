/*
 * Animates one pooled combo label "xN" with two timelines that run together. _flashLerp drives a
 * burst behind the label. _animationLerp drives the label itself: it grows and fades in, rises,
 * then idles. Configure sets the text, colors and which of the four decorative sprites show for
 * the combo value. Reset restarts both timelines. Nothing disappears until Disable is called; then
 * the label either fades or blinks out, deactivates itself and raises Disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComboLabel : CachedBehaviour
{
	/// <summary>
	/// Blink schedule for the non-fading exit, measured against exit progress t. The first
	/// threshold above t decides visibility by index parity, where even means visible. t 0.1 gives
	/// index 0 (visible), t 0.3 gives index 1 (hidden), and t 0.95 gives index 6 (visible).
	/// </summary>
	private static readonly float[] DisappearanceTimings = new float[] {
		  0.2f
		, 0.4f
		, 0.6f
		, 0.7f
		, 0.8f
		, 0.9f
		, 1000
	};

	/// <summary>
	/// Rates per second on the lerps. Scale-in takes 9/50 = 0.18 s, the rise 13/20 = 0.65 s, the
	/// blink exit 0.5 s and the fade exit 0.2 s.
	/// </summary>
	private const float ScaleAnimationSpeed = 50f / 9;
	private const float MovementAnimationSpeed = 20f / 13;
	private const float DisappearanceRegularSpeed = 2;
	private const float DisappearanceAlphaSpeed = 5;

	private const float StartAlpha = 0;
	private const float MiddleAlpha = 0.8f;
	private const float EndAlpha = 1;

	public tk2dTextMesh Shadow;
	public tk2dTextMesh Label;

	public tk2dSprite[] Sprites;
	public tk2dSprite Flash;
	public tk2dSprite FlashInternal;

	private static readonly Vector3[] FlashScales = new Vector3[] {
		  new Vector3(0.2f, 0.5f, 1)
		, new Vector3(1.8f, 2.8f, 1)
	};

	/// <summary>
	/// Shared by all labels and built lazily in Reset as half of FlashScales. Update reads it, so
	/// Reset must run before the first Update.
	/// </summary>
	private static Vector3[] FlashInternalScales;

	private int _movementHeight = 120;

	private float _animationLerp;
	private float _flashLerp;
	private bool _isDisabling = true;

	private Color _topColor;
	private Color _bottomColor;
	private Color _shadowColor;

	private bool _isLabelsActive = true;
	private List<tk2dSprite> _activeSprites = new List<tk2dSprite>(4);
	/// <summary>
	/// Chosen by Disable. True fades the label out; false blinks it using DisappearanceTimings.
	/// </summary>
	private bool _isDisablingAlpha;

	private static readonly Vector3 StartScale = new Vector3(0.35f, 0.35f, 1);
	private static readonly Vector3 EndScale = new Vector3(1, 1, 1);

	public event EventHandler<ComboLabel, System.EventArgs> Disabled;

	public string Text
	{
		get { return Label.text; }
		set
		{
			Label.text = value;
			Label.Commit();
			Shadow.text = value;
			Shadow.Commit();
		}
	}

	public void Configure(UICombo.ColorSettings settings, int value)
	{
		_topColor = settings.LabelTopColor;
		_bottomColor = settings.LabelBottomColor;
		Text = "x" + value;

		_activeSprites.Clear();

		// Value 2 maps to id 0. Examples: x2 shows only Sprites[0] at 0.7; x5 (id 3) shows
		// Sprites[1] at 0.9; x12 (id 10) shows Sprites[1] and Sprites[2]; x20 (id 18) shows all
		// four at scale 1. This requires at least four entries in Sprites.
		var id = value - 2;

		if (id < 3 || id >= 15)
		{
			Sprites[0].color = settings.External;
			Sprites[0].scale = Vector3.one * (id < 3 ? 0.7f : 1f);
			_activeSprites.Add(Sprites[0]);
		}

		if ((id >= 3 && id <= 5) || id >= 9)
		{
			Sprites[1].color = settings.External;
			Sprites[1].scale = Vector3.one * (id <= 5 ? 0.9f : 1f);
			_activeSprites.Add(Sprites[1]);
		}

		if (id >= 9)
		{
			Sprites[2].color = settings.Middle;
			Sprites[2].scale = Vector3.one;
			_activeSprites.Add(Sprites[2]);
		}

		if ((id >= 6 && id <= 8) || (id >= 12 && id <= 14) || id >= 18)
		{
			Sprites[3].color = settings.Internal;
			Sprites[3].scale = Vector3.one * (id >= 6 && id <= 8 ? 1.25f : 1);
			_activeSprites.Add(Sprites[3]);
		}

		// Every unchosen sprite is deactivated. ChangeAlpha only touches _activeSprites, so hidden
		// ones keep whatever alpha they had.
		foreach (var sprite in Sprites)
		{
			sprite.gameObject.SetActive(_activeSprites.Contains(sprite));
		}

		Flash.color = settings.Flash;
		Flash.gameObject.SetActive(true);
		Update(0);
	}

	public void Disable(bool isAlpha)
	{
		_isDisabling = true;
		_isDisablingAlpha = isAlpha;
	}

	public override void Reset()
	{
		base.Reset();

		if (FlashInternalScales == null)
		{
			FlashInternalScales = new Vector3[FlashScales.Length];

			for (int i = 0; i < FlashInternalScales.Length; i++)
			{
				FlashInternalScales[i] = FlashScales[i] * 0.5f;
			}
		}

		_isDisabling = false;
		_animationLerp = 0;
		_flashLerp = 0;
		transform.ReplaceXYLocal(0, 0);
		Label.gameObject.SetActive(true);
		Update(0);
	}

	private void Start()
	{
		// Scales the rise distance once to the UI scale; a scale of 2 turns 120 into 240.
		_movementHeight = (int)(_movementHeight * Consts.UI.Scale);
		if (Consts.UI.FontScale != 1)
		{
			Shadow.transform.localPosition = Shadow.transform.localPosition.MulitplyXY(Consts.UI.FontScale);
		}
	}

	private void Update()
	{
		Update(Time.deltaTime);
	}

	private void Update(float deltaTime)
	{
		// The flash runs every frame regardless of the label stage. From 0 to 1 (1/8 s) it grows
		// and brightens; from 1 to 2 (0.5 s) it shrinks and fades. Past 2, neither branch runs.
		if (_flashLerp < 1)
		{
			_flashLerp += deltaTime * 8;

			var t = Mathf.SmoothStep(0, 1, _flashLerp);
			Color c = Flash.color;
			c.a = Mathf.SmoothStep(0, 0.9f, t);
			Flash.color = c;

			c = FlashInternal.color;
			c.a = Mathf.SmoothStep(0, 0.7f, t);
			FlashInternal.color = c;

			Flash.scale = Vector3.Lerp(FlashScales[0], FlashScales[1], t);
			FlashInternal.scale = Vector3.Lerp(FlashInternalScales[0], FlashInternalScales[1], t);
		}
		else if (_flashLerp < 2)
		{
			_flashLerp += deltaTime * 2;

			var t = Mathf.SmoothStep(0, 1, _flashLerp - 1);
			Flash.scale = Vector3.Lerp(FlashScales[1], FlashScales[0], t);
			FlashInternal.scale = Vector3.Lerp(FlashInternalScales[1], FlashInternalScales[0], t);

			Color c = Flash.color;
			c.a = Mathf.SmoothStep(0.9f, 0, _flashLerp - 1);
			Flash.color = c;

			c = FlashInternal.color;
			c.a = Mathf.SmoothStep(0.7f, 0, _flashLerp - 1);
			FlashInternal.color = c;

			if (_flashLerp >= 2)
			{
				Flash.gameObject.SetActive(false);
			}
		}


		// Each stage returns early, so only one label stage advances per frame.
		if (_animationLerp < 1)
		{
			_animationLerp += deltaTime * ScaleAnimationSpeed;
			ChangeScale(Vector3.Lerp(StartScale, EndScale, _animationLerp));
			ChangeAlpha(Mathf.Lerp(StartAlpha, MiddleAlpha, _animationLerp));
			CommitLabelChanges();
			return;
		}

		if (_animationLerp < 2)
		{
			_animationLerp += deltaTime * MovementAnimationSpeed;
			var t = _animationLerp - 1;
			var position = transform.localPosition;
			position.y = Mathf.SmoothStep(0, _movementHeight, t);
			transform.localPosition = position;
			ChangeAlpha(Mathf.Lerp(MiddleAlpha, EndAlpha, t));
			CommitLabelChanges();
			return;
		}

		// After the rise, the label holds until Disable sets _isDisabling. The exit then counts on
		// from 2, so t runs from 0 to 1.
		if (_isDisabling)
		{
			_animationLerp += deltaTime * (_isDisablingAlpha ? DisappearanceAlphaSpeed : DisappearanceRegularSpeed);
			var t = _animationLerp - 2;

			if (_isDisablingAlpha)
			{
				ChangeAlpha(Mathf.Lerp(EndAlpha, StartAlpha, t));
				CommitLabelChanges();
			}
			else
			{
				for (int i = 0; i < DisappearanceTimings.Length; i++)
				{
					if (t >= DisappearanceTimings[i])
					{
						continue;
					}

					var newActive = i % 2 == 0;

					if (_isLabelsActive != newActive)
					{
						_isLabelsActive = newActive;
						Label.gameObject.SetActive(_isLabelsActive);
					}

					break;
				}
			}

			// Deactivation comes before Disabled fires; UICombo's handler returns this label to
			// its pool.
			if (t >= 1)
			{
				this.gameObject.SetActive(false);
				Disabled.InvokeThreadSafe(this, System.EventArgs.Empty);
			}
		}
	}

	private void ChangeAlpha(float alpha)
	{
		_topColor.a = alpha;
		Label.color = _topColor;
		_bottomColor.a = alpha;
		Label.color2 = _bottomColor;
		// _shadowColor only ever gets its alpha set, so its RGB stays at the default of black; the
		// shadow uses half the label alpha.
		_shadowColor.a = alpha * 0.5f;
		Shadow.color = _shadowColor;

		foreach (var sprite in _activeSprites)
		{
			Color c = sprite.color;
			c.a = alpha;
			sprite.color = c;
		}
	}

	private void ChangeScale(Vector3 scale)
	{
		Label.transform.localScale = scale;
	}

	private void CommitLabelChanges()
	{
		Label.Commit();
		Shadow.Commit();
	}
}
