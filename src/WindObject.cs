/// <summary>
/// Base class for negative objects with wind.
/// </summary>
public abstract class WindObject : NegativeObject
{
    #region Fields

    public Wind Wind;

    #endregion

    #region NegativeObjects overrides

    /// <summary>
    /// Reset also restores and reactivates the Wind child, which may have been disabled or faded.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        this.Wind.Reset();
        this.Wind.gameObject.SetActive(true);
    }

    protected override void OnCollideWithPlayer()
    {
        base.OnCollideWithPlayer();

        // A hit on the player starts the wind's fade instead of hiding it at once.
        this.Wind.Disable(false);
    }

    #endregion
}
