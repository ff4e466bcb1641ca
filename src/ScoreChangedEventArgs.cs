/*
 * Carries one score change to event handlers. The constructor computes TotalDelta once as Delta
 * times Multiplier, for example 50 × 3 gives 150, so setting Delta or Multiplier later leaves
 * TotalDelta as it was.
 */
using System;
using UnityEngine;

public class ScoreChangedEventArgs : EventArgs
{
    public ScoreChangedEventArgs(int delta, int multiplier, bool isCombo, Color color, WaypointCatchQuality quality)
    {
        Delta = delta;
        Multiplier = multiplier;
        TotalDelta = delta * multiplier;
        IsCombo = isCombo;
        Color = color;
        Quality = quality;
    }

    public int TotalDelta { get; set; }
    public int Delta { get; set; }
    public int Multiplier { get; set; }
    public bool IsCombo { get; set; }
    public Color Color { get; set; }
    public WaypointCatchQuality Quality { get; set; }
}
