// Helper of the service stand-ins (BillingUtility, AdUtility): their static events outlive a scene, so handlers of destroyed objects are dropped.
using System;

internal static class ServiceEvents
{
    // The handler without the delegates whose target is a destroyed UnityEngine.Object (e.g. a window of an earlier scene).
    public static T Live<T>(T handler) where T : Delegate
    {
        if (handler == null)
        {
            return null;
        }

        Delegate live = null;
        foreach (Delegate d in handler.GetInvocationList())
        {
            var target = d.Target as UnityEngine.Object;
            if ((object)target == null || target != null)
            {
                live = Delegate.Combine(live, d);
            }
        }

        return (T)live;
    }
}
