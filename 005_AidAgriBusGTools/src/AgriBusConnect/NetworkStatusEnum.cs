namespace Aid.AgriBusConnect
{
    /// <summary>
    /// Down: the phone has no network. Up: it has one. Connected: the account service answers.
    /// SignedIn: signed in to it.
    /// </summary>
    public enum NetworkStatusEnum
    {
        Down,
        Up,
        Connected,
        SignedIn,
    }
}
