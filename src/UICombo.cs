/*
 * Manages the combo labels. When the combo reaches 2 or more, the current label fades out and a
 * pooled label takes its place, using a prefab chosen by the combo value and a color set from
 * UniqueRandom. A combo below 2 blinks the current label out. Labels return to the pool through
 * their Disabled event, and a restart frees all of them.
 */
using UnityEngine;

public class UICombo : SingletonBehaviour<UICombo>
{
	[System.Serializable]
	public class ColorSettings
	{
		public Color LabelTopColor;
		public Color LabelBottomColor;
		public Color External;
		public Color Middle;
		public Color Internal;
		public Color Flash;
	}

	private const int LabelZOffset = 2;

	public Transform LabelContainer;
	public ComboLabel[] LabelPrefabs;
	public ColorSettings[] Colors;

	[System.NonSerialized]
	private int _labelZ;
	[System.NonSerialized]
	private ComboLabel _activeLabel;
	[System.NonSerialized]
	private UniqueRandom _colorRand;
	[System.NonSerialized]
	private Pool<ComboLabel> _labelPool = new Pool<ComboLabel>(10);

	public void ShowCombo(int combo)
	{
		if (combo < 2)
		{
			if (_activeLabel != null)
			{
				_activeLabel.Disable(false);
			}

			return;
		}

		if (_activeLabel != null)
		{
			_activeLabel.Disable(true);
		}
		
		var colors = Colors[_colorRand.GetNext()];
		bool isNew;
		// Prefabs cycle with the combo: combo 2 uses index 0, and with three prefabs combo 5 uses
		// index 0 again.
		_activeLabel = _labelPool.Get(LabelPrefabs[(combo - 2) % LabelPrefabs.Length], LabelContainer, out isNew);
		_activeLabel.Configure(colors, combo);

		if (isNew)
		{
			// New labels each get a z 2 deeper and a single Disabled subscription; reused ones
			// already have it.
			_labelZ += LabelZOffset;
			_activeLabel.transform.ReplaceZLocal(_labelZ);
			_activeLabel.Disabled += Label_Disabled;
		}
	}

	private void Start()
	{
		_colorRand = new UniqueRandom(0, Colors.Length);
		UpdatePosition();

		foreach (var prefab in LabelPrefabs)
		{
			_labelPool.Prepare(prefab, LabelContainer, 3);
		}

		Game.Instance.BeforeRestart += Game_BeforeRestart;
		Game.Player.ComboChanged += Player_ComboChanged;
	}

	private void UpdatePosition()
	{
		transform.localPosition = new Vector2(UICamera.Center.x, UICamera.Center.y + Game.Player.BodyRadius * 2);
	}

	private void Player_ComboChanged(Player sender, System.EventArgs e)
	{
		ShowCombo(sender.Combo);
	}

	private void Label_Disabled(ComboLabel sender, System.EventArgs e)
	{
		_labelPool.Free(sender);

		// A replaced label finishes fading after a newer one is active, so only the current label
		// clears the reference.
		if (_activeLabel == sender)
		{
			_activeLabel = null;
		}
	}

	private void Game_BeforeRestart(bool isInGame)
	{
		// The reference is dropped before freeing, so no label is disabled after it returns to the
		// pool.
		_activeLabel = null;
		_labelPool.FreeAll();
	}
}
