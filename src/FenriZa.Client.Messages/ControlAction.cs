namespace FenriZa.Client.Messages
{
    /// <summary>
    /// None is 0, so an unset ControlAction reads as None.
    /// </summary>
    public enum ControlAction
    {
        None = 0,
        Confirm = 1,
        Refresh = 2,
        Exit = 3
    }
}
