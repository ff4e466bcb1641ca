// Replacement for 2D Toolkit (tk2d): a button showing upStateGO or downStateGO while pressed (project change: Label).
using UnityEngine;

/// <summary>
/// Shows upStateGO when released and downStateGO when pressed, following uiItem's OnDown and OnUp
/// while enabled.
/// </summary>
public class tk2dUIUpDownButton : tk2dUIBaseItemControl
{
    public GameObject upStateGO;
    public GameObject downStateGO;
    public tk2dTextMesh Label;

    private void OnEnable()
    {
        SetState(false);
        if (uiItem != null)
        {
            uiItem.OnDown += ButtonDown;
            uiItem.OnUp += ButtonUp;
        }
    }

    private void OnDisable()
    {
        if (uiItem != null)
        {
            uiItem.OnDown -= ButtonDown;
            uiItem.OnUp -= ButtonUp;
        }
    }

    private void ButtonDown()
    {
        SetState(true);
    }

    private void ButtonUp()
    {
        SetState(false);
    }

    private void SetState(bool isDown)
    {
        if (upStateGO != null && upStateGO.activeSelf == isDown)
        {
            upStateGO.SetActive(!isDown);
        }

        if (downStateGO != null && downStateGO.activeSelf != isDown)
        {
            downStateGO.SetActive(isDown);
        }
    }
}
