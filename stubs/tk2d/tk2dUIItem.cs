// Replacement for 2D Toolkit (tk2d): a clickable UI item; there is no touch ray casting, the host clicks it with SimulateClick().
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    // When set, a press on a child item (see ManuallySetParent) is also a press on this item.
    public bool registerPressFromChildren;

    [NonSerialized]
    private tk2dUIItem _parentUIItem;

    public event Action OnDown;
    public event Action OnUp;
    public event Action OnClick;
    public event Action<tk2dUIItem> OnClickUIItem;

    private bool IsLive
    {
        get { return enabled && gameObject.activeInHierarchy; }
    }

    private tk2dUIItem PressParent
    {
        get { return _parentUIItem != null && _parentUIItem.registerPressFromChildren && _parentUIItem.IsLive ? _parentUIItem : null; }
    }

    public void ManuallySetParent(tk2dUIItem newParentUIItem)
    {
        _parentUIItem = newParentUIItem;
    }

    // A press and release on the item: OnDown, then OnUp, OnClick, OnClickUIItem; a parent that
    // registers presses from children gets the same events after the item.
    public void SimulateClick()
    {
        var pressed = new List<tk2dUIItem>();
        for (tk2dUIItem item = IsLive ? this : null; item != null; item = item.PressParent)
        {
            pressed.Add(item);
        }

        foreach (tk2dUIItem item in pressed)
        {
            if (item.OnDown != null)
            {
                item.OnDown();
            }
        }

        foreach (tk2dUIItem item in pressed)
        {
            item.Release();
        }
    }

    private void Release()
    {
        if (OnUp != null)
        {
            OnUp();
        }

        if (OnClick != null)
        {
            OnClick();
        }

        if (OnClickUIItem != null)
        {
            OnClickUIItem(this);
        }
    }
}
