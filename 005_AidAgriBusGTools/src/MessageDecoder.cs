/*
 * Splits a raw serial byte stream into messages. AppendByteArray copies incoming bytes into a ring
 * buffer, and GetNextMessage drains it one byte at a time through a state machine keyed on each
 * frame's first byte, gathering the frame in RawData. A frame starting with '$' is checked as an
 * NMEA sentence with an XOR checksum and wrapped by Nmea0183Message.CreateFrom. A frame starting
 * with AGRIBUS_MESSAGE_PREAMBLE is sized from its two length bytes and handed to
 * AgriBusMessage.CreateFrom. The cursors and state persist between calls, so a frame may arrive
 * across several appends.
 */
using Aid.Rtcm;

using System;

namespace Aid.AgriBusGTools
{
	/// <summary>
	/// コンバータクラス実装
	/// </summary>
	public class MessageDecoder
	{
		/// <summary>
		/// 受信したバイト列が何であるか。
		/// </summary>
		public enum ResultStatusEnum
		{
			NoMessage,
			AgriBusMessageReceived,
			AgriBusMessageValidationError,
			AgriBusMessageOverflowError,
			RtcmMessageReceived,
			RtcmMessageSizeError,
			RtcmMessageValidationError,
			RtcmMessageOverflowError,
			UbloxMessageReceived,
			UbloxMessagePreambleError,
			UbloxMessageClassError,
			UbloxMessagePayloadSizeError,
			UbloxMessageChecksumError,
			UbloxMessageOverflowError,
			NmeaMessageReceived,
			NmeaMessageError,
		}


		/// <summary>
		/// AgriBusMessageのプリアンブルバイト。
		/// </summary>
		public const byte AGRIBUS_MESSAGE_PREAMBLE = 0xad;

		/// <summary>
		/// Rtcmのプリアンブルバイト。
		/// </summary>
		public const byte RTCM_PREAMBLE = 0xd3;

		/// <summary>
		/// UbloxのBINプロトコルの第１プリアンブルバイト。
		/// </summary>
		public const byte UBLOX_PREAMBLE_1 = 0xb5;

		/// <summary>
		/// UbloxのBINプロトコルの第２プリアンブルバイト。
		/// </summary>
		public const byte UBLOX_PREAMBLE_2 = 0x62;

		/// <summary>
		/// Nmeaのプリアンブルバイト。
		/// </summary>
		public const byte NMEA_PREAMBLE = 0x24;

		/// <summary>
		/// Nmea0183メッセージのチェックサム区切りを示すバイト（'*'のバイト値）
		/// </summary>
		public const byte NMEA_CHECKSUM_DIVIDER = 0x2a;

		/// <summary>
		/// 本デコーダが管理する最大受信バイト数。
		/// </summary>
		public const int RAW_DATA_SIZE = 65546;

		/// <summary>
		/// メッセージデコーダを実現する受信バッファのサイズ（最大の受信メッセージサイズを持ち、FIFOとして使用可能なサイズ）
		/// </summary>
		public const int RECEIVE_BUFFER_SIZE = RAW_DATA_SIZE * 2;

		/// <summary>
		/// 受信メッセージの状態
		/// </summary>
		private enum ReceivingStatusEnum
		{
			WaitingPreamble,
			ReceivingAgriBusMessage,
			ReceivingRtcmMessage,
			ReceivingUbloxMessage,
			ReceivingNmeaMessage,
			ReceivingNmeaChecksum,
		}

		/// <summary>
		/// 最大的なNmeaメッセージの受信バイト数です。
		/// </summary>
		public const int MAX_NMEA_MESSAGE_LENGTH = 300;


		/// <summary>
		/// 受信バッファのWriteカーソル。
		/// receiveBuffer配列の最大値を超えたらゼロに戻る。
		/// </summary>
		private int WCursor { get; set; }

		/// <summary>
		/// 受信バッファのReadカーソル。
		/// receiveBuffer配列の最大値を超えたらゼロに戻る。
		/// </summary>
		private int RCursor { get; set; }

		/// <summary>
		/// 受信メッセージの状態
		/// </summary>
		private ReceivingStatusEnum ReceivingStatus { get; set; }


		/// <summary>
		/// 受信したデータのアトミック性を保てるように排反制御するための専用オブジェクト。
		/// </summary>
		private object BufferCursorSyncObject { get; } = new object();

		/// <summary>
		/// 受信したデータのアトミック性を保てるバッファ配列。
		/// </summary>
		private byte[] ReceiveBuffer { get; } = new byte[RECEIVE_BUFFER_SIZE];


		/// <summary>
		/// メッセージを受信しRawData配列に詰め込む際の現在のカーソルを示すインデックス番号を表現する変数。
		/// </summary>
		private int RawDataCursor { get; set; }


		/// <summary>
		/// decode結果として取得したデータ列。
		/// 次のAppendByteArrayが呼ばれるまで利用する必要が有ります。
		/// </summary>
		public byte[] RawData { get; } = new byte[RAW_DATA_SIZE];


