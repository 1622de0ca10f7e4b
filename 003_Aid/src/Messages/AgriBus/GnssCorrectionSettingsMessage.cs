/*
 * Encodes and decodes NTRIP correction-service settings in a 168-byte payload. Byte 0 holds the
 * data source, byte 1 a flag byte (bit 0 SendGga, bit 7 EGCast) and byte 2 the server flags.
 * Fixed-width, zero-padded ASCII fields follow for host (bytes 6..85), port (86..87,
 * little-endian), path (88..127), user name (128..147) and password (148..167). UpdateBinaryData
 * writes every field and then runs UpdateCrc24, and UpdateFromBinaryData reads them back with
 * whitespace and padding trimmed. Bytes 3..5 are neither written nor read here.
 */
using System.Text;
using Aid.AgriBusNavi;

namespace Aid.Messages.AgriBus
{

    public class GnssCorrectionSettingsMessage : AgriBusMessage
    {

        [Flags]
        private enum ServerFlagsEnum : byte
        {
            UbxRawUpload = 1  // Upload the UBX raw stream to the caster (told caster it is an ArgusBox in the GGA)
        }


        public const int HostLength = 80;
        public const int PortLength = sizeof(ushort);
        public const int PathLength = 40;
        public const int UserNameLength = 20;
        public const int PasswordLength = 20;

        const int HostStartIndex = 6;
        const int PortStartIndex = HostStartIndex + HostLength;
        const int PathStartIndex = PortStartIndex + PortLength;
        const int UserNameStartIndex = PathStartIndex + PathLength;
        const int PasswordStartIndex = UserNameStartIndex + UserNameLength;


        public const int GnssCorrectionServiceSettingsValueMessagePayloadLength = PasswordStartIndex + PasswordLength;

        #region Variables
        /// <summary>
        /// Holds the server flag byte, in which only bit 0 has a name. UpdateFromBinaryData copies
        /// the whole byte, so unnamed bits survive a read followed by a write.
        /// </summary>
        private ServerFlagsEnum _ServerFlags = 0;

        private Span<byte> HostBinary => Payload.Slice(HostStartIndex, HostLength);

        private Span<byte> PathBinary => Payload.Slice(PathStartIndex, PathLength);

        private Span<byte> UserNameBinary => Payload.Slice(UserNameStartIndex, UserNameLength);

        private Span<byte> PasswordBinary => Payload.Slice(PasswordStartIndex, PasswordLength);

        /// <summary>
        /// Used after Trim(). NUL is not whitespace for Trim, so these remove the trailing NUL
        /// padding and any spaces before it.
        /// </summary>
        private char[] TrimChars { get; } = ['\0', ' '];

        // Public properties
        public GnssCorrectionDataSourceEnum DataSource { get; set; }

        public string? Host { get; set; }

        public string? Path { get; set; }

        public string? UserName { get; set; }

        public string? Password { get; set; }

        public ushort Port { get; set; }

        public bool SendGga { get; set; }

        public bool EGCast { get; set; }

        /// <summary>
        /// Upload the UBX stream to the given caster away
        /// </summary>
        public bool IsUploadUbxRawToCaster
        {
            get => _ServerFlags.HasFlag(ServerFlagsEnum.UbxRawUpload);

            set
            {
                // Sets or clears only bit 0, leaving the other bits of _ServerFlags as they were.
                if (value == true)
                { _ServerFlags |= ServerFlagsEnum.UbxRawUpload; }
                else
                { _ServerFlags &= ~ServerFlagsEnum.UbxRawUpload; }
            }
        }
        #endregion

        #region Constructors

        public GnssCorrectionSettingsMessage()
            : base(GnssCorrectionServiceSettingsValueMessagePayloadLength)
        {
        }

        public GnssCorrectionSettingsMessage(MessageFunctionEnum function)
            : this(function, AddressEnum.NtripSettings, AddressEnum.App)
        {
        }

        public GnssCorrectionSettingsMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
            : base(GnssCorrectionServiceSettingsValueMessagePayloadLength, MessageTypeEnum.GnssCorrectionServiceSettings, messageFunction, dstAddress, srcAddress)
        {
        }
        #endregion


        #region Public methods
        public override void UpdateBinaryData()
        {
            base.UpdateBinaryData();

            Payload[0] = (byte)DataSource;
            // For example, SendGga true and EGCast true give 1 | 128 = 129.
            Payload[1] = (byte)((SendGga ? 1 : 0) | (EGCast ? 128 : 0));
            Payload[2] = (byte)_ServerFlags;
            Payload[PortStartIndex] = (byte)((Port >> 0) & 0xff);
            Payload[PortStartIndex + 1] = (byte)((Port >> 8) & 0xff);

            WriteStringData(Host, HostBinary);

            WriteStringData(Path, PathBinary);

            WriteStringData(UserName, UserNameBinary);

            WriteStringData(Password, PasswordBinary);

            UpdateCrc24();
        }

        /// <summary>
        /// fills the entire buffer with 0x00 and puts up to buffer.Length - 1 bytes of string s in the buffer
        /// </summary>
        /// <param name="s"></param>
        /// <param name="buffer"></param>
        private void WriteStringData(string? s, Span<byte> buffer)
        {
            // Clearing first means a shorter string never leaves behind bytes of a longer earlier
            // one.
            buffer.Fill(0);

            if (!string.IsNullOrEmpty(s))
            {
                var t = s.Trim().TrimEnd(TrimChars);
                // A string must fit with at least one NUL left over. A 20-character password does
                // not fit the 20-byte field and is not written, so the field stays all zeros and
                // reads back empty. ASCII turns each non-ASCII character into '?', one byte per
                // character, so this length check matches the byte count.
                if (t.Length < buffer.Length)
                {
                    var bytes = Encoding.ASCII.GetBytes(t);

                    bytes.CopyTo(buffer);
                }
            }
        }


        public override void UpdateFromBinaryData()
        {
            base.UpdateFromBinaryData();

            try
            {
                // SendGga (bit 0) and EGCast (bit 7) are read back from byte 1.
                DataSource = (GnssCorrectionDataSourceEnum)Payload[0];
                SendGga = (Payload[1] & 1) != 0;
                EGCast = (Payload[1] & 128) != 0;
                _ServerFlags = (ServerFlagsEnum)Payload[2];
                Port = (ushort)(Payload[PortStartIndex + 0] | (Payload[PortStartIndex + 1] << 8));
                // GetString covers the whole field. Trim removes leading whitespace and TrimEnd
                // removes the trailing NULs and spaces, so "host" followed by 76 NULs reads back
                // as "host". NULs inside the text stay.
                Host = Encoding.ASCII.GetString(HostBinary).Trim().TrimEnd(TrimChars);
                Path = Encoding.ASCII.GetString(PathBinary).Trim().TrimEnd(TrimChars);
                UserName = Encoding.ASCII.GetString(UserNameBinary).Trim().TrimEnd(TrimChars);
                Password = Encoding.ASCII.GetString(PasswordBinary).Trim().TrimEnd(TrimChars);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Overwrites all data fields with the given GnssCorrectionSettings message object
        /// </summary>
        /// <param name="msg"></param>
        /// <exception cref="ArgumentException"></exception>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Only the length is checked, so a message of any type with a 168-byte payload is
            // accepted.
            if (msg.PayloadLength != GnssCorrectionServiceSettingsValueMessagePayloadLength)
            {
                throw new ArgumentException();
            }

            base.OverWriteWith(msg);

            UpdateFromBinaryData();
        }

        #endregion Public methods

    }
}
