namespace Aid.AgriBusGTools
{
    /// <summary>
    /// A failed firmware update: the service's error code (EspUpdateErrorCode or NxpUpdateErrorCode).
    /// </summary>
    public class UpdateErrorEventArgs : EventArgs
    {
        public UpdateErrorEventArgs(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
