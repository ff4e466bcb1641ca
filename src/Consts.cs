/*
 * Holds static tuning tables for the game: pixel thresholds for the background and the generator,
 * the level sets with their unlock star counts and locations, and the full level list. Values that
 * depend on World.Scale are static readonly rather than const, are truncated to int, and are
 * computed when their class is first touched. LevelSet's static constructor combines its own List
 * with Levels.List and the number of background tile prefabs to total levels and stars per
 * location, so Background.Instance must already exist when LevelSet is first used. Each level is
 * put together in one array initializer from the NewStage, Lines and NewPlateau helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Consts
{
    /// <summary>
    /// Shadows the top-level Background type inside Consts, which is why LevelSet's static
    /// constructor has to reach that type through global::.
    /// </summary>
    public static class Background
    {
        /// <summary>
        /// A true const because it does not depend on World.Scale, unlike the scaled values below.
        /// </summary>
        public const float SpeedFromWorld = 0.3f;

        //Hide tiles only if camera movement bigger than that
        public static readonly int MinCamMovementToHideTiles = (int)(250 * World.Scale);
    }

    public static class Generator
    {
        /// <summary>
        /// The scaled product is truncated toward zero by the int cast; for example, a scale of
        /// 0.75 gives (int)15.0 = 15, and 0.33 gives (int)6.6 = 6.
        /// </summary>
        public static readonly int MinUpdateStepPixels = (int)(20.0f * World.Scale);

        /// <summary>
        /// Both offsets are computed once from World.Scale when Generator is first accessed, so a
        /// later change to the scale does not update them.
        /// </summary>
        public static readonly int PlateauFromLevelOffset = (int)(350 * World.Scale);
        public static readonly int LevelFromPlateauOffset = (int)(300 * World.Scale);

        /// <summary>
        /// Bounds of 30 and 60 before scaling; each bound is truncated separately, so with very
        /// small scales both can become equal.
        /// </summary>
        public static readonly Range<int> SplitCordConnectorYOffset = new Range<int>(
            (int)(30 * World.Scale),
            (int)(60 * World.Scale)
        );
    }

    /// <summary>
    /// Groups levels in blocks of LevelCount: set i covers level indices 5*i to 5*i+4, and its
    /// position in List is that set index.
    /// </summary>
    public class LevelSet
    {
        /// <summary>
        /// Used both to map a level index to its set and to count level slots per location.
        /// </summary>
        public const int LevelCount = 5;

        /// <summary>
        /// Compared against the player's stars elsewhere; it is not used inside this class.
        /// </summary>
        public readonly int UnlockStarCount;
        /// <summary>
        /// Must be below the number of background tile prefabs to be counted by the static
        /// constructor; a larger index never matches any loc and is silently skipped.
        /// </summary>
        public readonly int LocationIndex;

        /// <summary>
        /// Twelve sets give 60 level slots, while Levels.List defines only 10 levels, so only the
        /// first two sets contain real levels; the static constructor guards the rest.
        /// </summary>
        public static readonly LevelSet[] List = new LevelSet[]
        {
            new LevelSet(0,     0),
            new LevelSet(6,     0),
            new LevelSet(18,    1),
            new LevelSet(32,    1),
            new LevelSet(45,    2),
            new LevelSet(65,    2),
            new LevelSet(75,    0),
            new LevelSet(101,   1),
            new LevelSet(200,   2),
            new LevelSet(200,   0),
            new LevelSet(200,   1),
            new LevelSet(160,   2)
        };

        /// <summary>
        /// Each row holds two ints; nothing in this class reads them.
        /// </summary>
        public static readonly int[][] ShipStateByStarCount = new int[][]
        {
            new int[] { 18, 120 },
            new int[] { 45, 150 },
            new int[] { 75, 180 },
        };

        /// <summary>
        /// Both arrays are sized by the tile prefab count and filled once in the static
        /// constructor.
        /// </summary>
        public static readonly int[] StarCountByLocation;
        public static readonly int[] LevelCountByLocation;

        /// <summary>
        /// Private, so List is the only place instances are created.
        /// </summary>
        private LevelSet(int unlockStarCount, int locationIndex)
        {
            UnlockStarCount = unlockStarCount;
            LocationIndex = locationIndex;
        }

        /// <summary>
        /// Runs on the first access to LevelSet and reads Background.Instance, so that instance
        /// must be set by then or the access throws. Reading Levels.List here also triggers the
        /// Levels initializer.
        /// </summary>
        static LevelSet()
        {
            // The global:: prefix skips the nested Consts.Background class; the prefab count
            // defines how many locations exist.
            StarCountByLocation = new int[global::Background.Instance.TilePrefabs.Length];
            LevelCountByLocation = new int[StarCountByLocation.Length];

            for (int loc = 0; loc < StarCountByLocation.Length; loc++)
            {
                int levelCount = 0;
                int starCount = 0;

                for (int levelSetIndex = 0; levelSetIndex < List.Length; levelSetIndex++)
                {
                    LevelSet levelSet = List[levelSetIndex];

                    if (levelSet.LocationIndex != loc)
                        continue;

                    // Every set adds all five slots, whether or not those levels are defined in
                    // Levels.List.
                    levelCount += LevelCount;

                    // First level index of this set; set 6 starts at 30.
                    int levelIndex = levelSetIndex * LevelCount;
                    // Number of defined levels in this set, capped at five. With 10 levels, set 0
                    // gives min(10, 5) = 5, set 1 gives min(5, 5) = 5, and set 6 gives min(-20, 5)
                    // = -20.
                    int remainLevels = Mathf.Min(Levels.List.Length - levelIndex, LevelCount);

                    // Skips sets that start at or after the end of Levels.List, so a negative
                    // remainder never lowers the total.
                    if (remainLevels > 0)
                        starCount += remainLevels;
                }

                LevelCountByLocation[loc] = levelCount;
                // Example for location 0, which holds sets 0, 1, 6 and 9: levelCount = 20 and
                // starCount = 5 + 5 = 10, so 30 stars. Location 1, which holds sets 2, 3, 7 and
                // 10, gets 20 levels but 0 stars.
                StarCountByLocation[loc] = starCount * 3; // 3 stars for each level
            }
        }

        /// <summary>
        /// Integer division: level 7 gives 7 / 5 = set 1, and level 4 gives set 0.
        /// </summary>
        public static int GetIndexByLevel(int levelIndex)
        {
            return levelIndex / LevelCount;
        }

        /// <summary>
        /// Level indices from 60 upward give an index past List's twelve entries, and the lookup
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static LevelSet GetByLevel(int levelIndex)
        {
            return List[GetIndexByLevel(levelIndex)];
        }
    }

    public static partial class Levels
    {
        /// <summary>
        /// Static field initializers run in textual order, so this field must stay above List;
        /// moved below it, Disabled would still be null when List calls Lines(Disabled, Disabled),
        /// and those keys would be dropped.
        /// </summary>
        private static readonly LineSettings Disabled = new LineSettings(0, WaypointStyle.Disabled, Waypoint.ClearType, false);

        /// <summary>
        /// Ten levels; each takes an array of stages, a plateau, an int, a task with its target
        /// count and an int array. LevelSet's per-location star totals are derived from this
        /// length.
        /// </summary>
        public static readonly Level[] List = new Level[]
        {
            new Level(
                new[]
                {
                    NewStage(12, 0, 90, 150, 30, Lines(LineSettings.Empty, LineSettings.Empty), new WaypointSettings[0])
                },
                NewPlateau(0, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular),
                0, new Task(TaskType.CollectPoints, 5), new[] { 0 }),

            new Level(
                new[]
                {
                    NewStage(14, 0, 90, 150, 40, Lines(LineSettings.Empty, LineSettings.Empty), new WaypointSettings[0],
                        new ObjectSettings(ObjectType.HpBoost, 5, 1f, 0, 0, new[] { 1, 2, 3 }))
                },
                NewPlateau(0, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular),
                1, new Task(TaskType.DoDashes, 3), new[] { 0 }),

            new Level(
                new[]
                {
                    NewStage(16, 1, 90, 150, 40, Lines(LineSettings.Empty, LineSettings.Empty), new WaypointSettings[0],
                        new ObjectSettings(ObjectType.Bee, 6, 1f, 0, 0, new[] { 1, 3 }),
                        new ObjectSettings(ObjectType.LandBonus, 6, 1f, 0, 0, new[] { 2 }))
                },
                NewPlateau(1, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular),
                2, new Task(TaskType.CollectCombo, 3), new[] { 0 }),

            new Level(
                new[]
                {
                    NewStage(12, 2, 80, 175, 50, Lines(null, null),
                        new[] { new WaypointSettings(0, WaypointStyle.Rotating, 3, null, null, 90) },
                        new ObjectSettings(ObjectType.Bug, 6, 1f, 0, 0, new[] { 1, 2, 3 })),
                    NewStage(12, 2, 80, 175, 60, Lines(null, null),
                        new[]
                        {
                            new WaypointSettings(0, WaypointStyle.Rotating, 3, null, null, 120),
                            new WaypointSettings(0, WaypointStyle.Sector, 4, null, new[] { 0, 1 })
                        },
                        new ObjectSettings(ObjectType.Bug, 4, 1f, 0, 0, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.SpeedBonus, 8, 1f, 0, 0, new[] { 1, 3 }))
                },
                NewPlateau(0, WaypointStyle.Regular, WaypointStyle.Rotating, WaypointStyle.Regular, WaypointStyle.Regular),
                0, new Task(TaskType.CollectRotatingPoints, 3), new[] { 0 }),

            new Level(
                new[]
                {
                    NewStage(12, 2, 80, 175, 50, Lines(null, null),
                        new[] { new WaypointSettings(0, WaypointStyle.Sticky, 3) },
                        new ObjectSettings(ObjectType.Jellyfish, 4, 1f, 0.5f, 0.6f, new[] { 1, 2, 3 })),
                    NewStage(12, 6, 80, 175, 60, Lines(null, null),
                        new[]
                        {
                            new WaypointSettings(0, WaypointStyle.Sticky, 4),
                            new WaypointSettings(0, WaypointStyle.Disappearing, 3)
                        },
                        new ObjectSettings(ObjectType.Jellyfish, 4, 1f, 0.5f, 0.6f, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.Shield, 8, 1f, 0, 0, new[] { 1, 3 }))
                },
                NewPlateau(2, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Sticky, WaypointStyle.Regular),
                1, new Task(TaskType.CollectStickyPoints, 3), new[] { 0 }),

            new Level(
                new[]
                {
                    NewStage(14, 2, 80, 175, 60, Lines(null, null),
                        new[] { new WaypointSettings(0, WaypointStyle.BlowingIn, 4) },
                        new ObjectSettings(ObjectType.HpBoost, 4, 1f, 0, 0, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.Salamander, 8, 1f, 0, 0, new[] { 1, 3 })),
                    NewStage(10, 2, 80, 175, 60, Lines(null, null),
                        new[]
                        {
                            new WaypointSettings(0, WaypointStyle.BlowingIn, 3),
                            new WaypointSettings(0, WaypointStyle.Sticky, 5)
                        },
                        new ObjectSettings(ObjectType.Salamander, 4, 1f, 0, 0, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.HpBoost, 8, 1f, 0, 0, new[] { 1, 3 }))
                },
                NewPlateau(0, WaypointStyle.Regular, WaypointStyle.Sticky, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular),
                2, new Task(TaskType.CollectWarmPoints, 6), new[] { 0 }),

            new Level(
                new[]
                {
                    NewStage(12, 6, 80, 200, 60, Lines(null, null),
                        new[] { new WaypointSettings(0, WaypointStyle.BlowingOut, 3) },
                        new ObjectSettings(ObjectType.Spider, 6, 1f, 0, 0, new[] { 1, 2, 3 })),
                    NewStage(12, 6, 80, 200, 70, Lines(null, null),
                        new[]
                        {
                            new WaypointSettings(0, WaypointStyle.BlowingOutSector, 3, null, new[] { 0, 1, 7 }),
                            new WaypointSettings(0, WaypointStyle.Disappearing, 4)
                        },
                        new ObjectSettings(ObjectType.Spider, 6, 1f, 0, 0, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.ReviveBonus, 12, 1f, 0, 0, new[] { 1, 3 }))
                },
                NewPlateau(3, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular),
                0, new Task(TaskType.CollectBlowingOutPoints, 3), new[] { 0 }),

            new Level(
                new[]
                {
                    NewStage(14, 7, 80, 200, 70, Lines(Disabled, Disabled),
                        new[] { new WaypointSettings(0, WaypointStyle.Pinball, 3) },
                        new ObjectSettings(ObjectType.Swarm, 5, 1f, 0, 0, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.RandomBonus, 10, 1f, 0, 0, new[] { 1, 3 })),
                    NewStage(12, 7, 80, 200, 70, Lines(Disabled, Disabled),
                        new[]
                        {
                            new WaypointSettings(0, WaypointStyle.Pinball, 3),
                            new WaypointSettings(0, WaypointStyle.Rotating, 4, null, null, 120)
                        },
                        new ObjectSettings(ObjectType.Swarm, 5, 1f, 0, 0, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.RandomBonus, 10, 1f, 0, 0, new[] { 1, 3 }))
                },
                NewPlateau(0, WaypointStyle.Regular, WaypointStyle.Sector, WaypointStyle.Regular, WaypointStyle.Regular),
                1, new Task(TaskType.CollectPinballPoints, 3), new[] { 0 }),

            new Level(
                new[]
                {
                    NewStage(14, 11, 80, 200, 70, Lines(null, null),
                        new[]
                        {
                            new WaypointSettings(0, WaypointStyle.Railway, 4, null, new[] { 6, 7 }),
                            new WaypointSettings(0, WaypointStyle.Rotating, 3, null, null, 120)
                        },
                        new ObjectSettings(ObjectType.Bee, 4, 1f, 0, 0, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.Bug, 8, 1f, 0, 0, new[] { 1, 3 })),
                    NewStage(12, 11, 80, 200, 80, Lines(null, null),
                        new[]
                        {
                            new WaypointSettings(0, WaypointStyle.Railway, 3, null, new[] { 6, 7 }),
                            new WaypointSettings(0, WaypointStyle.Sector, 4, null, new[] { 0, 1 })
                        },
                        new ObjectSettings(ObjectType.Bee, 4, 1f, 0, 0, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.Shield, 8, 1f, 0, 0, new[] { 1, 3 }))
                },
                NewPlateau(3, WaypointStyle.Regular, WaypointStyle.Rotating, WaypointStyle.Regular, WaypointStyle.Regular, WaypointStyle.Regular),
                2, new Task(TaskType.CollectRailwayPoints, 2), new[] { 0 }),

            new Level(
                new[]
                {
                    NewStage(14, 12, 80, 200, 80, Lines(LineSettings.Empty, Disabled),
                        new[]
                        {
                            new WaypointSettings(0, WaypointStyle.Sector, 3, null, new[] { 0, 1 }),
                            new WaypointSettings(0, WaypointStyle.Sticky, 4),
                            new WaypointSettings(0, WaypointStyle.BlowingOut, 6)
                        },
                        new ObjectSettings(ObjectType.Jellyfish, 4, 1f, 0.5f, 0.6f, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.Spider, 8, 1f, 0, 0, new[] { 1, 3 })),
                    NewStage(14, 12, 80, 225, 80, Lines(LineSettings.Empty, Disabled),
                        new[]
                        {
                            new WaypointSettings(0, WaypointStyle.Disappearing, 3),
                            new WaypointSettings(0, WaypointStyle.Pinball, 4),
                            new WaypointSettings(0, WaypointStyle.Railway, 6, null, new[] { 6, 7 }),
                            new WaypointSettings(0, WaypointStyle.BlowingIn, 6)
                        },
                        new ObjectSettings(ObjectType.Salamander, 4, 1f, 0, 0, new[] { 1, 2, 3 }),
                        new ObjectSettings(ObjectType.Swarm, 8, 1f, 0, 0, new[] { 1, 3 }),
                        new ObjectSettings(ObjectType.RandomBonus, 8, 1f, 0, 0, new[] { 2 }))
                },
                NewPlateau(0, WaypointStyle.Regular, WaypointStyle.Sticky, WaypointStyle.BlowingOut, WaypointStyle.Regular, WaypointStyle.Regular),
                0, new Task(TaskType.CollectScore, 500), new[] { 0 }),
        };

        /// <summary>
        /// Every stage gets the same fixed values, including the empty pair array and the four
        /// numeric arguments after the distance ranges, so only the parameters here vary between
        /// stages.
        /// </summary>
        private static Stage NewStage(int stepCount, int typesIndex, int radius, int distance, int yMovement,
            Dictionary<int, LineSettings> lines, WaypointSettings[] styles, params ObjectSettings[] objects)
        {
            // typesIndex must be a valid index into Waypoint.RegularTypes. The three distance
            // ranges step up by 50 each: with distance 150 they are (150, 250, 200, 300), (200,
            // 300, 250, 350) and (250, 350, 300, 400). The last argument makes the vertical range
            // symmetric, so yMovement 60 gives -60 to 60.
            return new Stage(stepCount, false, Waypoint.RegularTypes[typesIndex], styles, radius, new KeyValuePair<int, int>[0], objects,
                new WaypointDistanceRange(distance, distance + 100, distance + 50, distance + 150),
                new WaypointDistanceRange(distance + 50, distance + 150, distance + 100, distance + 200),
                new WaypointDistanceRange(distance + 100, distance + 200, distance + 150, distance + 250),
                100, 120, 5000, 15000, lines, new Range<int>(-yMovement, yMovement));
        }

        /// <summary>
        /// Only keys 0 and 4 are ever filled, and a null argument leaves its key out, so
        /// Lines(null, null) returns an empty dictionary. LineSettings.Empty, by contrast, still
        /// adds an entry.
        /// </summary>
        private static Dictionary<int, LineSettings> Lines(LineSettings line0, LineSettings line4)
        {
            var lines = new Dictionary<int, LineSettings>();
            // Skipping null keeps the key absent rather than storing a null value.
            if (line0 != null)
                lines[0] = line0;
            if (line4 != null)
                lines[4] = line4;
            return lines;
        }

        /// <summary>
        /// styles must hold at least one entry: an empty call would request a cord array of length
        /// -1 and throw OverflowException. Every call here passes four or five styles.
        /// </summary>
        private static Plateau NewPlateau(int puzzleCount, params WaypointStyle[] styles)
        {
            // n points are joined by n-1 cords, one between each neighbouring pair.
            var points = new Plateau.Point[styles.Length];
            var cords = new Plateau.CordDetail[styles.Length - 1];
            for (int i = 0; i < points.Length; i++)
            {
                // The last point is larger (100) than the others (80).
                var radius = i == points.Length - 1 ? 100 : 80;
                var style = styles[i];
                // Points are spaced 350 apart on x, and y alternates 0, 40, 0, 40, so five points
                // sit at x 0, 350, 700, 1050, 1400. Sector points get 1 and Rotating points get 90
                // in the two trailing arguments; all other points get 0 for both.
                points[i] = new Plateau.Point(350 * i, 40 * (i % 2), radius, style,
                    style == WaypointStyle.Sector ? 1 : 0, style == WaypointStyle.Rotating ? 90 : 0);
                // Each cord's length is measured between the Positions the Point constructor
                // produced for the two neighbours, so the earlier point must already be filled,
                // which the loop order guarantees.
                if (i > 0)
                    cords[i - 1] = new Plateau.CordDetail(i - 1, i, Vector2.Distance(points[i - 1].Position, points[i].Position));
            }

            // Puzzle positions are scaled by World.Scale here. With puzzleCount 3 they lie at x
            // 175, 525 and 875 before scaling, halfway between neighbouring points, all at y 170.
            // A count of 0 gives an empty array.
            var puzzles = new Vector2Int[puzzleCount];
            for (int i = 0; i < puzzles.Length; i++)
                puzzles[i] = new Vector2Int((int)((175 + 350 * i) * World.Scale), (int)(170 * World.Scale));

            return new Plateau(points, puzzles, cords, 0, 0);
        }
    }
}