		/// <summary>
		/// メッセージ長。
		/// </summary>
		private int MessageLength { get; set; }

		/// <summary>
		/// NMEAメッセージに対してチェックサム計算中の計算値。
		/// </summary>
		private byte NmeaChecksumCalced { get; set; }

		/// <summary>
		/// NMEAメッセージに付与されたチェックサム値。
		/// </summary>
		private byte NmeaChecksumInData { get; set; }

		/// <summary>
		/// NMEAメッセージに付与されたチェックサム値の解釈中を示すインデックス値。
		/// </summary>
		private int NmeaChecksumIndex { get; set; }


		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public MessageDecoder()
		{
			MessageLength = 0;
		}

		/// <summary>
		/// 受信したByteArrayを受信バッファに追加します。
		/// </summary>
		/// <param name="byteArray">受信したbyte[]。</param>
		public void AppendByteArray(byte[] byteArray)
		{
			AppendByteArray(byteArray, 0, byteArray.Length);
		}

		/// <summary>
		/// UART等の受信で得られた任意の長さのバイト列
		/// を添字で指定された範囲で追加します。
		/// </summary>
		/// <param name="bytes">受信したバイト配列。</param>
		/// <param name="start">受信したバイト配列の開始バイト。</param>
		/// <param name="length">受信したバイト配列のバイト数。</param>
		/// <exception cref="ArgumentOutOfRangeException">bytes.Length &lt; start + length の場合。</exception>
		public void AppendByteArray(byte[] bytes, int start, int length)
		{
			// Only the range is validated; bytes beyond the free ring space are dropped without
			// error.
			if (bytes.Length < start + length)
				throw new ArgumentOutOfRangeException();

			// 空き領域の計算
			int freeSpace = (RCursor - (WCursor + 1) + RECEIVE_BUFFER_SIZE) % RECEIVE_BUFFER_SIZE;

			// バッファの空き領域が受信したバイト列のサイズより少ない場合は
			// 受信したバイト列のサイズをバッファの空き領域に制限する。
			if (freeSpace < length)
				length = freeSpace;

			// 受信バッファへ受信したバイト列を1Byteずつ書き込み
			for (int i = 0; i < length; ++i)
			{
				// One slot is always left empty so that RCursor == WCursor means empty: with both
				// at 0, the free space is RECEIVE_BUFFER_SIZE - 1 = 131091 bytes.
				int index = (WCursor + i) % RECEIVE_BUFFER_SIZE;
				ReceiveBuffer[index] = bytes[start + i];
			}

			// 書き込んだバイト数分をWCursor値に反映しておく
			WCursor = (WCursor + length) % RECEIVE_BUFFER_SIZE;
		}

