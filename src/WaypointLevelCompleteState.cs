/*
 * Displays a non-interactive waypoint for a completed level. Reset creates a LevelItem child once,
 * Init hides the cord connector and stand, and Update makes the item's index label bob and
 * flicker. The label alternates between a lowered state (one unit down, alpha 0.8, held 0.14 s)
 * and the regular state (alpha 1, held 0.07 s). Radius is derived lazily from the item's height,
 * and Enable, Disable and Catch do nothing.
 */
using UnityEngine;
using System;


public class WaypointLevelCompleteState : Waypoint
{
    #region Pseudo-Constants

    private const float MovedDownTime = 0.14f;
    private const float RegularPosTime = 0.07f;
    private const float MovedDownAlpha = 0.8f;
    private const float RegularAlpha = 1f;
    private const int MoveDownPixels = 1;

    #endregion

    #region Static Pseudo-Readonly

    #endregion

    #region Vars

    [NonSerialized]
    public LevelItem Item;

    [NonSerialized]
    private int _radius;
    [NonSerialized]
    private float _animationTimer;
    [NonSerialized]
    private bool _isAnimationMovedDown;

    #endregion

    #region Properties

    public override WaypointStyle Style { get { return WaypointStyle.LevelCompleteState; } }

    public override bool IsCatchable { get { return false; } protected set {} }

    public override int CenterRadius { get { return 0; } }

    public override int Radius
    {
        get
        {
            // Computed on the first read and then cached, so Reset must have created Item before
            // then. Integer division applies, so a height of 81 gives 40.
            if (_radius == 0) { _radius = Item.Size.y / 2; }
            return _radius;
        }
        // Assigned values are ignored, and the radius always comes from the item.
        set {}
    }

    #endregion

    #region Behaviour Functions

    public override Vector2 GetConnectorPosition(bool forceRecalculation = false)
    {
        return (Vector2)transform.localPosition;
    }

    public override void Reset()
    {
        if (Item == null) // Instantiate item with index label
        {
            // Created only when missing, so later resets reuse the same item.
            Item = (LevelItem)Instantiate(LevelSelectWindow.Instance.LevelItemPrefab);
            Item.transform.parent = transform;
            Item.Init();
            // Shifts the item left by half its width and up by half its height, and 10 units
            // toward negative z.
            Item.transform.localPosition = new Vector3(-Item.Size.x / 2, Item.Size.y / 2, -10f);

            int baseLayer = gameObject.layer;
            // The true argument includes inactive children, so every descendant gets the
            // waypoint's layer.
            foreach (Transform tr in Item.GetComponentsInChildren<Transform>(true))
            {
                tr.gameObject.layer = baseLayer; // Necessary for correct camera rendering
            }
        }

        base.Reset();
    }

    void Update()
    {
        _animationTimer -= Time.deltaTime;

        // The timer starts at zero, so the first frame immediately moves the label down.
        if (_animationTimer <= 0f) // Perform an animation
        {
            float alpha;
            int positionOffset;
            if (_isAnimationMovedDown)
            {
                _animationTimer = RegularPosTime;
                alpha = RegularAlpha;
                positionOffset = MoveDownPixels;
            }
            else
            {
                _animationTimer = MovedDownTime;
                alpha = MovedDownAlpha;
                positionOffset = -MoveDownPixels;
            }
            _isAnimationMovedDown = !_isAnimationMovedDown;

            Vector3 v = Item.IndexLabel.transform.localPosition;
            // Offsets are applied relative to the current position, so each down step of -1 is
            // undone by the next up step of +1.
            v.y += positionOffset;
            Item.IndexLabel.transform.localPosition = v;
            Color c = Item.IndexLabel.color;
            c.a = alpha;
            Item.IndexLabel.color = c;
            Item.IndexLabel.Commit();
        }
    }

    public override bool Init()
    {
        if (!base.Init()) { return false; }

        // The connector and stand are hidden only after the base Init succeeds.
        CordConnector.gameObject.SetActive(false);
        Stand.gameObject.SetActive(false);
        return true;
    }

    public override bool Disable(bool immediate)
    {
        return false;
    }

    public override void Enable(bool immediate)
    {}

    public override void Catch(Vector2 directionFromPlayer)
    {}

    #endregion
}
