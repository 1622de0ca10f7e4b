/*
 * Wraps one binary u-blox frame in a fixed buffer. Validate requires a minimum length, an accepted
 * class byte at offset 2, a total length that agrees with the little-endian payload length at
 * offsets 4 and 5, and a matching two-byte running checksum. CreateFrom optionally validates and
 * then copies the frame into one shared static instance, so each successful call replaces the
 * contents the previous call returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Aid.Rtcm
{
    /// <summary>
    /// uBloxの独自メッセージ形式
    /// </summary>
    public class UbloxMessage : IBinaryMessage
    {
        #region Constants

        public const int MessageHeaderSize = 6;

        public const int ChecksumSize = 2;

        public const int MaxMessageSize = 4096;

        /// <summary>
        /// RawData 最小サイズ.
        /// </summary>
        public const int MinRawDataLength = 8;

        /// <summary>
        /// <para>最大メッセージサイズ+ヘッダ6バイト</para>
        /// <para>+チェックサム2バイトで 4104バイト</para>
        /// </summary>
        public const int RawDataSize = 4096 + 6 + 2;

        #endregion

        #region Public Properties

        /// <summary>
        /// Count of valid bytes in BinaryData; bytes beyond it are left over from earlier frames.
        /// </summary>
        public ushort RawDataLength { get; private set; }

        public byte[] BinaryData { get; } = new byte[RawDataSize];

        #endregion

        #region Protecteds

        protected UbloxMessage()
        {
        }

        protected UbloxMessage(byte[] rawData, int startIndex, int rawDataLength)
        {
            OverwriteWith(rawData, startIndex, rawDataLength);
        }

        /// <summary>
        /// <para>offset 0 からデータを上書きする.</para>
        /// </summary>
        public void OverwriteWith(byte[] rawData, int startIndex, int rawDataLength)
        {
            // Only the upper bound is checked; the cast below cannot truncate since the length is
            // at most 4104.
            if (RawDataSize < rawDataLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            for (int i = 0; i < rawDataLength; i++)
            {
                BinaryData[i] = rawData[startIndex + i];
            }
            RawDataLength = (ushort)rawDataLength;
        }

        /// <summary>
        /// Returns null when validation is requested and fails; otherwise it returns Singleton,
        /// overwritten in place.
        /// </summary>
        public static UbloxMessage CreateFrom(byte[] rawData, int startIndex, int rawDataLength, bool validate)
        {
            if (RawDataSize < rawDataLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (validate && !Validate(rawData, startIndex, rawDataLength))
            {
                return null;
            }
            // Copying into the shared buffer means callers must read or copy the frame before the
            // next CreateFrom call.
            Singleton.OverwriteWith(rawData, startIndex, rawDataLength);
            return Singleton;
        }

        public static bool Validate(byte[] rawData, int startIndex, int rawDataLength)
        {
            //最小サイズ
            if (rawDataLength < MinRawDataLength)
            {
                return false;
            }

            // クラス番号取得して有効な番号かチェック
            if (!IsValidClass(rawData[startIndex + 2]))
            {
                // The class byte must be one of the listed values.
                return false;
            }

            // メッセージ中のペイロード長取得
            int payloadLn = rawData[startIndex + 4] | (rawData[startIndex + 5] << 8);

            //データ全長からヘッダ６バイト、メッセージ長、checksum(2バイト)の長さが等しいかチェック
            if (MessageHeaderSize + payloadLn + ChecksumSize != rawDataLength)
            {
                // A payload length of 4 requires exactly 6 + 4 + 2 = 12 bytes; trailing or missing
                // bytes are rejected.
                return false;
            }

            // checksum計算
            byte ckA = 0, ckB = 0;
            // Covers the bytes from offset 2 up to just before the checksum; byte addition wraps
            // modulo 256, e.g. data 1, 2 gives ckA 1 then 3 and ckB 1 then 4.
            for (int i = 2; i < rawDataLength - 2; i += 1)
            {
                byte d = rawData[startIndex + i];
                ckA += d;
                ckB += ckA;
            }
            if (ckA == rawData[startIndex + rawDataLength - 2] && ckB == rawData[startIndex + rawDataLength - 1])
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The byte argument widens to ushort, so lookups match the list entries by numeric value.
        /// </summary>
        public static bool IsValidClass(ushort classId)
        {
            return MessageClassList.Contains(classId);
        }

        #endregion

        #region Privates

        //ublox バイナリメッセージクラスの有効な値
        private static List<ushort> MessageClassList = new List<ushort>(){
            0x01, 0x02, 0x04, 0x05, 0x06, 0x09, 0x0a, 0x0b, 0x0d, 0x10, 0x13, 0x21, 0x27, 0x28, 0xf0, 0xf5
        };

        /// <summary>
        /// Shared instance reused by every CreateFrom call.
        /// </summary>
        public static UbloxMessage Singleton { get; } = new UbloxMessage();

        #endregion
    }  //class UbloxMessage
}  //namespace