		/// <summary>
		/// メッセージのデコード開始
		/// </summary>
		/// <param name="result">メッセージのデコード結果。</param>
		/// <returns>メッセージのタイプ。</returns>
		public ResultStatusEnum GetNextMessage(out IBinaryMessage result)
		{
			// 戻り値はメッセージ未受信を示すNoMessageに初期化しておく
			ResultStatusEnum retVal = ResultStatusEnum.NoMessage;
			// The loop below runs until a message object is built or the buffer is empty, and the
			// status returned is the last one set before it stopped.
			result = null;

			// 受信結果が取得できるか、受信バッファが空になるまでループ
			do
			{
				// ソースBufferに受信結果が存在することを確認。
				int wCursorIndex = WCursor % RECEIVE_BUFFER_SIZE;
				if (RCursor == wCursorIndex)
					break; // 受信する内容がなかった

				// 送信元データ
				byte rdata = ReceiveBuffer[RCursor];

				// 現在値を1増加させる(リングバッファとして扱う)
				RCursor = (RCursor + 1) % RECEIVE_BUFFER_SIZE;

				//--------------------
				// 受信したデータの処理状態に応じて処理を切り替え
				switch (ReceivingStatus)
				{
					//============================================================
					// プリアンブル待ちの場合の処理

						//--------------------
					case ReceivingStatusEnum.WaitingPreamble:
						// Every new frame restarts at RawData[0], and the first byte is stored
						// even when it is no preamble; such a byte is simply overwritten by the
						// next one.
						RawDataCursor = 0;

						RawData[RawDataCursor++] = rdata;
						if (rdata == NMEA_PREAMBLE)
						{
							// $をプリアンブルとして受けとった場合はNmeaMessage
							ReceivingStatus = ReceivingStatusEnum.ReceivingNmeaMessage;
							// The '$' itself is not part of the NMEA checksum, so the XOR starts
							// from zero with the next character.
							NmeaChecksumCalced = (byte)0;
						}
						else if (rdata == AGRIBUS_MESSAGE_PREAMBLE)
						{
							// AgriBusMessageのプリアンブルを受けとった場合はAgriBusMessage
							ReceivingStatus = ReceivingStatusEnum.ReceivingAgriBusMessage;
						}
						else
						{
							// 意図しない値を受けとったのでプリアンブル待ちに戻ります
							ReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
						}
						break;

						//============================================================
						//--------------------
					case ReceivingStatusEnum.ReceivingAgriBusMessage:
						switch (RawDataCursor)
						{
							case 1: // Message lengthの1Byte目が受信できたので登録
								RawData[RawDataCursor++] = rdata;
								break;

							case 2: // Message lengthの2Byte目が受信できたので登録
								RawData[RawDataCursor++] = rdata;
								// The length is little-endian: bytes 0x02, 0x00 give MessageLength
								// 2.
								MessageLength = RawData[1] | RawData[2] << 8;
								break;

							default: // 残りのByteを受け取って処理
								RawData[RawDataCursor++] = rdata;

								// A frame is 12 header bytes, the payload and 3 trailing bytes;
								// MessageLength 2 gives msgSize 17, so the frame completes when
								// RawDataCursor reaches 17.
								int msgSize = 12 + MessageLength + 3;

								// データが規定値受取れたら処理開始
								if (msgSize == RawDataCursor) // 完了したら初期化
								{
									result = AgriBusMessage.CreateFrom(RawData, RawDataCursor);
									// A null result from CreateFrom is reported as a validation
									// error; either way, decoding resumes with the search for the
									// next preamble.
									retVal = result != null ? ResultStatusEnum.AgriBusMessageReceived : ResultStatusEnum.AgriBusMessageValidationError;
									ReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
								}
								else if (msgSize < RawDataCursor || RAW_DATA_SIZE <= RawDataCursor)
								{
									// The RAW_DATA_SIZE test stops writes past the end of RawData:
									// the largest length field, 65535, would need 65550 bytes, but
									// the frame is abandoned once 65546 are stored.
									retVal = ResultStatusEnum.AgriBusMessageOverflowError; // Message size error
									ReceivingStatus = ReceivingStatusEnum.WaitingPreamble;
								}
								break;
						}
						break;

					//============================================================
					case ReceivingStatusEnum.ReceivingNmeaMessage:
						// Only printable ASCII 0x20 to 0x7E is allowed inside a sentence; anything
						// else reports NmeaMessageError and returns to the preamble search.
						if (rdata < 0x20 || 0x7f <= rdata)
						{
							retVal = ResultStatusEnum.NmeaMessageError; // Invalid character error
							ReceivingStatus = ReceivingStatusEnum.WaitingPreamble; // Preamble待ちに戻り次のメッセージ待ち受けへ
						}

						// Fetch data
						RawData[RawDataCursor++] = rdata;

						// Failure check
						if (MAX_NMEA_MESSAGE_LENGTH < RawDataCursor)
							ReceivingStatus = ReceivingStatusEnum.WaitingPreamble; // Preamble待ちに戻り次のメッセージ待ち受けへ

						// '*' ends the body and is left out of the XOR: for "$AB*03" the sum is
						// 0x41 ^ 0x42 = 0x03.
						if (rdata == NMEA_CHECKSUM_DIVIDER)
						{
							// 条件分岐:　区切有
							NmeaChecksumIndex = 0;
							ReceivingStatus = ReceivingStatusEnum.ReceivingNmeaChecksum;
						}
						else
						{
							// 条件分岐:　区切無
							NmeaChecksumCalced ^= rdata;
						}

						break;

					//============================================================
					case ReceivingStatusEnum.ReceivingNmeaChecksum:
						// Fetch data
						RawData[RawDataCursor++] = rdata;

						// hex to binary
						sbyte tmp = Nmea0183Message.GetAsciiHex2Dec(rdata);
						// A negative value from GetAsciiHex2Dec is treated as a character that is
						// not a hex digit.
						if (tmp < 0)
						{
							retVal = ResultStatusEnum.NmeaMessageError; // Checksum Invalid character error
							ReceivingStatus = ReceivingStatusEnum.WaitingPreamble; // Preamble待ちに戻り次のメッセージ待ち受けへ
						}

						if (NmeaChecksumIndex == 0)
						{
							// The first checksum digit becomes the high nibble and the second is
							// ORed in as the low one: "*03" gives 0x00, then 0x03, matching the
							// example above.
							NmeaChecksumInData = (byte)(tmp << 4);
							NmeaChecksumIndex++;
						}
						else
						{
							NmeaChecksumInData |= (byte)tmp;

							if (NmeaChecksumCalced == NmeaChecksumInData) // Fetch NMEA message complete
							{
								// The sentence passed on runs from the '$' at RawData[0] through
								// both checksum digits, RawDataCursor bytes in all.
								result = Nmea0183Message.CreateFrom(RawData, 0, RawDataCursor, false);
								retVal = ResultStatusEnum.NmeaMessageReceived;
							}
							else
							{
								retVal = ResultStatusEnum.NmeaMessageError; // Checksum error
							}

							// After the second digit, the decoder returns to the preamble search
							// whether the checksum matched or not.
							ReceivingStatus = ReceivingStatusEnum.WaitingPreamble; // Preamble待ちに戻り次のメッセージ待ち受けへ
						}
						break;
				}
			}
			while (result == null);

			return retVal;
		}
	}
}
