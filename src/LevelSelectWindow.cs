/*
 * Lists one location's levels as a grid, a row per level set and a LevelItem per level slot, with
 * a label beside rows that are locked or have no levels yet. Show picks the location's sets,
 * reuses or grows the item and label lists, configures each item from Settings and hides the rest.
 * A click opens the level through Game, or the OfferWindow for a locked set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelSelectWindow : WindowSingletonBehaviour<LevelSelectWindow>
{
    private const int ItemGap = 30;

    public LevelItem LevelItemPrefab;
    public tk2dTextMesh SetLabelPrefab;
    public Transform ItemsContainer;
    public tk2dTextMesh HeaderLabel;
    public tk2dUIItem BackButton;

    /// <summary>
    /// Guards Init so the back-button handler is attached once, whether Start or Show runs first.
    /// </summary>
    [NonSerialized]
    private bool _isInitialized;
    [NonSerialized]
    private int _locationIndex;
    [NonSerialized]
    private readonly List<LevelItem> _items = new List<LevelItem>();
    [NonSerialized]
    private readonly List<tk2dTextMesh> _setLabels = new List<tk2dTextMesh>();

    public void Init()
    {
        if (_isInitialized)
        {
            return;
        }

        ItemsContainer.ReplaceXYLocal(UICamera.Center);
        BackButton.OnClick += BackButton_OnClick;

        _isInitialized = true;
    }

    private void Start()
    {
        Init();
    }

    #region WindowSingletonBehaviour implementation

    public override void OnBackClick()
    {
        SoundManager.Instance.PlayLocationOut();
        UI.ExchangeWindows(LocationSelectWindow.Instance, this, false);
        LocationSelectWindow.Instance.Show(_locationIndex);
    }

    #endregion

    /// <summary>
    /// Lists the levels of the location (there is room for all of them, so the level to show needs no scrolling).
    /// </summary>
    public void Show(int locationIndex, int actualLevelIndexToShow)
    {
        Init();
        _locationIndex = locationIndex;
        gameObject.SetActive(true);

        // locationIndex indexes this array directly, so it must be 0, 1 or 2.
        string[] headers = { Locale.LocationSelect.CommandCenter, Locale.LocationSelect.Laboratory, Locale.LocationSelect.EngineBay };
        HeaderLabel.SetText(headers[locationIndex]);

        var setIndexes = new List<int>();
        for (int i = 0; i < Consts.LevelSet.List.Length; i++)
        {
            if (Consts.LevelSet.List[i].LocationIndex == locationIndex)
            {
                setIndexes.Add(i);
            }
        }

        Vector2Int size = LevelItemPrefab.Size;
        int gap = (int)(ItemGap * Consts.UI.Scale);
        float stepX = size.x + gap;
        float stepY = size.y + gap;
        // Right edge of a row: the last item's center, (LevelCount - 1) / 2 steps right of 0, plus
        // half an item width.
        float rowRight = (Consts.LevelSet.LevelCount - 1) * stepX * 0.5f + size.x * 0.5f;

        for (int row = 0; row < setIndexes.Count; row++)
        {
            int setIndex = setIndexes[row];
            Consts.LevelSet set = Consts.LevelSet.List[setIndex];
            // A whole set is locked while the total stars are below its threshold; every item in
            // the row shares this flag.
            bool isLocked = set.UnlockStarCount > Settings.StarCount;
            bool isNew = Settings.UnlockedNotPlayedLevelSets.Contains(setIndex);
            // Rows are centered vertically with the first on top: with three sets, y is stepY, 0
            // and -stepY.
            float y = ((setIndexes.Count - 1) * 0.5f - row) * stepY;

            for (int i = 0; i < Consts.LevelSet.LevelCount; i++)
            {
                // displayIndex numbers items within this location from 0, while levelIndex is
                // global. With LevelCount 4 and the location holding sets 3 and 4, the second item
                // of set 4 shows 6 but opens level 17.
                int displayIndex = row * Consts.LevelSet.LevelCount + i;
                int levelIndex = setIndex * Consts.LevelSet.LevelCount + i;
                bool isAvailable = levelIndex < Consts.Levels.List.Length;

                LevelItem item = GetItem(displayIndex);
                item.ActualLevelIndex = levelIndex;
                item.DisplayLevelIndex = displayIndex + 1;
                item.Configure(isAvailable ? Settings.GetStars(levelIndex) : 0, isLocked, isNew, isAvailable);
                float x = (i - (Consts.LevelSet.LevelCount - 1) * 0.5f) * stepX;
                // Items are centered on x, then shifted by half their size; with LevelCount 4 the
                // centers lie at -1.5, -0.5, 0.5 and 1.5 steps.
                item.transform.localPosition = new Vector3(x - size.x / 2, y + size.y / 2, 0f);
            }

            tk2dTextMesh label = GetSetLabel(row);
            // A set whose first level index lies beyond the level list has no levels; its centered
            // message wins over the locked counter.
            bool isComingSoon = setIndex * Consts.LevelSet.LevelCount >= Consts.Levels.List.Length;
            label.gameObject.SetActive(isComingSoon || isLocked);
            if (isComingSoon)
            {
                label.anchor = TextAnchor.MiddleCenter;
                label.transform.localPosition = new Vector3(0f, y, -1f);
                label.SetText(Locale.Game.LevelsComingSoon);
            }
            else if (isLocked)
            {
                label.anchor = TextAnchor.MiddleLeft;
                label.transform.localPosition = new Vector3(rowRight + gap, y, -1f);
                label.SetText(string.Format("{0} / {1}", Settings.StarCount, set.UnlockStarCount));
            }
        }

        // Items and labels created for a location with more sets stay in the lists; the ones this
        // location does not use are hidden.
        for (int i = setIndexes.Count * Consts.LevelSet.LevelCount; i < _items.Count; i++)
        {
            _items[i].gameObject.SetActive(false);
        }
        for (int i = setIndexes.Count; i < _setLabels.Count; i++)
        {
            _setLabels[i].gameObject.SetActive(false);
        }

        World.Levels = Consts.Levels.List;
        Game.Hide(true, true, true);
    }

    private LevelItem GetItem(int index)
    {
        // Show asks for indexes in increasing order, so the list grows by at most one item per
        // call, and the click handler is attached only at creation.
        if (index == _items.Count)
        {
            var item = (LevelItem)Instantiate(LevelItemPrefab);
            item.transform.parent = ItemsContainer;
            item.gameObject.SetActive(true);
            item.Init();
            item.GetComponent<tk2dUIItem>().OnClickUIItem += LevelItem_OnClickUIItem;
            _items.Add(item);
        }

        LevelItem result = _items[index];
        result.name = string.Format("Level {0}", index + 1);
        result.gameObject.SetActive(true);
        return result;
    }

    private tk2dTextMesh GetSetLabel(int row)
    {
        if (row == _setLabels.Count)
        {
            var label = (tk2dTextMesh)Instantiate(SetLabelPrefab);
            label.transform.parent = ItemsContainer;
            label.name = string.Format("Set {0}", row + 1);
            _setLabels.Add(label);
        }

        return _setLabels[row];
    }

    private void LevelItem_OnClickUIItem(tk2dUIItem uiItem)
    {
        if (!UI.CanHandleBackButton)
        {
            return;
        }

        int levelIndex = uiItem.GetComponent<LevelItem>().ActualLevelIndex;
        int setIndex = Consts.LevelSet.GetIndexByLevel(levelIndex);

        // Clicks on slots past the level list do nothing.
        if (levelIndex >= Consts.Levels.List.Length)
        {
            return;
        }

        if (Consts.LevelSet.List[setIndex].UnlockStarCount > Settings.StarCount)
        {
            SoundManager.Instance.PlayClick();
            OfferWindow.Instance.Show();
            return;
        }

        SoundManager.Instance.PlayLocationIn();
        // Remove is true only when the set was still marked new, so settings are saved only when
        // something changed.
        if (Settings.UnlockedNotPlayedLevelSets.Remove(setIndex))
        {
            Settings.Save();
        }

        // Order: hide this window, store the chosen level on Game.Player, restart, then show the
        // game only if no tutorial opened.
        gameObject.SetActive(false);
        Game.Player.LevelIndex = levelIndex;
        Game.Restart(true);

        // An in-game restart may open a tutorial, which shows the game itself when closed.
        if (!TutorialWindow.Instance.gameObject.activeSelf)
        {
            Game.Show();
        }
    }

    private void BackButton_OnClick()
    {
        OnBackClick();
    }
}
