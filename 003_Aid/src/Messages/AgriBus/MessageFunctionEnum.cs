namespace Aid.Messages.AgriBus
{
    public enum MessageFunctionEnum : int
    {
        #region メッセージ内容

        /// <summary>
        /// Values 0 to 4 name what kind of message it is, alongside the message type.
        /// </summary>
        Request = 0,
        Value = 1,
        Command = 2,

        /// <summary>
        /// Acknowledgement
        /// </summary>
        Ack = 3,

        /// <summary>
        /// Negative Acknowledgement
        /// </summary>
        Nack = 4,

        // Names the settings app uses.
        MESSAGE = Value,
        COMMAND = Command,
        ACK = Ack,

        #endregion
    }
}
