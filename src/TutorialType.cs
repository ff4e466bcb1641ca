// TutorialWindow.Items is indexed by this order.
public enum TutorialType
{
    Basic,
    Dash,
    Combo,
    Task,
    Health
}
