/*
 * Drives the location picker: ship parts sit on an arc that a ScrollableWheel rotates, at scroller
 * value 0.5 per part index, while background layers turn with parallax and parts away from the
 * centre are tinted grey. Show picks each part's repair sprite from the total star count. When a
 * part has reached a state higher than the one last shown, Show sets up a crossfade with droids
 * over it and parks the selection on that part. After the window exchange, OnExchangeComplete
 * blocks input, and a per-frame input-update handler plays the repair, then scrolls to
 * Settings.LocationIndex, then unblocks input and detaches. Clicking the focused part opens
 * LevelSelectWindow.
 */
using System.Linq;
using UnityEngine;

public class LocationSelectWindow : WindowSingletonBehaviour<LocationSelectWindow>
{
    private static readonly Color InvisibleShipColor = new Color(1, 1, 1, 0);
    private static readonly Color DefaultShipColor = new Color(1, 1, 1, 1);
    /// <summary>
    /// Grey that UpdateBackgrounds blends toward as a part moves away from the focused position.
    /// </summary>
    private static readonly Color TintedShipColor = new Color(0.65f, 0.65f, 0.65f, 1);
    /// <summary>
    /// Per-layer rotation factor for BackgroundContainers; UpdateBackgrounds reads one entry per
    /// container, so this needs at least as many entries as that array.
    /// </summary>
    private static readonly float[] BackParallaxes = new float[] { 0.05f, 0.2f, 0.5f };
    /// <summary>
    /// Indexed by ship part; Init fills each format with 1 to 3, so part 0's states map to
    /// ShipHull1, ShipHull2 and ShipHull3.
    /// </summary>
    private static readonly string[] ShipPartSpriteNameFormat = new string[] { "ShipHull{0}", "ShipLab{0}", "ShipFactory{0}" };
    /// <summary>
    /// Static table built in Init, indexed [part][state] to sprite id: state 0 is the unrepaired
    /// sprite, and states 1 and 2 are reached through the ShipStateByStarCount thresholds.
    /// </summary>
    private static int[][] ShipPartSpriteIndexes;
    /// <summary>
    /// Crossfade progress per second, so a repair fade takes 1.5 s.
    /// </summary>
    private const float ShipPartAnimationSpeed = 2f / 3;
    /// <summary>
    /// Seconds between hiding each droid after the fade, so with N droids the tail lasts N × 0.2 s.
    /// </summary>
    private const float DroidDisappearanceTime = 0.2f;
    public tk2dUIUpDownButton MenuButton;
    public tk2dUIUpDownButton StoreButton;
    public Transform Content;
    public Transform LocationsContainer;
    public Transform[] Locations;
    public ScrollableWheel LocationsScroller;
    public Transform AllBackgroundsContainer;
    public Transform[] Backgrounds;
    public Transform[] BackgroundContainers;
    public tk2dUIItem[] ShipPartItems;
    public tk2dSprite[] ShipPartSprites;
    public tk2dSprite ShipPartAnimatedOld;
    public LocationDetail[] LocationDetails;
    public Transform DroidContainer;
    public tk2dSpriteAnimator[] DroidAnimators;
    public PageDots Dots;

    /// <summary>
    /// Part being repaired; non-null means a repair animation is pending or running, and it is
    /// cleared when the last droid hides.
    /// </summary>
    tk2dSprite shipPartAnimatedNew;
    /// <summary>
    /// Runs from 0 past 1 over the crossfade; Color.Lerp clamps values above 1.
    /// </summary>
    float shipPartAnimationLerp;

    bool isInitialized;

    /// <summary>
    /// Countdown to hiding the next droid, and the index of that droid; both are reset when the
    /// crossfade ends.
    /// </summary>
    float droidDisappearanceTime;
    int droidDisappearanceIndex;

    /// <summary>
    /// Set once a part is clicked, so scroller focus events during the exit exchange do not change
    /// the selection.
    /// </summary>
    bool isLocationClicked;

    /// <summary>
    /// Location the scroller currently shows; it can lag behind Settings.LocationIndex, and
    /// AnimateScrolling scrolls across the difference.
    /// </summary>
    int selectedIndex;
    /// <summary>
    /// MaxValue keeps AnimateScrolling idle until OnExchangeComplete resets it to 0.
    /// </summary>
    float scrollingToLocationLerp = float.MaxValue;

