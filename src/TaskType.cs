// Names are keys: localization "Task.<Name>" and sprite "Task<Name>".
public enum TaskType
{
    /// <summary>
    /// Adding or renaming a member requires a localization entry and a sprite whose keys are built
    /// from that new name.
    /// </summary>
    CollectScore,
    CollectCombo,
    CollectPoints,
    CollectWarmPoints,
    CollectWarmPointsConsecutive,
    CollectColdPoints,
    CollectColdPointsConsecutive,
    CollectDisappearingPoints,
    CollectRotatingPoints,
    CollectSectorPoints,
    CollectStickyPoints,
    CollectBlowingOutPoints,
    CollectBlowingOutPointsConsecutive,
    CollectBlowingOutSectorPoints,
    CollectBlowingInPoints,
    CollectPinballPoints,
    CollectRailwayPoints,
    CollectPlateauPoints,
    CollectDroidParts,
    CollectHealthBonuses,
    CollectSpeedBonuses,
    CollectShieldBonuses,
    KillMonsters,
    DoDashes
}
