/*
 * Holds received ACK/NACK messages in a fixed set of reusable slots until a sender picks up the
 * reply to its own message. RegisterAckNack copies an incoming message into a free slot or, when
 * every slot is in use, into the one that has waited longest. GetMatched and WaitMatched hand back
 * and free the first active slot whose type and addresses answer a given message, and Update frees
 * slots older than Timeout. The three synchronized methods lock on the queue instance, so the
 * receive path, waiting senders and a periodic Update can run on different threads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// ACK NACKメッセージ情報を一時的に受信待ち格納するキューを実装します。
    /// </summary>
    public class AckNackQueue
    {
        /// <summary>
        /// 要素キューの初期値
        /// </summary>
        public const int DEFAULT_ELEMENT_QUEUE_SIZE = 6;

        /// <summary>
        /// 受信したACKを有効とする時間[ms]の既定値
        /// </summary>
        public const UInt64 DEFAULT_TIME_OUT = 1000;


        //====================
        /// <summary>
        /// 受信したACKを有効とする時間[ms]
        /// </summary>
        private UInt64 Timeout { get; set; }


        /// <summary>
        /// キュー要素の実体
        /// </summary>
        private List<QueueElement> QueueElementList { get; set; }

        /// <summary>
        /// キューを構成する要素クラスの実装
        /// </summary>
        private class QueueElement
        {
            /// <summary>
            /// 受信時のタイマーカウント値
            /// </summary>
            public UInt64 ReceivedTimerCount { get; set; }

            /// <summary>
            /// 要素の有効状態を示すフィールド
            /// 取り出される、または、タイムアウトしたら無効とする
            /// </summary>
            public bool IsActive { get; set; }

            /// <summary>
            /// Each slot owns its AckNack instance, and incoming messages are copied into it byte
            /// by byte rather than stored by reference.
            /// </summary>
            public AckNack AckNack { get; set; } = new AckNack();
        }


        //====================
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public AckNackQueue() : this(DEFAULT_ELEMENT_QUEUE_SIZE, DEFAULT_TIME_OUT)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public AckNackQueue(int queueSize, UInt64 timeout)
        {
            // Timeout is compared with differences of TimerCountUtility.TimerCount, so it is in
            // the same units as that counter.
            Timeout = timeout;

            // 要素の数だけ項目を作っておく
            QueueElementList = new List<QueueElement>(queueSize);
            // Slots are created once here and are never added or removed afterwards; queueSize
            // must be at least 1, because with no slots RegisterAckNack has no element to fill.
            for (int i = 0; i < queueSize; ++i)
                QueueElementList.Add(new QueueElement());
        }


        /// <summary>
        /// ACKメッセージを受信したときはこの処理で受信キューに保存されます。
        /// 要素の満杯時は古い時刻のメッセージが上書きされます。
        /// </summary>
        /// <param name="ackNack">上書きするACKメッセージ。</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RegisterAckNack(AckNack ackNack)
        {
            // 空きアイテムか、値が最も古いアイテムを探す
            QueueElement availableElement = null;  // 最初の空き要素
            // Ages are measured as now minus the stored count in unsigned arithmetic, which still
            // gives the right difference if the counter wrapped between the two readings.
            QueueElement oldestElement = null;      // 最も古い要素

            // 現在時刻を取得
            UInt64 timerCount = TimerCountUtility.TimerCount;

            for (int i = 0; i < QueueElementList.Count; ++i)
            {
                QueueElement qe = QueueElementList[i];

                // 非活性状態の要素があればそこに登録する
                if (qe.IsActive == false)
                {
                    // The first inactive slot in list order wins and the scan stops there, so
                    // oldestElement is only used when every slot is active.
                    availableElement = qe;
                    break;
                }

                // 活性状態の要素の中で最も古いものを探す
                if (oldestElement == null)
                    oldestElement = qe;
                else
                {
                    UInt64 oldestAge = timerCount - oldestElement.ReceivedTimerCount;
                    UInt64 currentAge = timerCount - qe.ReceivedTimerCount;

                    // The strict comparison keeps the earlier slot on equal ages: with ages 10, 50
                    // and 50, the first slot aged 50 is overwritten.
                    if (oldestAge < currentAge)
                        oldestElement = qe;
                }
            }

            // 空き要素が無い場合は最も古い要素を上書きする
            if (availableElement == null)
                availableElement = oldestElement;

            availableElement.IsActive = true; // 活性化する
            availableElement.ReceivedTimerCount = timerCount; // 受信時刻を設定
            // OverWriteWith throws ArgumentException when the incoming payload length is not
            // ACK_MESSAGE_PAYLOAD_LENGTH.
            availableElement.AckNack.OverWriteWith(ackNack); // コピー
        }


        /// <summary>
        /// メッセージと合致するACK/NACK内容があれば返します。
        /// </summary>
        /// <param name="message">メッセージ。</param>
        /// <returns>合致するメッセージ。 無い場合はnull.</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public AckNack GetMatched(AgriBusMessage message)
        {
            // 返却メッセージ
            AckNack matched = null;

            for (int i = 0; i < QueueElementList.Count; ++i)
            {
                QueueElement queueElement = QueueElementList[i];
                if (queueElement.IsActive == false)
                    continue;

                // 通信相手が合致するか確認
                if (queueElement.AckNack.MessageType != message.MessageType)
                    continue;
                // A reply has the addresses swapped: the ACK's source must be the message's
                // destination, and its destination the message's source, in addition to the
                // matching type.
                if (queueElement.AckNack.SourceAddress != message.DestinationAddress)
                    continue;
                if (queueElement.AckNack.DestinationAddress != message.SourceAddress)
                    continue;

                //--------------------
                // 取り出したアイテムを無効化する
                queueElement.IsActive = false;
                // The returned object is the slot's own instance; the slot takes a new one, so a
                // later RegisterAckNack that reuses this slot does not overwrite it.
                matched = queueElement.AckNack;
                queueElement.AckNack = new AckNack();

                // The first matching active slot in list order is returned, which is not
                // necessarily the oldest one.
                break; // ループからの離脱を指示する
            }

            return matched;
        }

        //====================
        /// <summary>
        /// メッセージと合致するACK/NACK内容があるまで時間 timeout 待って
        /// 合致するメッセージが無ければnullをメッセージが合致したらAckNackを返します。
        /// </summary>
        public AckNack WaitMatched(AgriBusMessage message, UInt64 timeout)
        {
            // 返却メッセージ
            AckNack matched = null;

            // 待ち開始時刻
            UInt64 timerCount = TimerCountUtility.TimerCount;

            // タイムアウトまでGetMatchedがnullの間ループ
            while ((matched == null) && (TimerCountUtility.TimerCount - timerCount < timeout))
            {
                // Each GetMatched call takes the queue lock while this loop holds none, so
                // RegisterAckNack can store the awaited reply during the 100 ms sleeps; a timeout
                // of 0 skips the loop and returns null at once.
                matched = GetMatched(message);

                // 合致しない場合は少し待つ
                if (matched == null)
                    Thread.Sleep(100);
            }

            return matched;
        }


        //====================
        /// <summary>
        /// キューのタイムアウト処理を実行します。
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Update()
        {
            // 現在時刻を取得
            UInt64 timerCount = TimerCountUtility.TimerCount;

            // timeout handling
            for (int i = 0; i < QueueElementList.Count; ++i)
            {
                QueueElement qe = QueueElementList[i];
                if (qe.IsActive == false)
                    continue; // 無効アイテムはスキップ

                // 経過時間を制限値と比較
                UInt64 currentAge = timerCount - qe.ReceivedTimerCount;
                // Entries expire only here, and only when their age is strictly greater than
                // Timeout: with Timeout 1000, an entry aged exactly 1000 stays active until a
                // later call.
                if (Timeout < currentAge)
                    qe.IsActive = false; // 無効としてマークする
            }
        }
    }
}
