// Replacement for 2D Toolkit (tk2d): a 9-sliced sprite sized by dimensions (pixels) around its anchor.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dSlicedSprite : tk2dBaseSprite
{
    [SerializeField]
    private Vector2 _dimensions = new Vector2(50f, 50f);
    [SerializeField]
    private Anchor _anchor = Anchor.LowerLeft;

    public Vector2 dimensions
    {
        get { return _dimensions; }
        set { _dimensions = value; }
    }

    public Anchor anchor
    {
        get { return _anchor; }
        set { _anchor = value; }
    }

    public override Bounds GetBounds()
    {
        Vector2 texel = CurrentSprite.texelSize;
        var size = new Vector2(_dimensions.x * texel.x * _scale.x, _dimensions.y * texel.y * _scale.y);
        return new Bounds(AnchoredCenter(_anchor.ToString(), size), Abs(size));
    }
}
