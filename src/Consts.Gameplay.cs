/*
 * Holds gameplay tuning values in nested static classes. Most lengths are design numbers
 * multiplied by World.Scale and truncated to int, so they grow and shrink with the width of the
 * player prefab's body; plain const values stay fixed. Each class computes its static fields
 * before its first field is read. World.Scale reads Game.Instance.PlayerPrefab, and Waypoint reads
 * Game.Player, which Game.Awake assigns. These values can therefore only be read once the Game
 * singleton has its prefab, and Waypoint only after Game.Awake has run.
 */
using UnityEngine;
using System.Collections.Generic;

public static partial class Consts
{
    public static class World
    {
        /// <summary>
        /// The ratio of the prefab body's width to 52 design units. With a body width of 104 the
        /// scale is 2, so each (int)(N * Scale) below becomes 2N.
        /// </summary>
        public static readonly float Scale =
            Game.Instance.PlayerPrefab.Body.GetWidth() / 52;

        /// <summary>
        /// Fractions and multiples of a screen, independent of Scale.
        /// </summary>
        public const float BottomExternalCordLengthScreens = 0.7f;
        public const float TopExternalCordLengthScreens = 1.0f;
        public const float ExternalCordLengthMultiplier = 1.5f;

        /// <summary>
        /// At Scale 1 this is 200. Like every int field here it truncates toward zero, so at Scale
        /// 0.333 it is (int)66.6 = 66.
        /// </summary>
        public static readonly int MaxBottomPointOffset =
            (int)(200 * Scale);

        public static readonly int VisibleEnabledWidth =
            (int)(2880 * Scale);

        /// <summary>
        /// Each part is truncated separately: at Scale 1 this gives 2880 + 1920 = 4800, and at
        /// Scale 0.75 it gives 2160 + 1440 = 3600.
        /// </summary>
        public static readonly int VisibleWidthTotal =
            VisibleEnabledWidth +
            (int)(1920 * Scale);

        /// <summary>
        /// These scale 100 and 200 design units, so a very small Scale can truncate them to 0
        /// (below 0.01 for the first one).
        /// </summary>
        public static readonly int MinCamMovementPoolCleanup =
            (int)(100 * Scale);

        public static readonly int CameraBottomYCacheUpdateInterval =
            (int)(200 * Scale);
    }

    public static class Player
    {
        public const float AngularDrag = 0.9f;
        /// <summary>
        /// DieTimeSeconds and the health values are plain constants that do not depend on Scale.
        /// </summary>
        public const float DieTimeSeconds = 1.0f;
        public const int MaxHealth = 100;
        public const int StartHealth = 100;
        public const int DashHealth = 20;
        public const int CriticalHealth = 20;
        public const int HealthIndicatorDecreaseStart = 90;
        public const int HealthIndicatorStateCount = 50;

        /// <summary>
        /// Six positional arguments whose meaning is set by the PlayerSpeedSettings constructor;
        /// unlike the lengths below, none of them is multiplied by Scale.
        /// </summary>
        public static readonly PlayerSpeedSettings DefaultSpeedSettings =
            new PlayerSpeedSettings(false, 820.0f, 7700.0f, 20000.0f, 760.0f, 1.25f);

        /// <summary>
        /// A scaled constant. The Waypoint catch zone reads the runtime Game.Player.BodyRadius
        /// instead of this value.
        /// </summary>
        public static readonly int BodyRadius =
            (int)(30 * World.Scale);

        /// <summary>
        /// The product is truncated toward zero before it is stored as a float: at Scale 1.5 the y
        /// component is -1260, and at Scale 0.99 it is (int)-831.6 = -831.
        /// </summary>
        public static readonly Vector3 GravityOnPoint =
            new Vector3(0, (int)(-840 * World.Scale), 0);

        /// <summary>
        /// Vector3 is a struct, so this copies the value and in-air gravity equals on-point
        /// gravity.
        /// </summary>
        public static readonly Vector3 GravityInAir = GravityOnPoint;

