/// <summary>
/// Holds a level's stages, padded with two copies of the first stage in front and two of the last
/// behind, along with its plateau, track, task and background tiles. It finds the largest waypoint
/// radius over every padded stage, counting regular, frequency-table and styled radii, and derives
/// from it a catch radius and an offset radius.
/// </summary>
public class Level
{
	public readonly Stage[] Stages;
	public readonly Plateau Plateau;
	public readonly int TrackIndex;
	public readonly Task Task;
	public readonly int[] BackTileIndexes;
	public readonly int MaxPointRadius; //for correct waypoints appearance
	public readonly int MaxPointCatchRadius; //for correct waypoints appearance
	public readonly int MaxPointOffsetRadius; //for correct waypoints appearance

	public Level(Stage[] stages, Plateau plateau, int trackIndex, Task task, int[] backTileIndexes)
	{
		// With 5 stages the array holds 9: originals at indexes 2 to 6 and copies at 0, 1, 7 and
		// 8; an empty array throws at stages[0].
		Stages = new Stage[stages.Length + 4];
		stages.CopyTo(Stages, 2);
		{ //First stage - easy and non-rand like
			Stage stage = stages[0];
			Stages[0] = new Stage(stage, 1, false, true);
			Stages[1] = new Stage(stage, 2, false, false);
		}
		{ //Last stage - easy and non-rand like
			Stage stage = stages[stages.Length - 1];
			Stages[Stages.Length - 2] = new Stage(stage, 1, true, false);
			Stages[Stages.Length - 1] = new Stage(stage, 1, true, true);
		}

		BackTileIndexes = backTileIndexes;
		Plateau = plateau;
		TrackIndex = trackIndex;
		Task = task;
		MaxPointRadius = 0;
		MaxPointOffsetRadius = 0;
		foreach (var stage in Stages)
		{
			if (stage.RegularPointRadius > MaxPointRadius)
				MaxPointRadius = stage.RegularPointRadius;

			for (int i = 0; i < stage.PointRadiusFrequencies.Length; i++)
			{
				if (stage.PointRadiusFrequencies[i].Key > MaxPointRadius)
					MaxPointRadius = stage.PointRadiusFrequencies[i].Key;
			}

			for (int i = 0; i < stage.PointStyleFrequencies.Length; i++)
			{
				if (stage.PointStyleFrequencies[i].Radius > MaxPointRadius)
					MaxPointRadius = stage.PointStyleFrequencies[i].Radius;
			}

			// Uses the running maximum, so a stage's offset bound also includes larger radii seen
			// in earlier stages.
			if (MaxPointRadius + stage.MinPointDistanceHalf > MaxPointOffsetRadius)
				MaxPointOffsetRadius = MaxPointRadius + stage.MinPointDistanceHalf;
		}
		MaxPointCatchRadius = MaxPointRadius + Consts.Waypoint.CatchZoneLength;
	}
}
