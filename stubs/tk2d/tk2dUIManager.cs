// Replacement for 2D Toolkit (tk2d): the UI manager; raises OnInputUpdate once a frame with tk2dUITime.deltaTime set.
using System;
using UnityEngine;

/// <summary>
/// Only times frames into tk2dUITime.deltaTime and raises OnInputUpdate; tk2d's manager also casts
/// touches onto UI items.
/// </summary>
public class tk2dUIManager : MonoBehaviour
{
    private static tk2dUIManager _instance;

    [NonSerialized]
    private float _lastRealTime;

    public event Action OnInputUpdate;

    public static tk2dUIManager Instance
    {
        get
        {
            if (_instance == null)
            {
                foreach (tk2dUIManager manager in Resources.FindObjectsOfTypeAll(typeof(tk2dUIManager)))
                {
                    _instance = manager;
                    break;
                }
            }

            return _instance;
        }
    }

    private void OnEnable()
    {
        _lastRealTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        tk2dUITime.deltaTime = Time.realtimeSinceStartup - _lastRealTime;
        _lastRealTime = Time.realtimeSinceStartup;
        if (OnInputUpdate != null)
        {
            OnInputUpdate();
        }
    }
}
