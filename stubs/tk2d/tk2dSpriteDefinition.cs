// Replacement for 2D Toolkit (tk2d): one sprite of a collection (name, local bounds, texel size); no texture.
using UnityEngine;

[System.Serializable]
public class tk2dSpriteDefinition
{
    public string name;
    public Vector3[] boundsData = new Vector3[2]; // [0] centre, [1] size, in local units at scale 1
    public Vector2 texelSize = Vector2.one;       // local units per pixel (tk2dSlicedSprite.dimensions are pixels)
}