    public void Show(int index)
    {
        Init();
        isLocationClicked = false;
        DroidContainer.gameObject.SetActive(false);
        ShipPartAnimatedOld.gameObject.SetActive(false);
        shipPartAnimatedNew = null;
        // The requested location becomes the scroll target, while selectedIndex stays on the
        // previous one so the later scroll has a start point.
        Settings.LocationIndex = index;

        for (int i = 0; i < ShipPartSprites.Length; i++)
        {
            LocationDetails[i].Stars = string.Format("{0} / {1}", Settings.StarCountByLocation[i], Consts.LevelSet.StarCountByLocation[i]);
            // The badge shows if any unlocked, unplayed level set belongs to this location.
            LocationDetails[i].NewLevelsIcon.gameObject.SetActive(Settings.UnlockedNotPlayedLevelSets.Any(setIndex => Consts.LevelSet.List[setIndex].LocationIndex == i));

            // Falls back to the unrepaired sprite when the star count is below every threshold.
            int spriteIndex = ShipPartSpriteIndexes[i][0];
            // Scans thresholds from highest down, so the first one met gives the highest state;
            // for example, thresholds {10, 30} with 25 stars stop at j = 0, which is state 1.
            for (int j = Consts.LevelSet.ShipStateByStarCount[i].Length - 1; j >= 0; j--)
            {
                if (Settings.StarCount >= Consts.LevelSet.ShipStateByStarCount[i][j])
                {
                    int state = j + 1;
                    spriteIndex = ShipPartSpriteIndexes[i][state];

                    // Only a state newer than the last one shown triggers the animation, so each
                    // repair plays once; the new state is recorded whether or not it animates.
                    if (Settings.VisibleShipStates[i] < state)
                    {
                        Settings.VisibleShipStates[i] = state;

                        // Only the first changed part animates per call; any later part with a new
                        // state just switches sprite below.
                        if (spriteIndex != ShipPartSprites[i].spriteId
                            && shipPartAnimatedNew == null)
                        {
                            shipPartAnimationLerp = 0;
                            shipPartAnimatedNew = ShipPartSprites[i];

                            // The old sprite goes onto an overlay at the part's place, so it can
                            // fade out while the part fades in with its new sprite.
                            ShipPartAnimatedOld.gameObject.SetActive(true);
                            ShipPartAnimatedOld.transform.ReplaceXYLocal(shipPartAnimatedNew.transform.localPosition);
                            ShipPartAnimatedOld.transform.localEulerAngles = shipPartAnimatedNew.transform.localEulerAngles;
                            ShipPartAnimatedOld.SetSprite(shipPartAnimatedNew.spriteId);

                            DroidContainer.gameObject.SetActive(true);
                            foreach (tk2dSpriteAnimator droid in DroidAnimators)
                            {
                                droid.gameObject.SetActive(true);
                            }
                            Vector3 offset;
                            // For the last part the droids are raised 50 units, scaled; for other
                            // parts they sit at the part's position.
                            if (i == ShipPartSprites.Length - 1)
                            {
                                offset = Vector3.up * (50 * Consts.UI.Scale);
                            }
                            else
                            {
                                offset = Vector3.zero;
                            }
                            DroidContainer.ReplaceXYLocal(shipPartAnimatedNew.transform.localPosition + offset);
                            DroidContainer.localEulerAngles = shipPartAnimatedNew.transform.localEulerAngles;
                            // The scroller start and the selection move to the repaired part, so
                            // after the repair AnimateScrolling carries the view on to
                            // Settings.LocationIndex.
                            index = selectedIndex = i;
                            // At lerp 0 this makes the overlay opaque and the part transparent
                            // before the new sprite is set below.
                            AnimateShipRepair(0);
                        }
                    }
                    break;
                }
            }
            ShipPartSprites[i].SetSprite(spriteIndex);
        }

        if (shipPartAnimatedNew != null)
        {
            // Persists the updated VisibleShipStates so the repair does not replay.
            Settings.Save();
        }
        else
        {
            // Without a repair the view opens on the previous selection; OnExchangeComplete then
            // scrolls to the requested index if it differs.
            index = selectedIndex;
        }
        LocationsScroller.Value = GetShipPartScrollerValue(index);

        UpdateBackgrounds();
        // Puts the window pivot on the shown part before the window exchange.
        UpdateScalePosition(index);
        Dots.UpdatePageIndex(index, true);
        gameObject.SetActive(true);

        World.Levels = Consts.Levels.List;
        Game.Hide(true, true, true);
    }

