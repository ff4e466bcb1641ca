// Replacement for 2D Toolkit (tk2d): base of sprites (project change: derives from CachedSortedBehaviour); holds sprite, colour and scale and reports bounds.
using UnityEngine;

public abstract class tk2dBaseSprite : CachedSortedBehaviour
{
    public enum Anchor
    {
        LowerLeft, LowerCenter, LowerRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        UpperLeft, UpperCenter, UpperRight
    }

    [SerializeField]
    protected tk2dSpriteCollectionData collection;
    [SerializeField]
    protected int _spriteId;
    [SerializeField]
    protected Color _color = Color.white;
    [SerializeField]
    protected Vector3 _scale = Vector3.one;

    public tk2dSpriteCollectionData Collection
    {
        get { return collection; }
        set
        {
            collection = value;
            spriteId = _spriteId;
        }
    }

    public int spriteId
    {
        get { return _spriteId; }
        set { _spriteId = collection == null ? value : Mathf.Clamp(value, 0, collection.spriteDefinitions.Length - 1); }
    }

    public tk2dSpriteDefinition CurrentSprite
    {
        get { return collection.spriteDefinitions[_spriteId]; }
    }

    /// <summary>
    /// Here the color and scale setters only store the value. In 2D Toolkit they also refresh the
    /// sprite's mesh colours or geometry, but this stub builds no mesh.
    /// </summary>
    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; }
    }

    public int GetSpriteIdByName(string name)
    {
        return collection.GetSpriteIdByName(name);
    }

    public void SetSprite(int newSpriteId)
    {
        spriteId = newSpriteId;
    }

    public bool SetSprite(string spriteName)
    {
        return SetSprite(collection, spriteName);
    }

    public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
    {
        int id = newCollection.GetSpriteIdByName(spriteName);
        if (id < 0)
        {
            Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
            return false;
        }

        collection = newCollection;
        spriteId = id;
        return true;
    }

    // Local bounds of the current sprite with the sprite's scale applied.
    public virtual Bounds GetBounds()
    {
        Vector3[] b = CurrentSprite.boundsData;
        return new Bounds(Vector3.Scale(b[0], _scale), Abs(Vector3.Scale(b[1], _scale)));
    }

    internal static Vector3 Abs(Vector3 v)
    {
        return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
    }

    // Centre of a box of the given size relative to its anchor point; works for Anchor and TextAnchor names.
    internal static Vector3 AnchoredCenter(string anchorName, Vector2 size)
    {
        float x = anchorName.EndsWith("Left") ? 0.5f : anchorName.EndsWith("Right") ? -0.5f : 0f;
        float y = anchorName.StartsWith("Lower") ? 0.5f : anchorName.StartsWith("Upper") ? -0.5f : 0f;
        return new Vector3(x * size.x, y * size.y, 0f);
    }
}
