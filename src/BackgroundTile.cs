/*
 * Pooled behaviour holding a tk2d sprite and an integer two-dimensional size.
 */
using UnityEngine;

public class BackgroundTile : CachedBehaviour
{
    public tk2dSprite Sprite;
    public Vector2Int Size;
}