        /// <summary>
        /// Both drag values scale linearly and stay floats, with no truncation.
        /// </summary>
        public static readonly float DragRotation =
            0.17f * World.Scale;

        public static readonly float DragInAir =
            0.28f * World.Scale;

        public static readonly Color ShellStartColor =
            Color.white;

        /// <summary>
        /// The same white as ShellStartColor, but with alpha 0.4.
        /// </summary>
        public static readonly Color ShellEndColor =
            new Color(1, 1, 1, 0.4f);
    }

    public static class Waypoint
    {
        public const int LineCordSpriteCount = 3;
        public const int MaxOutputCords = 3;
        /// <summary>
        /// A fraction, not a length, so it is not scaled.
        /// </summary>
        public const float PushOutForceRadiusPercent = 0.9f;

        /// <summary>
        /// Three entries ordered by ascending first argument (0.3, 0.55, 10.0). Their last argument
        /// rises 1.0, 1.2, 1.4, and only the first entry passes true for both flags.
        /// </summary>
        public static readonly WaypointCatchQuality[] CatchQualities = new[]
        {
            new WaypointCatchQuality(0.3f, true, true, 1.0f),
            new WaypointCatchQuality(0.55f, true, false, 1.2f),
            new WaypointCatchQuality(10.0f, false, false, 1.4f)
        };

        /// <summary>
        /// Fifteen groups built from three pairs of colour sets: Rgb(221,114,45) with
        /// Rgb(122,150,246), Rgb(248,81,73) with Rgb(131,131,249), and Rgb(251,36,87) with
        /// Rgb(160,108,239). Each pair yields five groups in the same order: first alone; first,
        /// first, second; first, second; first, second, second; second alone. Within a pair the
        /// first set passes true, a larger first int and a less negative last int, while the second
        /// set passes false and a larger int array. The arrays grow from pair to pair.
        /// </summary>
        public static readonly WaypointType[][] RegularTypes = new[]
        {
            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(221, 114, 45),
                    ColorUtility.Rgb(255, 114, 65),
                    ColorUtility.Rgb(255, 140, 130),
                    new[] { 5, 10, 15 },
                    30,
                    -3,
                    true
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(221, 114, 45),
                    ColorUtility.Rgb(255, 114, 65),
                    ColorUtility.Rgb(255, 140, 130),
                    new[] { 5, 10, 15 },
                    30,
                    -3,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(221, 114, 45),
                    ColorUtility.Rgb(255, 114, 65),
                    ColorUtility.Rgb(255, 140, 130),
                    new[] { 5, 10, 15 },
                    30,
                    -3,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(122, 150, 246),
                    ColorUtility.Rgb(122, 150, 246),
                    ColorUtility.Rgb(191, 186, 255),
                    new[] { 15, 25, 50 },
                    5,
                    -10,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(221, 114, 45),
                    ColorUtility.Rgb(255, 114, 65),
                    ColorUtility.Rgb(255, 140, 130),
                    new[] { 5, 10, 15 },
                    30,
                    -3,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(122, 150, 246),
                    ColorUtility.Rgb(122, 150, 246),
                    ColorUtility.Rgb(191, 186, 255),
                    new[] { 15, 25, 50 },
                    5,
                    -10,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(221, 114, 45),
                    ColorUtility.Rgb(255, 114, 65),
                    ColorUtility.Rgb(255, 140, 130),
                    new[] { 5, 10, 15 },
                    30,
                    -3,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(122, 150, 246),
                    ColorUtility.Rgb(122, 150, 246),
                    ColorUtility.Rgb(191, 186, 255),
                    new[] { 15, 25, 50 },
                    5,
                    -10,
                    false
                ),