    public override void OnExchangeComplete()
    {
        base.OnExchangeComplete();

        // Input stays blocked while either a repair or a scroll to a different location remains.
        if (shipPartAnimatedNew != null
            || selectedIndex != Settings.LocationIndex)
        {
            UI.Instance.InputBlocker.SetActive(true);
            scrollingToLocationLerp = 0;

            if (shipPartAnimatedNew != null)
            {
                AnimateShipRepair(0);
                SoundManager.Instance.PlayRepair();
            }
            else
            {
                AnimateScrolling(0);
            }
            // Removing before adding keeps the handler from being attached twice if the exchange
            // completes again before it detaches.
            tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
            tk2dUIManager.Instance.OnInputUpdate += tk2dUIManager_OnInputUpdate;
        }
        else
        {
            // With nothing to animate, the rate prompt may appear at once.
            RateUsWindow.Instance.TryShow();
        }
    }

    public override void OnBackClick()
    {
        SoundManager.Instance.PlayLocationOut();
        UI.ExchangeWindows(MainWindow.Instance, this, false);
        MainWindow.Instance.Show();
    }

    public void Init()
    {
        if (isInitialized)
        {
            return;
        }

        selectedIndex = Settings.LocationIndex;

        DroidAnimators[0].Play();
        // Integer division spreads the droids' start frames over the clip, so they don't move in
        // step; for example, 12 frames and 3 droids start at frames 0, 4 and 8.
        int shift = DroidAnimators[0].CurrentClip.frames.Length / DroidAnimators.Length;
        for (int i = 0; i < DroidAnimators.Length; i++)
        {
            DroidAnimators[i].PlayFromFrame(i * shift);
        }

        tk2dSpriteCollectionData collection = ShipPartSprites[0].Collection;
        // One row per background tile prefab, each formatted with ShipPartSpriteNameFormat[i]; the
        // number of prefabs must not exceed the three name formats.
        ShipPartSpriteIndexes = new int[Background.Instance.TilePrefabs.Length][];
        for (int i = 0; i < ShipPartSpriteIndexes.Length; i++)
        {
            ShipPartSpriteIndexes[i] = new int[3];
            for (int j = 0; j < ShipPartSpriteIndexes[i].Length; j++)
            {
                ShipPartSpriteIndexes[i][j] = collection.GetSpriteIdByName(string.Format(ShipPartSpriteNameFormat[i], j + 1));
            }
        }

        UpdateLocations();

        if (Consts.UI.Scale != 1)
        {
            foreach (Transform background in Backgrounds)
            {
                // Scaled here once; the isInitialized guard keeps repeated calls from compounding
                // the scale.
                background.localPosition = background.localPosition.MulitplyXY(Consts.UI.Scale);
            }
        }
        if (UICamera.Zoom != 1)
        {
            // The backgrounds and the wheel are scaled by the inverse of the camera zoom, and the
            // container's y is scaled by the same factor.
            float locationsScale = 1 / UICamera.Zoom;
            Vector3 locationsScaleVec = new Vector3(locationsScale, locationsScale, 1);
            AllBackgroundsContainer.localScale = locationsScaleVec;
            LocationsScroller.transform.localScale = locationsScaleVec;
            AllBackgroundsContainer.ReplaceXYLocal(UICamera.Center.x, AllBackgroundsContainer.localPosition.y * locationsScale);
        }
        else
        {
            AllBackgroundsContainer.ReplaceXYLocal(UICamera.Center.x, AllBackgroundsContainer.localPosition.y * Consts.UI.Scale);
        }

        UpdateBackgrounds();

        foreach (tk2dUIItem shipPart in ShipPartItems)
        {
            // Parenting the parts to the wheel's background item, with registerPressFromChildren,
            // lets presses on a part also reach the wheel.
            shipPart.ManuallySetParent(LocationsScroller.BackgroundUIItem);
            shipPart.OnClickUIItem += shipPart_OnClickUIItem;
        }
        LocationsScroller.BackgroundUIItem.registerPressFromChildren = true;

        MenuButton.GetComponent<UIStaticAnchor>().UpdateAnchor(false, true);

        Dots.Init(ShipPartItems.Length, 2.5f);
        Dots.Show(ShipPartItems.Length, 0);
        // Places the dots at the menu button's y plus half the height of its up-state sprite.
        Dots.transform.ReplaceYLocal(MenuButton.transform.localPosition.y + MenuButton.upStateGO.GetComponent<tk2dBaseSprite>().GetBounds().extents.y);

        // Headers are set for three locations, so LocationDetails needs at least three entries.
        LocationDetails[0].HeaderLabel.SetText(Locale.LocationSelect.CommandCenter);
        LocationDetails[1].HeaderLabel.SetText(Locale.LocationSelect.Laboratory);
        LocationDetails[2].HeaderLabel.SetText(Locale.LocationSelect.EngineBay);

        LocationsScroller.FocusOnItemBegan += LocationsScroller_FocusOnItemBegan;
        LocationsScroller.Scrolled += LocationsScroller_Scrolled;
        MenuButton.uiItem.OnClick += MenuButton_OnClick;
        StoreButton.uiItem.OnClick += StoreButton_OnClick;

        isInitialized = true;
    }

