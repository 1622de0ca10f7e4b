namespace Aid.Messages.AgriBus
{
    /// <summary>
    /// 車両速度の進行方向
    /// </summary>
    public enum AutoDriveDirectionEnum : int
    {
        /// <summary>
        /// 停止
        /// </summary>
        Neutral,

        /// <summary>
        /// 前進
        /// </summary>
        Forward,

        /// <summary>
        /// 後進
        /// </summary>
        Backward,

        /// <summary>
        /// Values 3 to 5 are unassigned; 6 and 7 are the top codes of a three-bit field.
        /// </summary>
        ErrorIndication = 6,
        NotAvailable = 7,
    }
}
