// Stand-in for the advertising service: a full-screen ad finishes at once; each call is logged.
using System;
using UnityEngine;

public static class AdUtility
{
    public static event Action FullScreenAdFinished;

    public static void Init()
    {
        Debug.Log("Ads: Init");
    }

    public static void Destroy()
    {
        Debug.Log("Ads: Destroy");
    }

    public static void ShowBanner()
    {
        Debug.Log("Ads: ShowBanner");
    }

    public static void HideBanner()
    {
        Debug.Log("Ads: HideBanner");
    }

    public static void ShowFullScreen()
    {
        Debug.Log("Ads: ShowFullScreen");
        if (FullScreenAdFinished != null)
        {
            FullScreenAdFinished();
        }
    }
}
