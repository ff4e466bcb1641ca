/*
 * Places its object's XY position against a reference rectangle. That rectangle is a container
 * sprite's bounds, or else a text label's estimated bounds, or else the UI camera's size at the
 * camera's position. GetPosition starts from the rectangle's lower-left corner and moves to the
 * chosen anchor point. It then adds Offsets as fractions of the rectangle size, can shift the
 * point so that a chosen point of the object's own sprite lands there, and can round the result to
 * whole numbers. UpdateAnchor writes the result and can repeat this for descendant anchors; it
 * runs in OnEnable and, through ExecuteInEditMode, in the editor as well.
 */
using System;
using UnityEngine;



[ExecuteInEditMode]
public class UIStaticAnchor : CachedBehaviour
{
	/// <summary>
	/// Container to determine.
	/// </summary>
	public tk2dBaseSprite Container;
	/// <summary>
	/// Used only when Container is null: the estimated bounds of its current text become the
	/// reference rectangle.
	/// </summary>
	public tk2dTextMesh ContainerLabel;
	/// <summary>
	/// Anchor.
	/// </summary>
	public tk2dBaseSprite.Anchor Anchor = tk2dBaseSprite.Anchor.MiddleCenter;
	/// <summary>
	/// The anchor replacement.
	/// </summary>
	public tk2dBaseSprite.Anchor SpriteAnchorReplacement = tk2dBaseSprite.Anchor.MiddleCenter;
	/// <summary>
	/// Relative offset.
	/// </summary>
	public Vector2 Offsets = Vector2.zero;

	/// <summary>
	/// The force integer position.
	/// </summary>
	public bool ForceIntPosition = true;
	/// <summary>
	/// The replace sprite anchor.
	/// </summary>
	public bool ReplaceSpriteAnchor = false;
	/// <summary>
	/// The validate container.
	/// </summary>
	public bool ValidateContainer = true;



