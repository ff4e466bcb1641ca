/*
 * Shows a dash trail pointing along the dash direction. Show resets and orients it; Update slides
 * the container back and fades every item over two stages, then hides it.
 */
using UnityEngine;

public class DashUI : SingletonBehaviour<DashUI>
{
	private static readonly Color StartColor = new Color(1, 1, 1, 0.45f);
	private static readonly Color MiddleColor = new Color(1, 1, 1, 0.25f);
	private static readonly Color EndColor = new Color(1, 1, 1, 0);
	[SerializeField]
	private tk2dSprite[] _dashItems;
	[SerializeField]
	private Transform _movableContainer;

	[System.NonSerialized]
	private float _lerp;

	public void Show(Vector2 direction)
	{
		this.gameObject.SetActive(true);
		_lerp = 0;
		// Turns local x to point along direction, so moving the container toward −200 trails
		// behind the dash.
		this.transform.right = direction;
		_movableContainer.localPosition = Vector3.zero;
		Update(0);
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
		// Stage one (about 0.21 s) slides to −200 and fades alpha from 0.45 to 0.25. Stage two
		// (about 0.08 s) fades to 0.
		if (_lerp < 1)
		{
			_lerp += deltaTime * 4.8f;
			_movableContainer.ReplaceXLocal(Mathf.Lerp(0, -200, _lerp));
			var color = Color.Lerp(StartColor, MiddleColor, _lerp);

			foreach (var dashItem in _dashItems)
			{
				dashItem.color = color;
			}
		}
		else if (_lerp < 2)
		{
			_lerp += deltaTime * 12;
			var color = Color.Lerp(MiddleColor, EndColor, _lerp - 1);

			foreach (var dashItem in _dashItems)
			{
				dashItem.color = color;
			}
		}
		else
		{
			Hide();
		}
	}
}
