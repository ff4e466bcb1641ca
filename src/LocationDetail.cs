/*
 * Lays out a location tile in Start. The header goes near the top, the star icon sits below the
 * header's text height, the star count label's x is scaled, and a new-levels icon goes at the
 * background's right edge. Pixel offsets are multiplied by the UI scale.
 */
using System;
using UnityEngine;

public class LocationDetail : CachedBehaviour
{
    public tk2dTextMesh HeaderLabel;
    public tk2dTextMesh StarsLabel;
    public tk2dSlicedSprite Background;
    public tk2dSprite StarIcon;
    public tk2dSprite NewLevelsIcon;

    [NonSerialized]
    private static int _starRadius = 0;

    private void Start()
    {
        HeaderLabel.transform.ReplaceXYLocal(0, (int)(-16 * Consts.UI.Scale));
        StarIcon.transform.ReplaceYLocal((int)(HeaderLabel.transform.localPosition.y - StarRadius - Math.Abs(HeaderLabel.GetEstimatedMeshBoundsForString(HeaderLabel.text).size.y) - 5 * Consts.UI.Scale));

        StarsLabel.transform.ReplaceXLocal((int)(StarsLabel.transform.localPosition.x * Consts.UI.Scale));

        var backgroundSize = Background.GetBounds().size;
        NewLevelsIcon.transform.ReplaceXYLocal(backgroundSize.x * 0.5f - 10 * Consts.UI.Scale, -10 * Consts.UI.Scale);
    }

    private int StarRadius
    {
        get
        {
            // The radius is static, so the first tile's star icon sets it for every tile; zero
            // means not yet measured.
            if (_starRadius == 0)
            {
                _starRadius = (int)StarIcon.GetBounds().extents.x;
            }
            return _starRadius;
        }
    }

    public string Stars
    {
        get { return StarsLabel.text; }
        set
        {
            StarsLabel.SetText(value);
            // Centres the icon and text together. For example, radius 10, label x 20 and text
            // width 30 give size 30, which moves the icon to x = -20.
            var size = (int)(0.5f * (StarRadius + StarsLabel.transform.localPosition.x + Math.Abs(StarsLabel.GetEstimatedMeshBoundsForString(value).size.x)));
            StarIcon.transform.ReplaceXLocal(_starRadius - size);
        }
    }
}
