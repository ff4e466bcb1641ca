using System;
using UnityEngine;

public class LevelItem : CachedBehaviour
{
    private static readonly Color AvailableColor = Color.white;
    private static readonly Color UnavailableColor = new Color(1f, 1f, 1f, 0.35f);

    public tk2dTextMesh IndexLabel;
    public tk2dSprite Footer;
    public tk2dSprite[] Stars;
    public GameObject LockIcon;
    public GameObject NewIcon;
    public Vector2Int Size;

    [NonSerialized]
    public int DisplayLevelIndex;
    [NonSerialized]
    public int ActualLevelIndex;

    public void Init()
    {
        Configure(0, false, false, true);
    }

    /// <summary>
    /// Shows the number and starCount stars of an open level; a lock on a locked one; nothing but a dim
    /// footer on a level that does not exist yet (not available).
    /// </summary>
    public void Configure(int starCount, bool isLocked, bool isNew, bool isAvailable)
    {
        bool isOpen = isAvailable && !isLocked;

        IndexLabel.gameObject.SetActive(isOpen);
        IndexLabel.SetText(DisplayLevelIndex.ToString());

        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].gameObject.SetActive(isOpen && i < starCount);
        }

        LockIcon.SetActive(isAvailable && isLocked);
        NewIcon.SetActive(isOpen && isNew);
        Footer.color = isAvailable ? AvailableColor : UnavailableColor;
    }
}
