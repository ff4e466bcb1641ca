using System;
using UnityEngine;

public static partial class Consts
{
    public static class Background
    {
        public const float SpeedFromWorld = 0.3f;

        //Hide tiles only if camera movement bigger than that
        public static readonly int MinCamMovementToHideTiles = (int)(250 * World.Scale);
    }

    public static class Generator
    {
        public static readonly int MinUpdateStepPixels = (int)(20.0f * World.Scale);

        public static readonly int PlateauFromLevelOffset = (int)(350 * World.Scale);
        public static readonly int LevelFromPlateauOffset = (int)(300 * World.Scale);

        public static readonly Range<int> SplitCordConnectorYOffset = new Range<int>(
            (int)(30 * World.Scale),
            (int)(60 * World.Scale)
        );
    }

    public class LevelSet
    {
        public const int LevelCount = 5;

        public readonly int UnlockStarCount;
        public readonly int LocationIndex;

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

        public static readonly int[][] ShipStateByStarCount = new int[][]
        {
            new int[] { 18, 120 },
            new int[] { 45, 150 },
            new int[] { 75, 180 },
        };

        public static readonly int[] StarCountByLocation;
        public static readonly int[] LevelCountByLocation;

        private LevelSet(int unlockStarCount, int locationIndex)
        {
            UnlockStarCount = unlockStarCount;
            LocationIndex = locationIndex;
        }

        static LevelSet()
        {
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

                    levelCount += LevelCount;

                    int levelIndex = levelSetIndex * LevelCount;
                    int remainLevels = Mathf.Min(Levels.List.Length - levelIndex, LevelCount);

                    if (remainLevels > 0)
                        starCount += remainLevels;
                }

                LevelCountByLocation[loc] = levelCount;
                StarCountByLocation[loc] = starCount * 3; // 3 stars for each level
            }
        }

        public static int GetIndexByLevel(int levelIndex)
        {
            return levelIndex / LevelCount;
        }

        public static LevelSet GetByLevel(int levelIndex)
        {
            return List[GetIndexByLevel(levelIndex)];
        }
    }

    public static partial class Levels
    {
        public static readonly Level[] List = new Level[]
        {
            new Level(typeof(SkyLayer),   LevelType.Combined,   new GenerateItem(120, 200, TowerType.Combined, TowerType.Combined)),
            new Level(typeof(MilkyLayer), LevelType.Combined,   new GenerateItem(120, 200, TowerType.Combined, TowerType.Combined)),
            new Level(typeof(RedLayer),   LevelType.Combined,   new GenerateItem(120, 200, TowerType.Combined, TowerType.Combined)),

            new Level(typeof(SkyLayer),   LevelType.Obstacles,  new GenerateItem(200, 160, TowerType.Nail)),
            new Level(typeof(SkyLayer),   LevelType.Combined,   new GenerateItem(120, 200, TowerType.Combined, TowerType.Combined)),

            new Level(typeof(MilkyLayer), LevelType.Combined,   new GenerateItem(120, 200, TowerType.Combined, TowerType.Combined)),
            new Level(typeof(RedLayer),   LevelType.Obstacles,  new GenerateItem(200, 160, TowerType.Nail)),
            new Level(typeof(RedLayer),   LevelType.Combined,   new GenerateItem(120, 200, TowerType.Combined, TowerType.Combined)),
            new Level(typeof(RedLayer),   LevelType.LongNail,   new GenerateItem(360, 360, TowerType.Combined, TowerType.LongNail)),
            new Level(typeof(RedLayer),   LevelType.LongNail,   new GenerateItem(360, 360, TowerType.Combined, TowerType.LongNail, TowerType.UFO)),
        };
    }
}
