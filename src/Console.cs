/*
 * Copies Unity log messages into an on-screen text console. HandleLog is registered as the
 * application's log callback and appends each message to one string, then trims that string to its
 * newest characters and opens the console for anything worse than a warning. Update toggles the
 * console on Ctrl+BackQuote, and OnGUI draws the text only while it is visible.
 */
using UnityEngine;

public class Console : MonoBehaviour
{
    private const int MaxOutputLength = 7000;

    private const bool PauseOnError = true;
    private const bool ShowOnError = true;

    public GUISkin Skin;

    private bool _isVisible;

    private string _output;
    private Vector2 _scroll;

#region Event handlers

    private void Start()
    {
        Application.RegisterLogCallback(HandleLog);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.BackQuote) && Input.GetKey(KeyCode.LeftControl))
        {
            Flip();
        }
    }

    private void OnGUI()
    {
        if (_isVisible)
        {
            PaintConsole();
        }
    }

#endregion //Event handlers

    private void Flip()
    {
        _isVisible = !_isVisible;
    }

    private void PaintConsole()
    {
        if (Skin != null)
        {
            GUI.skin = Skin;
        }
        else
        {
            GUI.skin.label.normal.textColor = Color.red;
        }

        GUI.depth = -10000;
        GUILayout.BeginArea(new Rect(0, 5, Screen.width, Screen.height / 2));
        _scroll = GUILayout.BeginScrollView(_scroll);
        GUILayout.Label(_output);
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    protected void OnEnable()
    {
        Application.RegisterLogCallback(HandleLog);
    }

    protected void OnDisable()
    {
        Application.RegisterLogCallback(null);
    }

    private void HandleLog(string logString, string stackTrace, LogType type)

    {
        _output += string.Format("{0}: {1}{2}", type.ToString(), logString, System.Environment.NewLine);
        // The scroll view clamps this huge offset to its end, so the newest line stays in view.
        _scroll.y = 1e10f;

        if (_output.Length > MaxOutputLength)
        {
            // Keeps only the last MaxOutputLength characters, which can cut mid-line: at 7050
            // characters the first 50 are removed.
            _output = _output.Remove(0, _output.Length - MaxOutputLength);
        }

        // Error, Assert and Exception messages open a hidden console; Log and Warning never do.
        if (ShowOnError && type != LogType.Log && type != LogType.Warning && !_isVisible)
        {
            Flip();
        }
    }
}