	protected void Start()
	{
	}
	protected void OnEnable()
	{
		// The object is enabled at this point, so passing forced false still passes the enabled
		// check.
		UpdateAnchor(true, false);
	}
	/// <summary>
	/// Updates the anchor.
	/// </summary>
	/// <param name="updateChildren">If set to <c>true</c> update children.</param>
	public void UpdateAnchor(bool updateChildren, bool forced = true)
	{
		// A disabled anchor is skipped only when forced is false; the default true always updates.
		if (!enabled && !forced)
		{
			return;
		}



		Vector2 position = GetPosition();
		Vector2 currentPosition = transform.position;
		// The transform is written only when the position has changed. ReplaceXY is used because Z
		// holds window depth.
		if (position != currentPosition)
		{
			transform.ReplaceXY(position);
		}



		if (updateChildren)
		{
			// The result also contains this component, so it is skipped. Deeper anchors are
			// reached here and again through their parent's recursion, so they can be updated more
			// than once.
			UIStaticAnchor[] children = GetComponentsInChildren<UIStaticAnchor>();
			foreach (UIStaticAnchor child in children)
			{
				if (child != this)
				{
					child.UpdateAnchor(true, forced);
				}
			}
		}
    }
    /// <summary>
    /// Every branch first reduces the reference to a lower-left corner plus a size; the anchor
    /// switches below all build on that corner.
    /// </summary>
    private Vector2 GetPosition()
    {
        Vector2 position;
        Vector2 size;

        if (this.Container != null)
        {
            Bounds b = this.Container.GetBounds();
            size = b.size;
            // The local bounds offset (center minus extents) added to the sprite's position gives
            // its lower-left corner.
            position = this.Container.transform.position + b.center - b.extents;
        }
        else if (this.ContainerLabel != null)
        {
            size = this.ContainerLabel.GetEstimatedMeshBoundsForString(this.ContainerLabel.text).size;
            // Absolute values are taken so that a negative estimated size cannot flip the offsets
            // below.
            size.x = Math.Abs(size.x);
            size.y = Math.Abs(size.y);
            position = this.ContainerLabel.transform.position;

            // Converts the label's anchored position to its lower-left corner. Example: a
            // MiddleCenter label at (100,50) with size (40,20) gives (80,40).
            switch (this.ContainerLabel.anchor)
            {
                case TextAnchor.UpperCenter:
                case TextAnchor.MiddleCenter:
                case TextAnchor.LowerCenter:
                    position.x -= size.x / 2.0f;
                    break;
                case TextAnchor.UpperRight:
                case TextAnchor.MiddleRight:
                case TextAnchor.LowerRight:
                    position.x -= size.x;
                    break;
            }
            switch (this.ContainerLabel.anchor)
            {
                case TextAnchor.LowerLeft:
                case TextAnchor.LowerCenter:
                case TextAnchor.LowerRight:
                    break;
                case TextAnchor.MiddleLeft:
                case TextAnchor.MiddleCenter:
                case TextAnchor.MiddleRight:
                    position.y -= size.y / 2.0f;
                    break;
                case TextAnchor.UpperLeft:
                case TextAnchor.UpperCenter:
                case TextAnchor.UpperRight:
                    position.y -= size.y;
                    break;
            }
        }
        else
        {
            size = new Vector2(UICamera.Width, UICamera.Height);
            position = UICamera.Instance.transform.position;
        }



        // Moves from the corner to the anchor point. From (80,40) with size (40,20), UpperRight
        // gives (120,60) and MiddleCenter gives (100,50).
        switch (this.Anchor)
        {
            case tk2dBaseSprite.Anchor.UpperLeft:
            case tk2dBaseSprite.Anchor.MiddleLeft:
            case tk2dBaseSprite.Anchor.LowerLeft:
                break;
            case tk2dBaseSprite.Anchor.UpperCenter:
            case tk2dBaseSprite.Anchor.MiddleCenter:
            case tk2dBaseSprite.Anchor.LowerCenter:
                position.x += size.x / 2.0f;
                break;
            case tk2dBaseSprite.Anchor.UpperRight:
            case tk2dBaseSprite.Anchor.MiddleRight:
            case tk2dBaseSprite.Anchor.LowerRight:
                position.x += size.x;
                break;
        }
        switch (this.Anchor)
        {
            case tk2dBaseSprite.Anchor.LowerLeft:
            case tk2dBaseSprite.Anchor.LowerCenter:
            case tk2dBaseSprite.Anchor.LowerRight:
                break;
            case tk2dBaseSprite.Anchor.MiddleLeft:
            case tk2dBaseSprite.Anchor.MiddleCenter:
            case tk2dBaseSprite.Anchor.MiddleRight:
                position.y += size.y / 2.0f;
                break;
            case tk2dBaseSprite.Anchor.UpperLeft:
            case tk2dBaseSprite.Anchor.UpperCenter:
            case tk2dBaseSprite.Anchor.UpperRight:
                position.y += size.y;
                break;
        }

        // Offsets are fractions of the rectangle size, so 0.1 across a width of 40 moves the point
        // 4 units.
        if (this.Offsets != Vector2.zero)
        {
            position.x += this.Offsets.x * size.x;
            position.y += this.Offsets.y * size.y;
        }

        // The object's own sprite is lined up so that its SpriteAnchorReplacement point, rather
        // than its pivot, sits on the computed point. The sprite's local corner offset is removed
        // first. From here on, size means the sprite's own size.
        if (this.ReplaceSpriteAnchor)
        {
            tk2dBaseSprite sprite = this.GetComponent<tk2dBaseSprite>();
            if (sprite != null)
            {
                Bounds b = sprite.GetBounds();
                size = b.size;
                position -= (Vector2)(b.center - b.extents);

                switch (this.SpriteAnchorReplacement)
                {
                    case tk2dBaseSprite.Anchor.UpperLeft:
                    case tk2dBaseSprite.Anchor.MiddleLeft:
                    case tk2dBaseSprite.Anchor.LowerLeft:
                        break;
                    case tk2dBaseSprite.Anchor.UpperCenter:
                    case tk2dBaseSprite.Anchor.MiddleCenter:
                    case tk2dBaseSprite.Anchor.LowerCenter:
                        position.x -= size.x / 2.0f;
                        break;
                    case tk2dBaseSprite.Anchor.UpperRight:
                    case tk2dBaseSprite.Anchor.MiddleRight:
                    case tk2dBaseSprite.Anchor.LowerRight:
                        position.x -= size.x;
                        break;
                }
                switch (this.SpriteAnchorReplacement)
                {
                    case tk2dBaseSprite.Anchor.LowerLeft:
                    case tk2dBaseSprite.Anchor.LowerCenter:
                    case tk2dBaseSprite.Anchor.LowerRight:
                        break;
                    case tk2dBaseSprite.Anchor.MiddleLeft:
                    case tk2dBaseSprite.Anchor.MiddleCenter:
                    case tk2dBaseSprite.Anchor.MiddleRight:
                        position.y -= size.y / 2.0f;
                        break;
                    case tk2dBaseSprite.Anchor.UpperLeft:
                    case tk2dBaseSprite.Anchor.UpperCenter:
                    case tk2dBaseSprite.Anchor.UpperRight:
                        position.y -= size.y;
                        break;
                }
            }
            else
            {
                Debug.LogWarning("No sprite found to replace anchor");
            }
        }

        if (this.ForceIntPosition)
        {
            // Converts through Vector2Int so the final position has whole-number coordinates.
            position = (Vector2Int)position;
        }

        return position;
    }
}