    void Start()
    {
        Init();
    }

    void UpdateLocations()
    {
        int distanceFromLocationsToCave = (int)(100 * Consts.UI.Scale);
        int distanceFromCaveCenterToBottom = distanceFromLocationsToCave + (int)(300 * Consts.UI.Scale);
        int distanceFromCaveBottomToInside = (int)(410 * Consts.UI.Scale);

        // Puts the pivot 300 × scale below the parent origin (400 − 100 at scale 1); every
        // location then sits 400 × scale above it.
        LocationsContainer.ReplaceXYLocal(UICamera.Center.x, -(distanceFromCaveCenterToBottom - distanceFromLocationsToCave));
        for (int i = 0; i < Locations.Length; i++)
        {
            Transform body = Locations[i];
            body.ReplaceXYLocal(0, distanceFromCaveCenterToBottom);
            // Angle whose arc at this radius equals distanceFromCaveBottomToInside: at scale 1,
            // 410 / 400 rad ≈ 58.7° between neighbouring locations.
            float angle = Mathf.Rad2Deg * ((float)distanceFromCaveBottomToInside / distanceFromCaveCenterToBottom);
            // Location i is turned clockwise by i steps about the pivot's world position, so
            // location 0 stays on top.
            body.RotateAround(LocationsContainer.transform.position, Vector3.forward, -i * angle);
        }
        LocationsScroller.UpdateItemsParams();
    }

    void UpdateBackgrounds()
    {
        // Each layer rotates by the wheel offset times its parallax factor, so layer 2 turns ten
        // times as much as layer 0.
        float contentOffsetRotation = LocationsScroller.ContentContainerOffset;
        for (int i = 0; i < BackgroundContainers.Length; i++)
        {
            BackgroundContainers[i].localEulerAngles = new Vector3(0, 0, contentOffsetRotation * BackParallaxes[i]);

            // Gives 0 when the wheel sits on part i and 1 when it is one part (0.5) away; for
            // example, Value 0.25 gives 0.5 for parts 0 and 1, a colour halfway to grey.
            float destAlpha = 2 * Mathf.Abs(LocationsScroller.Value - GetShipPartScrollerValue(i));

            Color visibleColor = DefaultShipColor;
            Color invisibleColor = TintedShipColor;
            // Alpha is kept from the sprite, so this tint does not undo the repair crossfade.
            visibleColor.a = ShipPartSprites[i].color.a;
            invisibleColor.a = visibleColor.a;

            ShipPartSprites[i].color = Color.Lerp(visibleColor, invisibleColor, destAlpha);
        }
    }

    float GetShipPartScrollerValue(int index)
    {
        return 0.5f * index;
    }

    void UpdateScalePosition(int shipPart)
    {
        // Shifting the window to the part and the content back by the same amount leaves
        // everything in place on screen, but puts the window's origin on the part, so any scaling
        // of the window centres on it.
        Vector2 distanceToShipPart = (Vector2)ShipPartItems[shipPart].transform.position - (Vector2)UI.Instance.Camera.position;
        transform.ReplaceXYLocal(distanceToShipPart);
        Content.ReplaceXYLocal(-distanceToShipPart);
    }

