namespace Dordetec.Abot.Focuser.Windows.Modern
{
    /// <summary>
    /// There are only two members; default(StepDirection) is Up, the first.
    /// </summary>
    public enum StepDirection
    {
        Up,
        Down
    }
}
