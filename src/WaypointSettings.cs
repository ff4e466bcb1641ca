/*
 * Immutable waypoint configuration: WaypointSettings holds placement values plus optional arrays
 * of lines, types and directions, while WaypointType holds colours, score values and health
 * effects. Distances are multiplied by Consts.World.Scale during construction, so callers pass
 * unscaled values.
 */
using System;
using UnityEngine;

public class WaypointSettings {
    public readonly int Radius;
    public readonly WaypointStyle Style;
    public readonly int Frequency;
    public readonly int[] Lines;
    public readonly WaypointType[] Types;
    public readonly int[] Directions;
    public readonly int RotationSpeed;
    /// <summary>
    /// Optional arrays default to null and are kept by reference.
    /// </summary>
    public WaypointSettings (int radius, WaypointStyle style, int frequency, WaypointType[] types = null, int[] directions = null, int rotationSpeed = 0, int[] lines = null) {
        Directions = directions;
        RotationSpeed = rotationSpeed;
        Lines = lines;
        // Scaled, truncated toward zero, then clamped at zero: radius 10 with Scale 0.5 gives 5,
        // and a negative radius gives 0.
        Radius = Math.Max((int)(radius * Consts.World.Scale), 0);
        Style = style;
        Frequency = frequency;
        Types = types;
    }
}
public class WaypointType {

    public readonly Color Color, ScoreColor, LightColor;
    public readonly int[] Score;
    public readonly int CatchHealthDelta;
    public readonly int HealthDeltaPerSecond;
    public readonly bool IsHealthPoint;
    public readonly Range<int> BlowForce;
    public readonly int BlowFps;
    
    /// <summary>
    /// Wraps the single score in a one-element array and sets IsHealthPoint false; only this
    /// constructor assigns BlowForce and BlowFps.
    /// </summary>
    public WaypointType (Color color, Color lightColor, Color scoreColor, int score, int catchHealthDelta, int healthDeltaPerSecond, Range<int> blowForce, int blowFps)
        : this (color, lightColor, scoreColor, new int[] {score}, catchHealthDelta, healthDeltaPerSecond, false) {
        // Each bound is scaled and truncated: Min 3 with Scale 1.5 gives 4.
        BlowForce = new Range<int> ((int)(blowForce.Min * Consts.World.Scale), (int)(blowForce.Max * Consts.World.Scale));
        BlowFps = blowFps;
    }

    public WaypointType (Color color, Color lightColor, Color scoreColor, int[] score, int catchHealthDelta, int healthDeltaPerSecond, bool isHealthPoint) {
        Color = color;
        ScoreColor = scoreColor;
        LightColor = lightColor;
        Score = score;
        CatchHealthDelta = catchHealthDelta;
        HealthDeltaPerSecond = healthDeltaPerSecond;
        IsHealthPoint = isHealthPoint;
    }
}