    bool AnimateShipRepair(float deltaTime)
    {
        if (shipPartAnimatedNew != null)
        {
            if (shipPartAnimationLerp < 1)
            {
                shipPartAnimationLerp += deltaTime * ShipPartAnimationSpeed;
                ShipPartAnimatedOld.color = Color.Lerp(DefaultShipColor, InvisibleShipColor, shipPartAnimationLerp);
                shipPartAnimatedNew.color = Color.Lerp(InvisibleShipColor, DefaultShipColor, shipPartAnimationLerp);

                // The frame that completes the fade still returns true; droid hiding starts on the
                // next call.
                if (shipPartAnimationLerp >= 1)
                {
                    ShipPartAnimatedOld.gameObject.SetActive(false);
                    droidDisappearanceTime = DroidDisappearanceTime;
                    droidDisappearanceIndex = 0;
                }
            }
            else
            {
                droidDisappearanceTime -= deltaTime;
                if (droidDisappearanceTime <= 0)
                {
                    DroidAnimators[droidDisappearanceIndex].gameObject.SetActive(false);
                    droidDisappearanceTime = DroidDisappearanceTime;
                    droidDisappearanceIndex++;

                    if (droidDisappearanceIndex >= DroidAnimators.Length)
                    {
                        DroidContainer.gameObject.SetActive(false);
                        shipPartAnimatedNew = null;
                        // Returns false only once the last droid has gone, which lets the
                        // per-frame handler move on to scrolling.
                        return false;
                    }
                }
            }
            return true;
        }
        return false;
    }

    bool AnimateScrolling(float deltaTime)
    {
        // Runs only between OnExchangeComplete and arrival; when nothing needs scrolling it parks
        // the lerp at MaxValue and reports done.
        if (scrollingToLocationLerp < 1 && selectedIndex != Settings.LocationIndex)
        {
            // First step only: the dots jump to the target page as the scroll starts.
            if (scrollingToLocationLerp == 0)
            {
                Dots.UpdatePageIndex(Settings.LocationIndex, false);
            }

            // At 0.6 per second the scroll takes about 1.67 s, eased by SmoothStep between the two
            // scroller values.
            scrollingToLocationLerp += deltaTime * 0.6f;
            LocationsScroller.Value = Mathf.SmoothStep(GetShipPartScrollerValue(selectedIndex), GetShipPartScrollerValue(Settings.LocationIndex), scrollingToLocationLerp);
            UpdateBackgrounds();
            if (scrollingToLocationLerp >= 1)
            {
                selectedIndex = Settings.LocationIndex;
                return false;
            }
            return true;
        }

        scrollingToLocationLerp = float.MaxValue;
        return false;
    }

    void LocationsScroller_FocusOnItemBegan(Transform sender, System.EventArgs e)
    {
        // Ignored after a click, so focus changes during the exit do not overwrite the chosen
        // location.
        if (isLocationClicked)
        {
            return;
        }
        // Array.IndexOf gives -1 if sender is not in Locations.
        selectedIndex = System.Array.IndexOf(Locations, sender);
        Settings.LocationIndex = selectedIndex;
        Dots.UpdatePageIndex(selectedIndex, false);
    }

    void LocationsScroller_Scrolled(ScrollableWheel sender, System.EventArgs e)
    {
        UpdateBackgrounds();
    }

    void MenuButton_OnClick()
    {
        OnBackClick();
    }

    void StoreButton_OnClick()
    {
        SoundManager.Instance.PlayClick();
        RateUsWindow.Instance.Hide();
        StoreWindow.Instance.Show(null);
    }

    void shipPart_OnClickUIItem(tk2dUIItem item)
    {
        int shipPart = System.Array.IndexOf(ShipPartItems, item);

        // Only the focused part opens its levels; a click on any other part does nothing here.
        if (Settings.LocationIndex != shipPart)
        {
            return;
        }

        isLocationClicked = true;
        SoundManager.Instance.PlayLocationIn();
        UpdateScalePosition(shipPart);
        UI.ExchangeWindows(LevelSelectWindow.Instance, this, true);
        LevelSelectWindow.Instance.Show(shipPart, -1);
    }

    void tk2dUIManager_OnInputUpdate()
    {
        // Because of short-circuiting, scrolling only advances once the repair reports finished;
        // when both are done, input is unblocked and the handler detaches.
        if (!AnimateShipRepair(tk2dUITime.deltaTime)
            && !AnimateScrolling(tk2dUITime.deltaTime))
        {
            UI.Instance.InputBlocker.SetActive(false);
            tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
        }
    }
}
