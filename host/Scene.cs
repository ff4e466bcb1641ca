/*
 * Builds by hand the object tree the game scripts expect and wires their serialized references,
 * directly or through reflection. Build must run first and in its set order: it creates a hidden
 * "Assets" root holding the sprite atlas and animation library, because Attach gives those to
 * every sprite and animator it creates. Most objects come from Add, which makes a named child with
 * a component, and Fill, which creates children for each serialized field still unset. Fields set
 * before Fill are kept. Fields Fill creates are dressed with sprites or re-parented after it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the scene Unity would load: one object per singleton and window, the Player, the prefabs,
/// the serialized fields the code reads and blank placeholder art.
/// </summary>
public static class Scene
{
    /// <summary>
    /// The one sprite collection behind every placeholder sprite. It must be set before anything is
    /// attached, because Attach reads it for any sprite without a collection.
    /// </summary>
    private static tk2dSpriteCollectionData _atlas;
    /// <summary>
    /// The animation library Attach gives to any animator that lacks one. It is also the world's
    /// RandomBonusAnimation.
    /// </summary>
    private static tk2dSpriteAnimation _clips;
    /// <summary>
    /// Inactive root for prefabs and shared assets. Its children are not active in the hierarchy,
    /// so activeInHierarchy checks skip them.
    /// </summary>
    private static Transform _assets;

    // Sprite names the code looks up, with placeholder sizes (width, height); the HullCord ones are 12x350 and any other sprite is 64x64 "Blank".
    private static readonly Dictionary<string, Vector2> SpriteSizes = new Dictionary<string, Vector2>
    {
        { "Blank", new Vector2(64, 64) }, { "Frame", new Vector2(64, 64) }, { "Body", new Vector2(52, 52) },
        { "Part", new Vector2(20, 20) }, { "PartBlurry", new Vector2(20, 20) }, { "Hand", new Vector2(16, 90) },
        { "Lightning", new Vector2(16, 90) }, { "Shell", new Vector2(120, 120) }, { "Bounds", new Vector2(200, 200) },
        { "Center", new Vector2(40, 40) }, { "Stand", new Vector2(16, 30) }, { "Connector", new Vector2(16, 16) },
        { "Screen", new Vector2(1280, 720) }, { "Button", new Vector2(120, 60) }, { "LevelItem", new Vector2(120, 120) },
        { "AtlasTile", new Vector2(256, 256) }, { "Wind", new Vector2(100, 240) },
    };

    /// <summary>
    /// The steps depend on each other. The atlas and clips come before any sprite. The Game gets
    /// its PlayerPrefab before BuildWorld re-parents it. The World exists before BuildUI looks it
    /// up by name.
    /// </summary>
    public static void Build()
    {
        _assets = new GameObject("Assets").transform;
        // Deactivating the root keeps every prefab stored under it out of the live scene.
        _assets.gameObject.SetActive(false);
        _atlas = Add<tk2dSpriteCollectionData>(_assets, "Atlas");
        _clips = Add<tk2dSpriteAnimation>(_assets, "Clips");
        BuildAtlas();
        BuildClips();

        Add<tk2dUIManager>(null, "tk2dUIManager");
        var game = Add<Game>(null, "Game");
        game.PlayerPrefab = BuildPlayer();
        var camera = Add<WorldCamera>(null, "WorldCamera");
        camera.gameObject.AddComponent<tk2dCamera>();
        BuildWorld(camera.transform, game);
        // Three tile prefabs under Assets, each 256x256 to match the placeholder size of
        // "AtlasTile".
        Fill(Add<Background>(null, "Background")).TilePrefabs = Enumerable.Range(0, 3).Select(i =>
        {
            var tile = Fill(Add<BackgroundTile>(_assets, "Tile" + i));
            tile.Sprite.SetSprite("AtlasTile");
            tile.Size = new Vector2Int(256, 256);
            return tile;
        }).ToArray();
        BuildSound();
        Add<PlayerController>(null, "PlayerController");
        Add<Console>(null, "Console");
        BuildUI();
    }

    #region Game objects

    /// <summary>
    /// Fields are set before Fill so that Fill keeps them. Shell is created by Fill, so its sprite
    /// can only be set after Fill.
    /// </summary>
    private static Player BuildPlayer()
    {
        var player = Add<Player>(null, "Player");
        player.gameObject.AddComponent<Rigidbody>();
        player.gameObject.AddComponent<ConstantForce>();
        // The object collider is made a trigger. The body collider added below is not.
        player.ObjectCollider = (SphereCollider)Trigger(player.gameObject.AddComponent<SphereCollider>());
        player.Hand = Add<Transform>(player.transform, "Hand");
        player.HandMain = Sprite(Add<tk2dSpriteAnimator>(player.Hand, "HandMain"), "Hand");
        player.Lightning = Sprite(Add<tk2dSpriteAnimator>(player.Hand, "Lightning"), "Lightning");
        player.BodyContainer = Add<Transform>(player.transform, "BodyContainer");
        player.Body = Sprite(Add<tk2dSprite>(player.BodyContainer, "Body"), "Body");
        player.Animator = Add<PlayerAnimator>(player.BodyContainer, "Parts");
        // Six offsets ringing the 52x52 body. (0,26) sits on its top edge, and the other five
        // mirror in pairs across x.
        var partPositions = new[] { new Vector2(0, 26), new Vector2(22, 8), new Vector2(22, -16), new Vector2(0, -22), new Vector2(-22, -16), new Vector2(-22, 8) };
        player.Animator.Parts = partPositions.Select((pos, i) =>
        {
            var part = Sprite(Add<tk2dSprite>(player.Animator.transform, "Part" + i), "Part");
            part.transform.localPosition = pos;
            return part;
        }).ToArray();
        player.BodyCollider = Add<SphereCollider>(player.BodyContainer, "BodyCollider");
        Fill(player);
        Sprite(player.Shell.Sprite, "Shell");
        // Stored inactive because it is used as a prefab.
        player.gameObject.SetActive(false);
        return player;
    }

    private static void BuildWorld(Transform camera, Game game)
    {
        var world = Add<World>(null, "World");
        // Moves the prefab under the World. This needs game.PlayerPrefab, so BuildPlayer must have
        // run.
        game.PlayerPrefab.transform.parent = world.transform;
        world.Camera = camera;
        // Uses a cord name generated by BuildAtlas, not one from the size table.
        world.CordPrefab = Sprite(Add<tk2dSprite>(_assets, "Cord"), "HullCordMain01");
        world.RandomBonusAnimation = _clips;
        Fill(world);
        // One prefab per waypoint type, fifteen in all, each built by BuildWaypoint under Assets.
        world.WaypointPrefabs = new[]
        {
            typeof(WaypointRegular), typeof(WaypointRotating), typeof(WaypointSector), typeof(WaypointSticky), typeof(WaypointDisappearing),
            typeof(WaypointBlowingOut), typeof(WaypointBlowingOutSector), typeof(WaypointBlowingIn), typeof(WaypointPinball),
            typeof(WaypointRailway), typeof(WaypointDisabled), typeof(WaypointEmpty), typeof(WaypointConnector), typeof(WaypointPortal),
            typeof(WaypointLevelCompleteState),
        }.Select(type => BuildWaypoint(type)).ToArray();
        world.ObjectPrefabs = new[]
        {
            typeof(Bee), typeof(Bug), typeof(Jellyfish), typeof(Salamander), typeof(Spider), typeof(Swarm), typeof(HpBoost), typeof(Shield),
            typeof(SpeedBonus), typeof(LandBonus), typeof(ReviveBonus), typeof(Puzzle1), typeof(Puzzle2), typeof(Puzzle3),
        }.Select(type => Fill((WorldObject)Add(type, _assets, type.Name))).ToArray();
        // Wind is one of the fields Fill creates, so its sprite is set after the prefabs are
        // filled.
        foreach (var windObject in world.ObjectPrefabs.OfType<WindObject>())
        {
            Sprite(windObject.Wind, "Wind");
        }
    }

    /// <summary>
    /// Type-specific pieces are assigned before Fill so that Fill leaves them. Fill then creates
    /// the rest, and the sprites for Center, Stand, CordConnector and the bounds are set on what
    /// Fill made. The checks are separate ifs, so a type matching more than one gets each set of
    /// pieces.
    /// </summary>
    private static Waypoint BuildWaypoint(Type type)
    {
        var point = (Waypoint)Add(type, _assets, type.Name);
        if (point is WaypointBlowingOutSector sector)
        {
            sector.Colliders = Add<Transform>(sector.transform, "Colliders");
            sector.CenterCollider = (SphereCollider)Trigger(Add<SphereCollider>(sector.Colliders, "Center"));
            var blade = (BoxCollider)Trigger(Add<BoxCollider>(sector.Colliders, "Blade"));
            // A 60-wide blade centred at y 100 spans from the waypoint centre (y 0) to y 200.
            blade.size = new Vector3(60, 200, 100);
            blade.center = new Vector3(0, 100, 0);
            foreach (var collider in new Collider[] { sector.CenterCollider, blade })
            {
                // Both colliders sit on children, so their hits reach the sector through a
                // redirector.
                collider.gameObject.AddComponent<BlowingCollisionRedirector>().Receiver = sector;
            }
            sector.Rotator = Rotator(sector, sector.Colliders);
        }
        if (point is WaypointRotating rotating)
        {
            rotating.HalfBoundsContainer = Add<Transform>(rotating.transform, "HalfBoundsContainer");
            rotating.BoundsInternalLeft = Sprite(Add<tk2dSprite>(rotating.HalfBoundsContainer, "BoundsInternalLeft"), "Bounds");
            rotating.BoundsInternalRight = Sprite(Add<tk2dSprite>(rotating.HalfBoundsContainer, "BoundsInternalRight"), "Bounds");
            rotating.Rotator = Rotator(rotating, rotating.HalfBoundsContainer);
        }
        // The bumper and the rail: sprite, capsule and redirector on the part the rotator turns.
        if (point is WaypointPinball pinball)
        {
            // The pinball capsule stays solid. The railway capsule below is made a trigger.
            pinball.BoundsInternalAnimator = Add<tk2dSpriteAnimator>(pinball.transform, "BoundsInternal");
            pinball.BoundsCollider = pinball.BoundsInternalAnimator.gameObject.AddComponent<CapsuleCollider>();
            pinball.BoundsInternalAnimator.gameObject.AddComponent<PinballCollisionRedirector>().Receiver = pinball;
            pinball.Rotator = Rotator(pinball, pinball.BoundsInternalAnimator.transform);
        }
        if (point is WaypointRailway railway)
        {
            railway.BoundsInternalAnimator = Add<tk2dSpriteAnimator>(railway.transform, "BoundsInternal");
            railway.BoundsCollider = (CapsuleCollider)Trigger(railway.BoundsInternalAnimator.gameObject.AddComponent<CapsuleCollider>());
            railway.BoundsInternalAnimator.gameObject.AddComponent<RailwayCollisionRedirector>().Receiver = railway;
            railway.Rotator = Rotator(railway, railway.BoundsInternalAnimator.transform);
        }
        Fill(point);
        Sprite(point.Center, "Center");
        Sprite(point.Stand, "Stand");
        Sprite(point.CordConnector, "Connector");
        var regular = point as WaypointRegular;
        if (regular != null)
        {
            Sprite(regular.BoundsExternal, "Bounds");
            Sprite(regular.BoundsInternal, "Bounds");
        }
        // StickyCollider is created by Fill on the waypoint's own object, so it becomes a trigger
        // only after Fill.
        if (point is WaypointSticky sticky)
        {
            Trigger(sticky.StickyCollider);
        }
        return point;
    }

    /// <summary>
    /// RotatingObject is set before Fill so that Fill keeps it. Any Waypoint-typed field is
    /// resolved by Fill walking up from the rotator to the waypoint it is parented to.
    /// </summary>
    private static WaypointRotator Rotator(Waypoint point, Transform rotatingObject)
    {
        var rotator = Add<WaypointRotator>(point.transform, "Rotator");
        rotator.RotatingObject = rotatingObject;
        return Fill(rotator);
    }

    private static void BuildSound()
    {
        var sound = Add<SoundManager>(null, "SoundManager");
        Fill(sound);
        // Three blow sources and three catch clips, plus three level tracks for the music manager.
        sound.BlowSources = Many<AudioSource>(sound.transform, "Blow", 3);
        sound.CatchClips = Enumerable.Range(0, 3).Select(i => new AudioClip()).ToArray();
        var music = Fill(Add<MusicManager>(null, "MusicManager"));
        music.LevelTracks = Enumerable.Range(0, 3).Select(i => new AudioClip()).ToArray();
    }

    private static void BuildUI()
    {
        var ui = Add<UI>(null, "UI");
        ui.gameObject.AddComponent<UICamera>();
        ui.gameObject.AddComponent<tk2dCamera>();
        // Pushes the UI camera object far along z, away from the world.
        ui.transform.localPosition = new Vector3(0, 0, 10000);
        ui.Camera = ui.transform;
        ui.SettingsButton = Sprite(Add<tk2dUIItem>(ui.transform, "SettingsButton"), "Button");
        ui.SettingsButton.gameObject.AddComponent<UIStaticAnchor>().Anchor = tk2dBaseSprite.Anchor.UpperRight;
        Fill(ui);
        // InputBlocker and WaitScreen are created by Fill as plain objects. The blocker gets a UI
        // item so it can be clicked, and both start hidden. Session refuses clicks while either
        // one blocks input.
        ui.InputBlocker.AddComponent<tk2dUIItem>();
        ui.InputBlocker.SetActive(false);
        ui.WaitScreen.SetActive(false);
        Fill(Add<ScreenFlash>(ui.transform, "ScreenFlash"));
        // Fill creates the FPS display, and its frequency is then set to 0.5.
        Fill(Add<HUDFPS>(ui.transform, "HUDFPS")).frequency = 0.5f;

        var gameUI = Add<GameUI>(ui.transform, "GameUI");
        gameUI.OnPlaceScorePrefab = Fill(Add<OnPlaceScore>(_assets, "OnPlaceScore"));
        // Found by name, which works only because BuildWorld has already created "World".
        gameUI.OnPlaceScoreContainer = Add<Transform>(GameObject.Find("World").transform, "OnPlaceScoreContainer");
        gameUI.ScoreLabel = Fill(Add<PopupLabel>(gameUI.transform, "ScoreLabel"));
        gameUI.ScoreLabel.gameObject.AddComponent<UIStaticAnchor>().Anchor = tk2dBaseSprite.Anchor.UpperLeft;
        // The pause button lives in this group, so it can be hidden as a whole.
        gameUI.InPauseHidden = Add<Transform>(gameUI.transform, "InPauseHidden").gameObject;
        gameUI.PauseButton = Sprite(Add<tk2dUIItem>(gameUI.InPauseHidden.transform, "PauseButton"), "Button");
        gameUI.PauseButton.gameObject.AddComponent<BoxCollider>();
        gameUI.PauseButton.gameObject.AddComponent<UIStaticAnchor>().Anchor = tk2dBaseSprite.Anchor.UpperLeft;
        Fill(gameUI);
        Fill(Add<TaskContainer>(gameUI.transform, "TaskContainer")).Icon.SetSprite("TaskCollectPoints");
        var combo = Fill(Add<UICombo>(gameUI.transform, "UICombo"));
        combo.LabelPrefabs = new[] { ComboLabelPrefab() };
        // A single colour set with every colour white.
        combo.Colors = new[] { new UICombo.ColorSettings { LabelTopColor = Color.white, LabelBottomColor = Color.white, External = Color.white, Middle = Color.white, Internal = Color.white, Flash = Color.white } };
        var dash = Fill(Add<DashUI>(gameUI.transform, "DashUI"));
        // A private field, so it is set through reflection: three dash sprites named DashItem0 to
        // DashItem2.
        SetPrivate(dash, "_dashItems", Many<tk2dSprite>(dash.transform, "DashItem", 3));
        // These five types need nothing beyond what Fill creates.
        foreach (var type in new[] { typeof(TaskStatus), typeof(BonusUiEffect), typeof(ReviveUsedEffect), typeof(LowHpIndicator), typeof(GameScreenFlash) })
        {
            Fill(Add(type, gameUI.transform, type.Name));
        }

        var windows = Add<Transform>(ui.transform, "Windows");
        Fill(Add<LicenseWindow>(windows, "LicenseWindow"));
        BuildMainWindow(windows);
        BuildLocationSelectWindow(windows);
        // The level item prefab lives under Assets, and the window clones from it. The container
        // for items is set before Fill so that Fill keeps it.
        var levels = Add<LevelSelectWindow>(windows, "LevelSelectWindow");
        levels.LevelItemPrefab = LevelItem(_assets, "LevelItem");
        levels.LevelItemPrefab.gameObject.AddComponent<tk2dUIItem>();
        levels.SetLabelPrefab = Add<tk2dTextMesh>(_assets, "SetLabel");
        levels.ItemsContainer = Add<Transform>(levels.transform, "Items");
        Fill(levels);
        Fill(Add<PauseWindow>(windows, "PauseWindow"));
        BuildLevelResultWindow(windows);
        Fill(Add<SettingsWindow>(windows, "SettingsWindow"));
        BuildStoreWindow(windows);
        BuildOfferWindow(windows);
        Fill(Add<RateUsWindow>(windows, "RateUsWindow"));
        BuildTutorialWindow(windows);
        Fill(Add<AnimatedTutorialWindow>(windows, "AnimatedTutorialWindow"));
        Fill(Add<MessageWindow>(windows, "MessageWindow"));
        // Every window starts hidden. Only code that activates a window makes it show up in Look.
        foreach (Transform window in windows)
        {
            window.gameObject.SetActive(false);
        }
    }

    private static ComboLabel ComboLabelPrefab()
    {
        var label = Add<ComboLabel>(_assets, "ComboLabel");
        // Four sprites, set before Fill so they are kept.
        label.Sprites = Many<tk2dSprite>(label.transform, "Sprite", 4);
        return Fill(label);
    }

    /// <summary>
    /// Used both for the prefab and for the two tutorial items. Each gets three stars and a 120x120
    /// size matching its "LevelItem" footer sprite. The footer exists only after Fill.
    /// </summary>
    private static LevelItem LevelItem(Transform parent, string name)
    {
        var item = Add<LevelItem>(parent, name);
        item.Stars = Many<tk2dSprite>(item.transform, "Star", 3);
        item.Size = new Vector2Int(120, 120);
        Sprite(Fill(item).Footer, "LevelItem");
        return item;
    }

    private static void BuildMainWindow(Transform windows)
    {
        var main = Add<MainWindow>(windows, "MainWindow");
        // A full 1280x720 background that can be clicked.
        main.Background = Sprite(Add<tk2dSprite>(main.transform, "Background"), "Screen");
        main.Background.gameObject.AddComponent<tk2dUIItem>();
        var comets = Add<CometContainer>(main.transform, "CometContainer");
        comets.Comets = Many<Comet>(comets.transform, "Comet", 2);
        comets.Colors = new[] { Color.white, Color.cyan };
        // The container is handed over as a GameObject, not as a component.
        main.CometContainer = comets.gameObject;
        Fill(main);
    }

    private static void BuildLocationSelectWindow(Transform windows)
    {
        var window = Add<LocationSelectWindow>(windows, "LocationSelectWindow");
        // Fill creates upStateGO, so the button's sprite can be added to it only afterwards.
        window.MenuButton = Fill(Add<tk2dUIUpDownButton>(window.transform, "MenuButton"));
        window.MenuButton.gameObject.AddComponent<UIStaticAnchor>().Anchor = tk2dBaseSprite.Anchor.LowerCenter;
        window.MenuButton.upStateGO.AddComponent<tk2dSprite>().SetSprite(_atlas, "Button");
        window.LocationsScroller = Add<ScrollableWheel>(window.transform, "LocationsScroller");
        // The scroller and the window share the same content transform and the same array of three
        // locations.
        window.LocationsContainer = window.LocationsScroller.ContentContainer = Add<Transform>(window.LocationsScroller.transform, "Locations");
        window.Locations = window.LocationsScroller.Items = Enumerable.Range(0, 3).Select(i => Add<Transform>(window.LocationsContainer, "Location" + i)).ToArray();
        // Each location gets a "ShipHull1" sprite, a UI item on that sprite, and a filled detail
        // panel.
        window.ShipPartSprites = window.Locations.Select(location => Sprite(Add<tk2dSprite>(location, "ShipPart"), "ShipHull1")).ToArray();
        window.ShipPartItems = window.ShipPartSprites.Select(sprite => sprite.gameObject.AddComponent<tk2dUIItem>()).ToArray();
        window.LocationDetails = window.Locations.Select(location => Fill(Add<LocationDetail>(location, "Detail"))).ToArray();
        window.AllBackgroundsContainer = Add<Transform>(window.transform, "Backgrounds");
        // Three background layers, each holding one background.
        window.BackgroundContainers = Enumerable.Range(0, 3).Select(i => Add<Transform>(window.AllBackgroundsContainer, "Layer" + i)).ToArray();
        window.Backgrounds = Enumerable.Range(0, 3).Select(i => Add<Transform>(window.BackgroundContainers[i], "Background" + i)).ToArray();
        window.DroidContainer = Add<Transform>(window.transform, "Droids");
        window.DroidAnimators = Many<tk2dSpriteAnimator>(window.DroidContainer, "Droid", 2);
        window.Dots = Add<PageDots>(window.transform, "Dots");
        window.Dots.Prefab = Add<tk2dSprite>(_assets, "Dot");
        // The window's Fill keeps the scroller because it is already set, so the scroller is
        // filled separately.
        Fill(window.LocationsScroller);
        Fill(window);
    }

    /// <summary>
    /// Private arrays are set through reflection before Fill so Fill leaves them. The empty
    /// colourable lists mean no sprites or labels are recoloured.
    /// </summary>
    private static void BuildLevelResultWindow(Transform windows)
    {
        var window = Add<LevelResultWindow>(windows, "LevelResultWindow");
        Action<string, object> set = (name, value) => SetPrivate(window, name, value);
        set("_droidParticles", Many<ParticleSystem>(window.transform, "DroidParticles", 3));
        set("_inactiveDroids", Many<DroidReceiveDetail>(window.transform, "InactiveDroid", 3).Select(d => Sprite(d, "DroidPlaceholder")).ToArray());
        set("_activeDroids", Many<tk2dSprite>(window.transform, "ActiveDroid", 3));
        set("_colorableSprites", new tk2dBaseSprite[0]);
        set("_colorableLabels", new tk2dTextMesh[0]);
        // The stickers and labels re-parented below are created by this Fill.
        Fill(window);
        // The stickers carry their labels.
        Func<string, Transform> get = name => Private<Component>(window, name).transform;
        // Each label name comes from its sticker by dropping "Background" and adding "Label".
        // "_levelClearBackground" becomes "_levelClearLabel", and "_reviveBonus" becomes
        // "_reviveBonusLabel".
        foreach (var sticker in new[] { "_reviveBonus", "_levelClearBackground", "_levelFailedBackground", "_levelsUnlockedBackground" })
        {
            get(sticker.Replace("Background", "") + "Label").parent = get(sticker);
        }
        get("_highScoreLabel").parent = get("_highScoreHeaderLabel");
    }

    /// <summary>
    /// Three revive packs of 5, 15 and 40, paired by index with the three price strings. Each SKU
    /// is a fixed prefix followed by the count.
    /// </summary>
    private static void BuildStoreWindow(Transform windows)
    {
        var window = Add<StoreWindow>(windows, "StoreWindow");
        Action<string, object> set = (name, value) => SetPrivate(window, name, value);
        set("_fullGameDetail", new[] { Add<Transform>(window.transform, "FullGameDetail").gameObject });
        set("_reviveDetails", new[] { 5, 15, 40 }.Select((count, i) => new StoreWindow.RevivePackDetail
        {
            ReviveCount = count, Price = new[] { "0.99 $", "1.99 $", "3.99 $" }[i], Sku = "aroundthewire.revives" + count,
            BuyButton = Fill(Add<tk2dUIUpDownButton>(window.transform, "Revives" + count)),
            Label = Add<tk2dTextMesh>(window.transform, "RevivesLabel" + count),
            MultiplierLabel = Add<tk2dTextMesh>(window.transform, "RevivesMultiplier" + count),
            MultiplierShadowLabel = Add<tk2dTextMesh>(window.transform, "RevivesMultiplierShadow" + count),
        }).ToArray());
        // The labels below get a format text with one placeholder for the count. This runs after
        // Fill.
        Fill(window);
        foreach (var pack in window.RevivePacks)
        {
            pack.Label.text = "{0} revives";
        }
        // The original price is moved into the sale block. The three full-game items go under the
        // first (and only) object in _fullGameDetail, set as a one-element array above.
        Private<Component>(window, "_originalPriceLabel").transform.parent = Private<GameObject>(window, "_saleDetail").transform;
        foreach (var name in new[] { "_fullGameIcon", "_disableAdsLabel", "_fullGameButton" })
        {
            Private<Component>(window, name).transform.parent = Private<GameObject[]>(window, "_fullGameDetail")[0].transform;
        }
    }

    // The offer's sale price shows only in its sale block; its detail text takes the level count.
    private static void BuildOfferWindow(Transform windows)
    {
        // Fill runs first because the fields re-parented and written below are created by it.
        var window = Fill(Add<OfferWindow>(windows, "OfferWindow"));
        Private<Component>(window, "_salePriceLabel").transform.parent = Private<GameObject>(window, "_saleDetail").transform;
        Private<tk2dTextMesh>(window, "_detailLabel").text = "Get the full game: all {0} levels";
    }

    /// <summary>
    /// Reads a non-public instance field declared on the target's runtime type. An unknown name
    /// gives null from GetField, so the call throws.
    /// </summary>
    private static T Private<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>
    /// The write counterpart of Private, with the same field lookup.
    /// </summary>
    private static void SetPrivate(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static void BuildTutorialWindow(Transform windows)
    {
        var window = Add<TutorialWindow>(windows, "TutorialWindow");
        window.ReviveLevelItem = LevelItem(window.transform, "ReviveLevelItem");
        window.TaskLevelItem = LevelItem(window.transform, "TaskLevelItem");
        window.NextButton = Fill(Add<tk2dUIUpDownButton>(window.transform, "NextButton"));
        window.SkipButton = Fill(Add<tk2dUIUpDownButton>(window.transform, "SkipButton"));
        foreach (var anchored in new Component[] { window.ReviveLevelItem, window.TaskLevelItem, window.NextButton, window.SkipButton })
        {
            // Anchors are added with their default anchor value.
            anchored.gameObject.AddComponent<UIStaticAnchor>();
        }
        // One item per tutorial type. The index is cast to TutorialType, and the page counts 3, 1,
        // 1, 2, 1 follow that order. Type 0 gets three pages named after the type with "Page0" to
        // "Page2".
        window.Items = new[] { 3, 1, 1, 2, 1 }.Select((pages, type) => new TutorialItem
        {
            Pages = Enumerable.Range(0, pages).Select(page => Add<Transform>(window.transform, ((TutorialType)type) + "Page" + page).gameObject).ToArray(),
        }).ToArray();
        Fill(window);
    }

    #endregion // Game objects

    #region Helpers

    /// <summary>A new GameObject under the parent with the component; animators get a sprite beside them.</summary>
    public static T Add<T>(Transform parent, string name) where T : Component
    {
        // For Transform this adds no component and returns the new object's own transform.
        return (T)Add(typeof(T), parent, name);
    }

    private static Component Add(Type type, Transform parent, string name)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent;
        }
        // Set after parenting, so the child sits exactly on its parent.
        go.transform.localPosition = Vector3.zero;
        return type == typeof(Transform) ? go.transform : Attach(go, type);
    }

    /// <summary>
    /// The checks look at the whole object, not just the new component. An animator added next to
    /// an existing sprite reuses it. Any sprite without a collection gets "Blank" from the atlas,
    /// and any animator without a library gets the shared clips.
    /// </summary>
    private static Component Attach(GameObject go, Type type)
    {
        var component = go.AddComponent(type);
        if (go.GetComponent<tk2dSpriteAnimator>() != null && go.GetComponent<tk2dBaseSprite>() == null)
        {
            go.AddComponent<tk2dSprite>();
        }
        var sprite = go.GetComponent<tk2dBaseSprite>();
        if (sprite != null && sprite.Collection == null)
        {
            sprite.SetSprite(_atlas, "Blank");
        }
        var animator = go.GetComponent<tk2dSpriteAnimator>();
        if (animator != null && animator.Library == null)
        {
            animator.Library = _clips;
        }
        if (component is tk2dUIBaseItemControl control)
        {
            // A UI control is linked to the object's UI item, and one is added if absent.
            control.uiItem = go.GetComponent<tk2dUIItem>() ?? go.AddComponent<tk2dUIItem>();
        }
        return component;
    }

    /// <summary>
    /// Fills every unset serialized Component or GameObject field with a new child object (colliders go on the
    /// object itself, a field of a Waypoint type points back to the waypoint above it), recursively.
    /// </summary>
    public static T Fill<T>(T component) where T : Component
    {
        // Walks the type chain up to, but not including, MonoBehaviour. DeclaredOnly means each
        // level reads only its own fields, so none is seen twice.
        for (var type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Skipped are non-serialized fields, private fields without SerializeField, fields
                // already holding an object, and listed exceptions. Field types Fill does not
                // handle, such as arrays or abstract components, stay as they are.
                if (field.GetCustomAttribute<NonSerializedAttribute>() != null || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) ||
                    field.GetValue(component) as Object != null || Skipped.Contains(type.Name + "." + field.Name))
                {
                    continue;
                }
                // The child is named from the field without leading underscores and with an
                // upper-case first letter, so "_saleDetail" becomes "SaleDetail".
                var name = char.ToUpper(field.Name.TrimStart('_')[0]) + field.Name.TrimStart('_').Substring(1);
                if (field.FieldType == typeof(GameObject))
                {
                    field.SetValue(component, Add<Transform>(component.transform, name).gameObject);
                }
                else if (field.FieldType == typeof(AudioClip))
                {
                    field.SetValue(component, new AudioClip { name = name });
                }
                else if (field.FieldType == typeof(AnimationCurve) && field.GetValue(component) == null)
                {
                    // Only a null curve is replaced, with a 0-to-1 ease-in-out.
                    field.SetValue(component, AnimationCurve.EaseInOut(0, 0, 1, 1));
                }
                else if (typeof(Waypoint).IsAssignableFrom(field.FieldType))
                {
                    // The search starts at this component's own object and climbs parents until
                    // one carries the field's waypoint type.
                    var above = component.transform;
                    while (above.GetComponent(field.FieldType) == null)
                    {
                        above = above.parent;
                    }
                    field.SetValue(component, above.GetComponent(field.FieldType));
                }
                else if (typeof(Collider).IsAssignableFrom(field.FieldType))
                {
                    // Colliders are added to this object, not to a child, so the physics shape
                    // stays on the component it belongs to.
                    field.SetValue(component, component.gameObject.AddComponent(field.FieldType));
                }
                else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                {
                    // New children are filled in turn, so whole sub-trees are created.
                    field.SetValue(component, Fill(Add(field.FieldType, component.transform, name)));
                }
            }
        }
        return component;
    }

    /// <summary>
    /// Entries are the declaring type's name plus the field name. Because Fill checks each level's
    /// own name, "tk2dUIBaseItemControl.uiItem" matches every control derived from it.
    /// </summary>
    private static readonly HashSet<string> Skipped = new HashSet<string>
    {
        "UIStaticAnchor.Container", "UIStaticAnchor.ContainerLabel", "UIColliderSettings.ColliderTarget",
        "tk2dUIBaseItemControl.uiItem", "Console.Skin",
    };

    private static T[] Many<T>(Transform parent, string name, int count) where T : Component
    {
        // Children are named with their index, for example Star0, Star1 and Star2, and each is
        // filled.
        return Enumerable.Range(0, count).Select(i => Fill(Add<T>(parent, name + i))).ToArray();
    }

    private static T Sprite<T>(T component, string spriteName) where T : Component
    {
        // An existing sprite is reused. Otherwise Attach adds one, which also gives it the atlas
        // and "Blank" before the name is set.
        var sprite = component.GetComponent<tk2dBaseSprite>() ?? (tk2dBaseSprite)Attach(component.gameObject, typeof(tk2dSprite));
        sprite.SetSprite(spriteName);
        return component;
    }

    private static Collider Trigger(Collider collider)
    {
        collider.isTrigger = true;
        return collider;
    }

    #endregion // Helpers

    #region Art

    private static void BuildAtlas()
    {
        var names = new List<string>(SpriteSizes.Keys);
        // One name per cord line and index, padded to two digits: "HullCordMain01",
        // "HullCordMain02", then the "Auxiliary" and "Secure" lines.
        names.AddRange(new[] { "Main", "Auxiliary", "Secure" }.SelectMany(line => Enumerable.Range(1, Consts.Waypoint.LineCordSpriteCount).Select(i => string.Format("HullCord{0}{1:00}", line, i))));
        names.AddRange(Enum.GetNames(typeof(TaskType)).Select(type => "Task" + type));
        names.AddRange(Enum.GetNames(typeof(PlayerTalkEvent)).Select(e => "Talk" + e));
        names.AddRange(new[] { "ShipHull", "ShipLab", "ShipFactory" }.SelectMany(part => Enumerable.Range(1, 3).Select(i => part + i)));
        names.AddRange(new[]
        {
            "HpBoostUiEffect", "ShieldUiEffect", "SpeedBonusUiEffect", "DroidPlaceholder", "StarActive", "SfxOn", "SfxOff",
            "MusicOn", "MusicOff", "VibrationOn", "VibrationOff", "StoreDisableAds", "TaskStatusComplete", "TaskStatusBonusStage",
        });
        // Distinct keeps one definition per name. Names outside the size table are 12x350 for
        // cords and 64x64 otherwise. The second bounds entry holds that width and height.
        _atlas.spriteDefinitions = names.Distinct().Select(name =>
        {
            Vector2 size;
            if (!SpriteSizes.TryGetValue(name, out size))
            {
                size = name.StartsWith("HullCord") ? new Vector2(12, 350) : SpriteSizes["Blank"];
            }
            return new tk2dSpriteDefinition { name = name, boundsData = new Vector3[] { Vector3.zero, new Vector3(size.x, size.y, 0) } };
        }).ToArray();
    }

    /// <summary>
    /// Every frame shows the "Frame" sprite at 20 fps, so a 4-frame clip lasts 0.2 s. An event
    /// fires only on the frame matching eventFrame. "Default" fires on its second frame, and -1
    /// means no event.
    /// </summary>
    private static void BuildClips()
    {
        var frame = _atlas.GetSpriteIdByName("Frame");
        Func<string, tk2dSpriteAnimationClip.WrapMode, int, int, tk2dSpriteAnimationClip> clip = (name, wrap, count, eventFrame) =>
            new tk2dSpriteAnimationClip
            {
                name = name, fps = 20, wrapMode = wrap,
                frames = Enumerable.Range(0, count).Select(i => new tk2dSpriteAnimationFrame { spriteCollection = _atlas, spriteId = frame, triggerEvent = i == eventFrame }).ToArray(),
            };
        var once = tk2dSpriteAnimationClip.WrapMode.Once;
        var loop = tk2dSpriteAnimationClip.WrapMode.Loop;
        _clips.clips = new[]
        {
            clip("Default", once, 4, 1), clip("Appearance", once, 4, 2), clip("Idle", loop, 2, -1), clip("Disappearance", once, 4, -1),
            clip("BlowingOutIdle", loop, 2, -1), clip("BlowingInIdle", loop, 2, -1), clip("BlowingOutSectorIdle", loop, 2, -1),
            clip("PinballIdle", loop, 2, -1), clip("PinballHit", once, 3, -1), clip("RailwayIdle", loop, 2, -1),
            clip("RailwayDisabled", once, 2, -1), clip("Forward", once, 4, -1), clip("Backward", once, 4, -1),
        };
    }

    #endregion // Art
}
