namespace Aid.AgriBusConnect
{
    /// <summary>
    /// Down: the phone has no network. Up: it has one. SignedIn: a sign-in has just succeeded.
    /// Connected: not reported (see ConnectSession).
    /// </summary>
    public enum NetworkStatusEnum
    {
        Down,
        Up,
        Connected,
        SignedIn,
    }
}
