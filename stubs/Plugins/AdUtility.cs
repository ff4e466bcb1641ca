// Stand-in for the advertising service: banners are a flag, a full-screen ad finishes at once; each call is logged.
using System;
using UnityEngine;

public static class AdUtility
{
    public static event Action FullScreenAdFinished;

    public static bool IsBannerShown { get; private set; }

    public static void Init()
    {
        Debug.Log("Ads: Init");
    }

    public static void Destroy()
    {
        Debug.Log("Ads: Destroy");
        IsBannerShown = false;
    }

    public static void ShowBanner()
    {
        Debug.Log("Ads: ShowBanner");
        IsBannerShown = true;
    }

    public static void HideBanner()
    {
        Debug.Log("Ads: HideBanner");
        IsBannerShown = false;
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
