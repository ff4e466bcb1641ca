// Stand-in for the analytics service (Google Universal Analytics helper and the project's level events): each call is written to the log.
using UnityEngine;

public static class Analytics
{
    public static void setPlayerPref_disableAnalyticsByUserOptOut(bool analyticsDisabled)
    {
        Log("setPlayerPref_disableAnalyticsByUserOptOut " + analyticsDisabled);
    }

    public static void changeScreen(string newScreenName)
    {
        Log("changeScreen " + newScreenName);
    }

    public static void TrackStartEnd(bool isStart)
    {
        Log("TrackStartEnd " + isStart);
    }

    public static void FailLevel(int levelIndex, int stageIndex, bool isPlateau)
    {
        Log("FailLevel " + levelIndex + " " + stageIndex + " " + isPlateau);
    }

    public static void ReviveLevel(int levelIndex)
    {
        Log("ReviveLevel " + levelIndex);
    }

    public static void CompleteLevel(int levelIndex, int starCount)
    {
        Log("CompleteLevel " + levelIndex + " " + starCount);
    }

    private static void Log(string message)
    {
        Debug.Log("Analytics: " + message);
    }
}
