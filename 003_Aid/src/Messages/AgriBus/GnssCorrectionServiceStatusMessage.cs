/*
 * Carries the NTRIP correction-service state as a single payload byte. UpdateBinaryData writes
 * Status into byte 0, runs the base step and then UpdateCrc24. UpdateFromBinaryData reads the byte
 * back. OverWriteWith checks only the 1-byte length before passing the message to
 * base.OverWriteWith and re-parsing.
 */
namespace Aid.Messages.AgriBus
{
    public class GnssCorrectionServiceStatusMessage : AgriBusMessage
    {
        #region Constants

        public enum NtripStatusEnum : byte
        {
            Disconnected = 0,                // offline
            Connected = 3,                   // connected and receiving correction data
            MountpointError = 4,             // casterServerReachable=True CasterAuthorized=True SourceTableUpdated=True ValidMountpoint=False
            Unauthorized = 5,                // casterServerReachable=True CasterAuthorized=False ValidMountpoint=?? SourceTableUpdated=??
            ConnectError = 6,                // casterServerReachable=False CasterAuthorized=?? ValidMountpoint=?? SourceTableUpdated=??

            // Names the settings app shows.
            NotUsed = Disconnected,
            /// <summary>
            /// These aliases share their values with the states above, so Working equals Connected
            /// and a switch cannot use both as case labels. InvalidPort, 7, is the only alias with
            /// a value of its own.
            /// </summary>
            Working = Connected,
            InvalidMountpoint = MountpointError,
            InvalidHost = ConnectError,
            InvalidPort = 7,
        }

        public const ushort NTRIPSTATE_MESSAGE_PAYLOAD_LENGTH = 1;

        #endregion

        #region Variables

        // Public properties
        public NtripStatusEnum Status { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Sets only the payload length; this constructor leaves the type and the addresses to the
        /// base.
        /// </summary>
        public GnssCorrectionServiceStatusMessage() : base(NTRIPSTATE_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        public GnssCorrectionServiceStatusMessage(AddressEnum dstAddress, AddressEnum srcAddress):
            base(NTRIPSTATE_MESSAGE_PAYLOAD_LENGTH, MessageTypeEnum.GnssCorrectionServiceStatus, MessageFunctionEnum.Value, dstAddress, srcAddress)
        {
        }

        #endregion

        #region Public methods

        public override void UpdateBinaryData()
        {
            // Payload byte 0 carries the current Status.
            Payload[0] = (byte)Status;

            base.UpdateBinaryData();
            UpdateCrc24();
        }

        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {
                // Casting a byte to the enum never throws, so values such as 1, 2 or 8 pass
                // through with no name. The catch covers only a failing payload read, which leaves
                // Status unchanged.
                Status = (NtripStatusEnum)Payload[0];
            }
            catch
            {
            }
        }

        /// <summary>
        /// Overwrites all data fields with the given GnssCorrectionServiceStatus message object
        /// </summary>
        /// <param name="msg"></param>
        /// <exception cref="ArgumentException"></exception>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            if (msg.PayloadLength != NTRIPSTATE_MESSAGE_PAYLOAD_LENGTH)
            {
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);

            UpdateFromBinaryData();
        }

        #endregion Public methods
    }
}
