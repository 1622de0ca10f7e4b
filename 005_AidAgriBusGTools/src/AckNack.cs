using System;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// Device制御における、AckNackメッセージを実装します。
    /// </summary>
    public class AckNack : AgriBusMessage
    {
        /// <summary>
        /// ACK NACKの結果の種別
        /// </summary>
        public enum ResultEnum
        {
            NoError,
            CrcError,
            MessageIDError,
            MessageTypeError,
            AddressError,
            CanError,
            StatusError,
            DataError,
            ProcessingError,
            NotAvailableError,
            InactivatedError,
        }


        /// <summary>
        /// ACKメッセージのペイロードのバイト数。
        /// </summary>
        public const UInt16 ACK_MESSAGE_PAYLOAD_LENGTH = 2;

        /// <summary>
        /// ACKメッセージのサイズ。
        /// </summary>
        public const int ACK_MESSAGE_BINARY_SIZE = HEAD_BYTES + ACK_MESSAGE_PAYLOAD_LENGTH + CHECKSUM_BYTES;


        //====================
        /// <summary>
        /// ACK NACKメッセージの結果
        /// </summary>
        public ResultEnum Result { get; set; }


        //====================
        /// <summary>
        /// コンストラクタ
        /// </summary>    
        public AckNack() : base(ACK_MESSAGE_PAYLOAD_LENGTH)
        {
        }

        //====================
        /// <summary>
        /// コンストラクタ
        /// CRCは初期設定で有りません。
        /// </summary>
        /// <param name="msgType">メッセージのType。</param>
        /// <param name="dstAddress">メッセージの送信先。</param>
        /// <param name="srcAddress">メッセージの送信元。</param>
        public AckNack(MsgTypeEnum msgType, AddressEnum dstAddress, AddressEnum srcAddress) :
            base
            (
            ACK_MESSAGE_PAYLOAD_LENGTH,
            msgType,
            MsgFuncEnum.AckNack,
            dstAddress,
            srcAddress
            )
        {
        }


        //====================
        /// <summary>
        /// このインスタンスのフィールドから　
        /// 設定すべきバイナリデータを更新します。
        /// </summary>
        public override void UpdateBinaryData()
        {
            // The payload bytes are set before the base header is written and the CRC is
            // computed, so the CRC always covers them.
            BinaryData[12] = (byte)Result;
            BinaryData[13] = 0;

            // ベースクラスの共通データを設定
            base.UpdateBinaryData();

            // 送信対象のバイナリを更新した場合はCRCの計算を行う
            UpdateCrc24();
        }

        /// <summary>
        /// バイナリ配列から　このインスタンスの
        /// フィールドを更新します。
        /// </summary>
        public override void UpdateFromBinaryData()
        {
            // 基礎フィールドをバイナリ配列から更新する
            base.UpdateFromBinaryData();

            try
            {
                // ACK NACK固有のフィールドを更新
                Result = (ResultEnum)BinaryData[12];
            }
            catch
            {
                // 何もしない
            }
        }

        /// <summary>
        /// メッセージから自分へ情報のコピー。
        /// </summary>
        public override void OverWriteWith(AgriBusMessage msg)
        {
            // Only a message with the ACK payload length is accepted. This also guarantees that
            // msg.BinaryData holds at least ACK_MESSAGE_BINARY_SIZE bytes to copy.
            if (msg.PayloadLength != ACK_MESSAGE_PAYLOAD_LENGTH)
                throw new ArgumentException();

            for (int i = 0; i < ACK_MESSAGE_BINARY_SIZE; ++i)
                BinaryData[i] = msg.BinaryData[i];

            // The fields are refreshed from the copied bytes, so Result matches the new frame.
            UpdateFromBinaryData();
        }
    }
}
