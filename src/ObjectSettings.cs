/*
 * Immutable per-type generation settings. The constructor raises a scale below 0.1 to 0.1, so 0
 * becomes 0.1. Movement speed and height percent default to 0, which NegativeObject treats as no
 * bob.
 */
using System;

public class ObjectSettings
{
    public readonly ObjectType Type;
    public readonly int[] GenrationLines;
    public readonly float MovementSpeed;
    public readonly float MovementHeightPercent;
    public readonly int Frequency;
    public readonly float Scale;

    public ObjectSettings(ObjectType type, int frequency, float scale = 1, float movementSpeed = 0, float movementHeightPercent = 0, int[] generationLines = null)
    {
        this.Type = type;
        this.Frequency = frequency;
        this.Scale = Math.Max(scale, 0.1f);
        this.GenrationLines = generationLines;
        this.MovementSpeed = movementSpeed;
        this.MovementHeightPercent = movementHeightPercent;
    }
}
