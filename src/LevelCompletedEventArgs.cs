/*
 * Event data holding one flag, set in the constructor, for newly unlocked levels.
 */
using System;

public class LevelCompletedEventArgs : EventArgs
{
    // READ-ONLY

    public readonly bool IsNewLevelsUnlocked;

    public LevelCompletedEventArgs(bool isNewLevelsUnlocked)
    {
        IsNewLevelsUnlocked = isNewLevelsUnlocked;
    }
}
