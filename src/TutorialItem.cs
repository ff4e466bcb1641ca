using System;
using UnityEngine;

/// <summary>
/// The pages of one tutorial (TutorialWindow.Items is indexed by (int)TutorialType).
/// </summary>
[Serializable]
public class TutorialItem
{
    public GameObject[] Pages;
}
