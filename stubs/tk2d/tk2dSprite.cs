// Replacement for 2D Toolkit (tk2d): a plain sprite; its bounds come from the sprite definition (anchor baked in).
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dSprite : tk2dBaseSprite
{
}
