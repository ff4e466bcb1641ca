/*
 * Gives each subclass a lazily found static Instance, plus static helpers that run an action after
 * some seconds or frames. The delays run as coroutines started on Game.Instance, not on the
 * subclass's own object.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Scene singleton. Instance is looked up among all loaded objects (inactive ones too), so no Awake is needed.
/// </summary>
public class SingletonBehaviour<T> : CachedBehaviour where T : CachedBehaviour
{
    [NonSerialized]
    private static T _instance;

    public static T Instance
    {
        get
        {
            // Unity's == counts a destroyed object as null, so the lookup runs again after the
            // cached instance is destroyed. With several objects, the first one returned is used.
            if (_instance == null)
            {
                var objects = Resources.FindObjectsOfTypeAll(typeof(T));
                _instance = objects.Length > 0 ? (T)objects[0] : null;
            }

            return _instance;
        }
    }

    #region Delays

    public static void DelayForSeconds(Action action, float seconds)
    {
        Game.Instance.StartCoroutine(DelayForSecondsCoroutine(action, seconds));
    }

    public static void DelayFrames(Action action, int frames)
    {
        Game.Instance.StartCoroutine(DelayFramesCoroutine(action, frames));
    }

    private static IEnumerator DelayForSecondsCoroutine(Action action, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    private static IEnumerator DelayFramesCoroutine(Action action, int frames)
    {
        // With frames 0, the loop is skipped and the action runs as soon as the coroutine starts.
        for (var i = 0; i < frames; i++)
        {
            yield return null;
        }
        action();
    }

    #endregion
}
