/*
 * Wraps one NMEA 0183 sentence held as raw bytes in a fixed buffer, together with its ASCII text.
 * Validate checks a minimum length and the XOR checksum, whose value is carried as two hex
 * characters at the end of the data. CreateFrom optionally validates and then loads the bytes into
 * one shared static instance, so every successful call returns the same object with its previous
 * contents replaced.
 */
using System;
using System.Text;

namespace Aid.Rtcm
{
    /// <summary>
    /// Represents the NMEA 0183 message
    /// </summary>
    public class Nmea0183Message : IBinaryMessage
    {
        #region Constants

        public const int MessageHeaderSize = 6;

        public const int ChecksumSize = 2;

        public const int MaxMessageSize = 1024;

        /// <summary>
        /// RawData 最小サイズ.
        /// <para>＄??***</para>
        /// <para>＄ヘッダ4バイトと改行マーク2バイトから</para>
        /// </summary>
        public const int MinRawDataLength = 8;

        /// <summary>
        /// <para>MaxMessageSize + 8バイト</para>
        /// </summary>
        public const int RawDataSize = MaxMessageSize + 8;

        #endregion

        #region Public Properties

        /// <summary>
        /// Number of valid bytes at the start of BinaryData; the rest of the buffer may hold stale
        /// data.
        /// </summary>
        public ushort RawDataLength { get; private set; }

        public string Message { get; set; }

        public byte[] BinaryData { get; } = new byte[RawDataSize];

        #endregion

        #region Protecteds

        protected Nmea0183Message()
        {
        }

        protected Nmea0183Message(byte[] rawData, int startIndex, int rawDataLength)
        {
            OverwriteWith(rawData, startIndex, rawDataLength);
        }

        /// <summary>
        /// <para>オフセット 0 からデータを上書きする.</para>
        /// </summary>
        public void OverwriteWith(byte[] rawData, int startIndex, int rawDataLength)
        {
            // Only the upper bound is checked; a startIndex plus length that runs past rawData
            // fails during the copy.
            if (RawDataSize < rawDataLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            for (int i = 0; i < rawDataLength; i++)
            {
                BinaryData[i] = rawData[startIndex + i];
            }
            // The cast to ushort cannot truncate because RawDataSize (1032) has already bounded
            // the length.
            RawDataLength = (ushort)rawDataLength;

            // Message is rebuilt from the copied bytes on every overwrite, so it always reflects
            // the current RawDataLength.
            Message = Encoding.ASCII.GetString(BinaryData, 0, RawDataLength);
        }

        /// <summary>
        /// 16進数文字から10進数を取得する.
        /// 無効な値(16進数文字以外)の場合は、-1を返す。
        /// </summary>
        public static sbyte GetAsciiHex2Dec(byte c)
        {
            // Bytes outside 48..102 return -1 without indexing the table, which keeps the index
            // within the table.
            if (48 <= c && c <= 102)
            {
                return AsciiHex2DecTable[c - 48];
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns null when validation is requested and fails; otherwise it returns Singleton,
        /// whose contents the next successful call will overwrite.
        /// </summary>
        public static Nmea0183Message CreateFrom(byte[] rawData, int startIndex, int rawDataLength, bool validate)
        {
            if (RawDataSize < rawDataLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (validate && !Validate(rawData, startIndex, rawDataLength))
            {
                return null;
            }
            Singleton.OverwriteWith(rawData, startIndex, rawDataLength);
            return Singleton;
        }

        /// <summary>
        /// XORs every byte except the first and the last three, then compares the result with the
        /// trailing two characters.
        /// </summary>
        public static bool Validate(byte[] rawData, int startIndex, int rawDataLength)
        {
            //最小サイズ
            if (rawDataLength < MinRawDataLength)
            {
                return false;
            }

            //checkSum
            byte checkSum = 0;
            // For a length of 8 this XORs the bytes at offsets 1 to 4.
            for (int i = 1; i < rawDataLength - 3; i++)
            {
                byte currentData = rawData[startIndex + i];
                checkSum ^= currentData;
            }

            //２バイトの16進数文字を10進数値の１バイトに変換する。
            sbyte value1 = GetAsciiHex2Dec(rawData[startIndex + rawDataLength - 2]);
            sbyte value2 = GetAsciiHex2Dec(rawData[startIndex + rawDataLength - 1]);

            //計算結果による$XXの値チェック
            if (0 <= value1 && 0 <= value2)
            {
                // The first character supplies the high nibble: values 4 and 7 give 0x47.
                byte recvCheckSum = (byte)((((byte)value1) << 4) | (byte)value2);
                if (checkSum != recvCheckSum) return false;
            }

            //$XXチェックサム値と文字列チェックサム値チェック
            if ((value1 < 0 || value2 < 0) && checkSum != rawData[startIndex + rawDataLength - 2])
            {
                // Reached when a character is not a hex digit and the computed checksum differs
                // from the raw byte at length-2; if that byte matches, validation passes.
                return false;
            }

            return true;
        }

        #endregion

        #region Privates

        /// <summary>
        /// '0'～'f'のASCIIコードから10進数(0～15)を得る為のフレックスアレイ.
        /// 無効値は-1
        /// </summary>
        static private sbyte[] AsciiHex2DecTable = new sbyte[]{
            0, 1, 2, 3, 4, 5, 6, 7, 8, 9, -1, -1, -1, -1, -1, -1,  /* '0'～'9' */
            -1, 10, 11, 12, 13, 14, 15, -1, -1, -1, -1, -1, -1, -1, -1, -1,  /* 'Ａ'～'Ｆ' */
            -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
            -1, 10, 11, 12, 13, 14, 15, -1, -1, -1, -1, -1, -1, -1, -1, -1,  /* 'ａ'～'ｆ' */
        };

        /// <summary>
        /// The one instance handed out by CreateFrom; it is not reentrant across concurrent
        /// callers.
        /// </summary>
        public static Nmea0183Message Singleton { get; } = new Nmea0183Message();

        #endregion
    }  //class Nmea0183Message
}  //namespace