                new WaypointType(
                    ColorUtility.Rgb(122, 150, 246),
                    ColorUtility.Rgb(122, 150, 246),
                    ColorUtility.Rgb(191, 186, 255),
                    new[] { 15, 25, 50 },
                    5,
                    -10,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(122, 150, 246),
                    ColorUtility.Rgb(122, 150, 246),
                    ColorUtility.Rgb(191, 186, 255),
                    new[] { 15, 25, 50 },
                    5,
                    -10,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(248, 81, 73),
                    ColorUtility.Rgb(250, 81, 73),
                    ColorUtility.Rgb(255, 65, 65),
                    new[] { 7, 15, 25 },
                    40,
                    -7,
                    true
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(248, 81, 73),
                    ColorUtility.Rgb(250, 81, 73),
                    ColorUtility.Rgb(255, 65, 65),
                    new[] { 7, 15, 25 },
                    40,
                    -7,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(248, 81, 73),
                    ColorUtility.Rgb(250, 81, 73),
                    ColorUtility.Rgb(255, 65, 65),
                    new[] { 7, 15, 25 },
                    40,
                    -7,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(131, 131, 249),
                    ColorUtility.Rgb(131, 131, 249),
                    ColorUtility.Rgb(69, 147, 255),
                    new[] { 25, 50, 75 },
                    10,
                    -16,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(248, 81, 73),
                    ColorUtility.Rgb(250, 81, 73),
                    ColorUtility.Rgb(255, 65, 65),
                    new[] { 7, 15, 25 },
                    40,
                    -7,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(131, 131, 249),
                    ColorUtility.Rgb(131, 131, 249),
                    ColorUtility.Rgb(69, 147, 255),
                    new[] { 25, 50, 75 },
                    10,
                    -16,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(248, 81, 73),
                    ColorUtility.Rgb(250, 81, 73),
                    ColorUtility.Rgb(255, 65, 65),
                    new[] { 7, 15, 25 },
                    40,
                    -7,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(131, 131, 249),
                    ColorUtility.Rgb(131, 131, 249),
                    ColorUtility.Rgb(69, 147, 255),
                    new[] { 25, 50, 75 },
                    10,
                    -16,
                    false
                ),

                new WaypointType(
                    ColorUtility.Rgb(131, 131, 249),
                    ColorUtility.Rgb(131, 131, 249),
                    ColorUtility.Rgb(69, 147, 255),
                    new[] { 25, 50, 75 },
                    10,
                    -16,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(131, 131, 249),
                    ColorUtility.Rgb(131, 131, 249),
                    ColorUtility.Rgb(69, 147, 255),
                    new[] { 25, 50, 75 },
                    10,
                    -16,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(251, 36, 87),
                    ColorUtility.Rgb(251, 36, 87),
                    ColorUtility.Rgb(255, 38, 105),
                    new[] { 10, 25, 50 },
                    35,
                    -8,
                    true
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(251, 36, 87),
                    ColorUtility.Rgb(251, 36, 87),
                    ColorUtility.Rgb(255, 38, 105),
                    new[] { 10, 25, 50 },
                    35,
                    -8,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(251, 36, 87),
                    ColorUtility.Rgb(251, 36, 87),
                    ColorUtility.Rgb(255, 38, 105),
                    new[] { 10, 25, 50 },
                    35,
                    -8,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(160, 108, 239),
                    ColorUtility.Rgb(160, 108, 239),
                    ColorUtility.Rgb(182, 112, 255),
                    new[] { 50, 110, 150 },
                    10,
                    -20,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(251, 36, 87),
                    ColorUtility.Rgb(251, 36, 87),
                    ColorUtility.Rgb(255, 38, 105),
                    new[] { 10, 25, 50 },
                    35,
                    -8,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(160, 108, 239),
                    ColorUtility.Rgb(160, 108, 239),
                    ColorUtility.Rgb(182, 112, 255),
                    new[] { 50, 110, 150 },
                    10,
                    -20,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(251, 36, 87),
                    ColorUtility.Rgb(251, 36, 87),
                    ColorUtility.Rgb(255, 38, 105),
                    new[] { 10, 25, 50 },
                    35,
                    -8,
                    true
                ),

