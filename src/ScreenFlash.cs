/*
 * Flashes a full-screen white sprite in and back out while the input blocker is on and the back
 * button is disabled. Show first runs any callbacks still pending from an earlier flash, then
 * stores the new ones. The UI tick moves a progress value from 0 to 2. It calls onMiddle at full
 * white and, after restoring input, calls onEnd at 2.
 */
using System;
using UnityEngine;

public class ScreenFlash : SingletonBehaviour<ScreenFlash>
{
    public tk2dSprite WhitePoint;

    private static readonly Color _startColor = new Color(1, 1, 1, 0);
    private static readonly Color _middleColor = new Color(1, 1, 1, 1);
    private static readonly Color _endColor = new Color(1, 1, 1, 0);
    
    /// <summary>
    /// 1 / 0.3 makes each half of the flash last about 0.3 seconds.
    /// </summary>
    private float _speedForward = 1 / 0.3f;
    private float _speedBackward = 1 / 0.3f;
    private float _lerp = 0;
    private Action _onMiddle = null;
    private Action _onEnd = null;

    public void Show(Action onMiddle, Action onEnd)
    {
        UI.Instance.InputBlocker.SetActive(true);
        UI.CanHandleBackButton = false;

        OnMiddle();
        OnEnd();

        _onEnd = onEnd;
        _onMiddle = onMiddle;

        gameObject.SetActive(true);
        _lerp = 0;

        tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
        tk2dUIManager.Instance.OnInputUpdate += tk2dUIManager_OnInputUpdate;
    }

    private void Start()
    {
        // Scales the sprite to twice the larger camera dimension so it covers the whole screen.
        float size = (Mathf.Max(UICamera.Width, UICamera.Height) * 2) / (float)WhitePoint.GetHeight();
        WhitePoint.scale = new Vector3(size, size, 1);
    }

    private void OnMiddle()
    {
        if (_onMiddle != null)
        {
            // The field is cleared before the call, so a callback that calls Show cannot be run
            // twice.
            var t = _onMiddle;
            _onMiddle = null;
            t();
        }
    }

    private void OnEnd()
    {
        if (_onEnd != null)
        {
            var t = _onEnd;
            _onEnd = null;
            t();
        }
    }

    private void tk2dUIManager_OnInputUpdate()
    {
        Color color;
        if (_lerp < 1)
        {
            color = Color.Lerp(_startColor, _middleColor, _lerp);
            _lerp += _speedForward * tk2dUITime.deltaTime;

            if (_lerp >= 1)
            {
                OnMiddle();
            }
        }
        else
        {
            color = Color.Lerp(_middleColor, _endColor, _lerp - 1);
            _lerp += _speedBackward * tk2dUITime.deltaTime;
        }

        WhitePoint.color = color;

        if (_lerp >= 2)
        {
            tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
            gameObject.SetActive(false);

            UI.CanHandleBackButton = true;
            UI.Instance.InputBlocker.SetActive(false);
            OnEnd();
        }
    }
}
