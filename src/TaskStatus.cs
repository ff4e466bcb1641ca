/*
 * Plays a banner for a completed task or a bonus stage. A coloured flash grows and fades in and
 * out while the text fades in. The banner then moves from a point offset from the screen centre to
 * the score label's height, holds, and fades away. One _lerp value runs through five one-unit
 * phases, each advanced at its own rate, and the object then deactivates. Show picks the text
 * sprite and flash colour, resets _lerp and sets the start and end positions.
 */
using UnityEngine;
using System;

public class TaskStatus : SingletonBehaviour<TaskStatus>
{
    public enum Status
    {
        Completed, BonusStage
    }

    /// <summary>
    /// The flash grows from the first scale to the second in phase one and shrinks back in phase
    /// two.
    /// </summary>
    private static readonly Vector3[] Scales = new[] {
        new Vector3(0.67f, 0.33f, 1f),
        new Vector3(1.66f, 1.33f, 1f)
    };

    [SerializeField]
    private tk2dSprite _flash;
    [SerializeField]
    private tk2dSprite _text;
    [SerializeField]
    private Color TaskCompleteFlashColor = Color.green;
    [SerializeField]
    private Color BonusStageFlashColor = Color.cyan;
    
    [System.NonSerialized]
    private float _lerp;
    [System.NonSerialized]
    private Color _flashColor = Color.white;
    [System.NonSerialized]
    private Color _textColor = Color.white;
    [System.NonSerialized]
    private Vector2 _startPos;
    [System.NonSerialized]
    private Vector2 _endPos;

    public void Show(Status status)
    {
        switch (status)
        {
            case Status.Completed:
                _text.SetSprite("TaskStatusComplete");
                _flashColor = TaskCompleteFlashColor;
                break;
            case Status.BonusStage:
                _text.SetSprite("TaskStatusBonusStage");
                _flashColor = BonusStageFlashColor;
                break;
            // Reached only by a value cast outside the two named statuses, and the banner is then
            // hidden.
            default:
                Debug.LogError("Unknown task status: " + status);
                Hide();
                return;
        }

        gameObject.SetActive(true);
        _lerp = 0;
        // With _lerp at 0 this sets both alphas to 0 and the flash to its small scale before the
        // sprites are turned on.
        Update(0f);
        _text.gameObject.SetActive(true);
        _flash.gameObject.SetActive(true);

        _startPos = UICamera.Center;
        // The start point is offset from the centre by the player's diameter plus 20 units, and x
        // stays at the centre.
        _startPos.y += Game.Player.BodyRadius * 2 + 20f;
        _endPos = _startPos;
        _endPos.y = GameUI.Instance.ScoreLabel.transform.localPosition.y;
        
        transform.ReplaceXYLocal(_startPos);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        Update(Time.deltaTime);
    }

    void Update(float deltaTime)
    {
        // Phase one lasts 0.125 s, phases two and three about 0.33 s each, the hold 0.5 s and the
        // fade-out about 0.54 s.
        if (_lerp < 1f)
        {
            _lerp += deltaTime * 8f;
            _flashColor.a = _lerp;
            _flash.color = _flashColor;
            _flash.scale = Vector3.Lerp(Scales[0], Scales[1], Mathf.SmoothStep(0f, 1f, _lerp));
            _textColor.a = _lerp;
            _text.color = _textColor;
        }
        else if (_lerp < 2f)
        {
            _lerp += deltaTime * 3f;
            _flash.scale = Vector3.Lerp(Scales[1], Scales[0], Mathf.SmoothStep(0f, 1f, _lerp - 1f));
            _flashColor.a = Mathf.Lerp(1, 0, _lerp - 1f);
            _flash.color = _flashColor;

            // Phase two ends with the flash turned off. Only the text remains for the move and the
            // fade-out.
            if (_lerp >= 2f)
            {
                _flash.gameObject.SetActive(false);
            }
        }
        else if (_lerp < 3f)
        {
            _lerp += deltaTime * 3f;
            var pos = Vector2.Lerp(_startPos, _endPos, Mathf.SmoothStep(0f, 1f, _lerp - 2f));
            transform.ReplaceXYLocal(pos);
        }
        else if (_lerp < 4f)
        {
            _lerp += deltaTime * 2f;
        }
        else if (_lerp < 5f)
        {
            _lerp += deltaTime * 1.85f;
            _textColor.a = Mathf.Lerp(1, 0, _lerp - 4f);
            _text.color = _textColor;
        }
        else
        {
            Hide();
        }
    }
}
