/*
 * Holds a task's readonly type and target count, and at construction sets IsConsecutive when the
 * type is one of the four kinds in ConsecutiveTypes.
 */
using System;

public class Task
{
    public readonly TaskType Type;

    public readonly int Count;
    public readonly bool IsConsecutive;

    public TaskType[] ConsecutiveTypes = new[]
    {
        TaskType.CollectBlowingOutPointsConsecutive,
        TaskType.CollectColdPointsConsecutive,
        TaskType.CollectWarmPointsConsecutive,
        TaskType.CollectCombo,
    };

    public Task(TaskType type, int count)
    {
        Type = type;
        Count = count;
        IsConsecutive = Array.IndexOf(ConsecutiveTypes, type) != -1;
    }
}