                new WaypointType(
                    ColorUtility.Rgb(160, 108, 239),
                    ColorUtility.Rgb(160, 108, 239),
                    ColorUtility.Rgb(182, 112, 255),
                    new[] { 50, 110, 150 },
                    10,
                    -20,
                    false
                ),

                new WaypointType(
                    ColorUtility.Rgb(160, 108, 239),
                    ColorUtility.Rgb(160, 108, 239),
                    ColorUtility.Rgb(182, 112, 255),
                    new[] { 50, 110, 150 },
                    10,
                    -20,
                    false
                )
            },

            new[]
            {
                new WaypointType(
                    ColorUtility.Rgb(160, 108, 239),
                    ColorUtility.Rgb(160, 108, 239),
                    ColorUtility.Rgb(182, 112, 255),
                    new[] { 50, 110, 150 },
                    10,
                    -20,
                    false
                )
            },
        };

        /// <summary>
        /// Scaled counterparts of PresetScene's fixed 8, 24 and 30. At Scale 1 they are equal to
        /// those, and at Scale 2 they double to 16, 48 and 60.
        /// </summary>
        public static readonly int StandInsetToCenterPixels =
            (int)(8 * World.Scale);

        public static readonly int ConnectorInsetToStandPixels =
            (int)(24 * World.Scale);

        public static readonly int CordInsetToConnectorPixels =
            (int)(30 * World.Scale);

        public static readonly int BaseRadius =
            (int)(100 * World.Scale);

        /// <summary>
        /// Built from the runtime player's BodyRadius, so Game.Player must be assigned before
        /// Waypoint is first read. A radius of 30 gives (int)48.0 = 48.
        /// </summary>
        public static readonly int CatchZoneLength =
            (int)(1.6f * Game.Player.BodyRadius);

        /// <summary>
        /// With a length of 48 this is 2304, a value to compare against squared distances without
        /// taking a square root.
        /// </summary>
        public static readonly int CatchZoneLengthSquare =
            CatchZoneLength * CatchZoneLength;

        /// <summary>
        /// The sticky zone and its force bounds scale together, so at Scale 2 the zone is 300 and
        /// the force range runs from 0 to 10000.
        /// </summary>
        public static readonly int StickyZoneLength =
            (int)(150 * World.Scale);

        /// <summary>
        /// Scaling zero always gives 0, whatever Scale is.
        /// </summary>
        public static readonly int StickyMinForce =
            (int)(0 * World.Scale);

        public static readonly int StickyMaxForce =
            (int)(5000 * World.Scale);

        /// <summary>
        /// At Scale 1 cords connect within 800 and waves reach 300; both grow or shrink with Scale.
        /// </summary>
        public static readonly int MaxRegularCordConnectionRadius =
            (int)(800 * World.Scale);

        public static readonly int RegularCordWaveRadius =
            (int)(300 * World.Scale);

        /// <summary>
        /// Kept as a float, unlike CordLength below, so it is not truncated: at Scale 0.75 it is
        /// 375.0.
        /// </summary>
        public static readonly float MaxSingleCordLength =
            500 * World.Scale;

        /// <summary>
        /// PresetScene.CordLength holds the unscaled 350; at Scale 0.75 this one is (int)262.5 =
        /// 262.
        /// </summary>
        public static readonly int CordLength =
            (int)(350 * World.Scale);

        /// <summary>
        /// StartType, ClearType and PlateauRegularType take identical arguments but are three
        /// separate constructions. new int[3] passes an array of three zeros.
        /// </summary>
        public static readonly WaypointType StartType =
            new WaypointType(
                ColorUtility.Rgb(255, 255, 255),
                ColorUtility.Rgb(185, 185, 185),
                ColorUtility.Rgb(255, 255, 255),
                new int[3],
                0,
                0,
                true
            );

        public static readonly WaypointType ClearType =
            new WaypointType(
                ColorUtility.Rgb(255, 255, 255),
                ColorUtility.Rgb(185, 185, 185),
                ColorUtility.Rgb(255, 255, 255),
                new int[3],
                0,
                0,
                true
            );

        public static readonly WaypointType PlateauRegularType =
            new WaypointType(
                ColorUtility.Rgb(255, 255, 255),
                ColorUtility.Rgb(185, 185, 185),
                ColorUtility.Rgb(255, 255, 255),
                new int[3],
                0,
                0,
                true
            );

        /// <summary>
        /// Static initializers run in textual order, so this field must stay above both
        /// dictionaries; otherwise their BlowingIn entries would capture its default value. It is
        /// the BlowingIn entry in both maps. Its healthDeltaPerSecond of -60 is the only nonzero
        /// one among the named-argument types here.
        /// </summary>
        private static readonly WaypointType BlowingInType =
            new WaypointType(
                ColorUtility.Rgb(255, 255, 255),
                ColorUtility.Rgb(185, 185, 185),
                ColorUtility.Rgb(255, 255, 255),
                score: 0,
                catchHealthDelta: 0,
                healthDeltaPerSecond: -60,
                blowForce: new Range<int>(1000, 7500),
                blowFps: 15
            );

        /// <summary>
        /// Maps six styles. BlowingOut and BlowingOutSector get identical settings, and BlowingIn
        /// reuses BlowingInType. Sticky, Pinball and Railway use the positional constructor, and
        /// Pinball and Railway pass single-element arrays ({140}, {80}) where the others pass three
        /// values. The Dictionary indexer throws KeyNotFoundException for any style not listed.
        /// </summary>
        public static readonly Dictionary<WaypointStyle, WaypointType> StageTypeByStyle =
            new Dictionary<WaypointStyle, WaypointType>
            {
                {
                    WaypointStyle.BlowingOut,
                    new WaypointType(
                        ColorUtility.Rgb(255, 255, 53),
                        ColorUtility.Rgb(56, 255, 66),
                        ColorUtility.Rgb(190, 190, 53),
                        score: 120,
                        catchHealthDelta: 30,
                        healthDeltaPerSecond: 0,
                        blowForce: new Range<int>(3000, 5000),
                        blowFps: 15
                    )
                },
                {
                    WaypointStyle.BlowingOutSector,
                    new WaypointType(
                        ColorUtility.Rgb(255, 255, 53),
                        ColorUtility.Rgb(56, 255, 66),
                        ColorUtility.Rgb(190, 190, 53),
                        score: 120,
                        catchHealthDelta: 30,
                        healthDeltaPerSecond: 0,
                        blowForce: new Range<int>(3000, 5000),
                        blowFps: 15
                    )
                },
                {
                    WaypointStyle.BlowingIn,
                    BlowingInType
                },
                {
                    WaypointStyle.Sticky,
                    new WaypointType(
                        ColorUtility.Rgb(255, 255, 53),
                        ColorUtility.Rgb(190, 190, 53),
                        ColorUtility.Rgb(56, 255, 66),
                        new[] { 100, 100, 100 },
                        0,
                        -18,
                        true
                    )
                },
                {
                    WaypointStyle.Pinball,
                    new WaypointType(
                        ColorUtility.Rgb(255, 255, 255),
                        ColorUtility.Rgb(190, 190, 53),
                        ColorUtility.Rgb(56, 255, 66),
                        new[] { 140 },
                        50,
                        0,
                        true
                    )
                },
                {
                    WaypointStyle.Railway,
                    new WaypointType(
                        ColorUtility.Rgb(255, 255, 255),
                        ColorUtility.Rgb(190, 190, 53),
                        ColorUtility.Rgb(56, 255, 66),
                        new[] { 80 },
                        50,
                        0,
                        true
                    )
                }
            };

        /// <summary>
        /// Holds only BlowingOut, BlowingOutSector and BlowingIn, so reading Sticky, Pinball or
        /// Railway through the indexer throws unless it is checked first with TryGetValue or
        /// ContainsKey. The blowing-out entries keep the stage blowForce of 3000 to 5000 but have
        /// score 0 and StartType's colour set.
        /// </summary>
        public static readonly Dictionary<WaypointStyle, WaypointType> PlateauTypeByStyle =
            new Dictionary<WaypointStyle, WaypointType>
            {
                {
                    WaypointStyle.BlowingOut,
                    new WaypointType(
                        ColorUtility.Rgb(255, 255, 255),
                        ColorUtility.Rgb(185, 185, 185),
                        ColorUtility.Rgb(255, 255, 255),
                        score: 0,
                        catchHealthDelta: 0,
                        healthDeltaPerSecond: 0,
                        blowForce: new Range<int>(3000, 5000),
                        blowFps: 15
                    )
                },
                {
                    WaypointStyle.BlowingOutSector,
                    new WaypointType(
                        ColorUtility.Rgb(255, 255, 255),
                        ColorUtility.Rgb(185, 185, 185),
                        ColorUtility.Rgb(255, 255, 255),
                        score: 0,
                        catchHealthDelta: 0,
                        healthDeltaPerSecond: 0,
                        blowForce: new Range<int>(3000, 5000),
                        blowFps: 15
                    )
                },
                {
                    WaypointStyle.BlowingIn,
                    BlowingInType
                }
            };
    }

    public static class WorldObject
    {
        public const float DistanceFromPoint = 0.4f;

        /// <summary>
        /// Unscaled fractions; the range runs from 0.1 to 0.9.
        /// </summary>
        public static readonly Range<float> YOffsetFromPointRadius =
            new Range<float>(0.1f, 0.9f);

        /// <summary>
        /// At Scale 1 the negative offset is 80 and the positive one 40, a 2:1 ratio up to
        /// truncation.
        /// </summary>
        public static readonly int NegativeObjectOffsetLength =
            (int)(80 * World.Scale);

        public static readonly int PositiveObjectOffsetLength =
            (int)(40 * World.Scale);
    }

    public static class UI
    {
        public const float JoystickScreenHeightPercent = 0.15f;

        /// <summary>
        /// Fixed screen pixels, not multiplied by Scale. The square below is a compile-time
        /// constant, 180 * 180 = 32400.
        /// </summary>
        public const int DashPixels = 180;

        public const int DashPixelsSquare =
            DashPixels * DashPixels;

        public const float DashTime = 0.13f;

        /// <summary>
        /// Both alias World.Scale, so reading either one initializes World and its read of
        /// Game.Instance.PlayerPrefab.
        /// </summary>
        public static readonly float Scale = World.Scale;

        public static readonly float FontScale = World.Scale;
    }

    public static class Score
    {
        public const float ComboWaypointTimeSeconds = 1.5f;

        /// <summary>
        /// At Scale 1 this is 10 and its square 100; at Scale 0.5 they are 5 and 25.
        /// </summary>
        public static readonly int MinComboSpeed =
            (int)(10 * World.Scale);

        public static readonly int MinComboSpeedSquare =
            MinComboSpeed * MinComboSpeed;
    }

    public static class Music
    {
        /// <summary>
        /// Fade durations and volume multipliers for music transitions, unaffected by Scale.
        /// Plateau switches fade in over 0.1 but out over 0.5, while menu and level switches use
        /// 0.5 both ways.
        /// </summary>
        public const float DieFadeOutTime = 0.5f;
        public const float StartFadeInTime = 0.5f;

        public const float DieFadeOutVolumeMultiplier = 0.2f;
        public const float TrackSwitchFadeOutVolumeMultiplier = 0.1f;

        public const float PauseVolumeMultiplier = 0.4f;
        public const float PauseFadeInTime = 0.3f;
        public const float PauseFadeOutTime = 0.3f;

        public const float MenuTrackSwitchFadeInTime = 0.5f;
        public const float MenuTrackSwitchFadeOutTime = 0.5f;

        public const float PlateauTrackSwitchFadeInTime = 0.1f;
        public const float PlateauTrackSwitchFadeOutTime = 0.5f;

        public const float LevelTrackSwitchFadeInTime = 0.5f;
        public const float LevelTrackSwitchFadeOutTime = 0.5f;
    }
}
