/*
 * Keeps a fixed set of reusable slots for acks that arrive over AgriBus (CAN) and hands each one
 * to the sender that is waiting for it. RegisterAckMessage copies an incoming ack into a free
 * slot, or into the oldest slot when all are busy. GetMatched takes one pending ack for a sent
 * message, frees its slot and returns a copy. WaitMatchedAsync polls GetMatched until a match
 * arrives, the timeout expires or the caller cancels. The two synchronized methods lock the
 * instance, so registering and matching never interleave.
 */
using Aid.Messages.AgriBus;
using Aid.Utility;
using System.Runtime.CompilerServices;

namespace Aid.AgriBusCore
{
    /// <summary>
    /// AgriBus(=CAN)用のAck待ち管理クラス
    /// </summary>
    public class AckMessageQueue
    {
        /// <summary>
        /// キューのデフォルトのサイズ
        /// </summary>
        public const int DefaultElementQueueSize = 6;// 標準サイズ

        /// <summary>
        /// デフォルトのタイムアウト [ms]
        /// </summary>
        public const ulong DefaultTimeout = 1000; // 1秒

        /// <summary>
        /// Ackレスポンスの待機タイムアウト [ms]
        /// </summary>
        private ulong Timeout { get; set; }

        /// <summary>
        /// AckMessage管理用キューの要素クラス
        /// </summary>
        private class QueueElement
        {
            /// <summary>
            /// Ackメッセージ
            /// </summary>
            public AckMessage Message { get; } = new AckMessage();

            /// <summary>
            /// AckMessageを受信した時間 [ms]
            /// </summary>
            public ulong ReceivedTimerCount { get; set; }

            /// <summary>
            /// 要素が有効かどうか
            /// </summary>
            public bool IsActive { get; set; }
        }

        /// <summary>
        /// Ackメッセージ格納リスト
        /// </summary>
        private List<QueueElement> QueueElementList { get; set; }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public AckMessageQueue() : this(DefaultElementQueueSize, DefaultTimeout)
        {
        }

        /// <summary>
        /// サイズ指定コンストラクタ
        /// </summary>
        /// <param name="queueSize">キューのサイズ</param>
        /// <param name="timeout">Ackレスポンスの待機タイムアウト [ms]</param>
        public AckMessageQueue(int queueSize, ulong timeout)
        {
            this.Timeout = timeout;
            // Every slot is created up front and reused, so the list's count always equals
            // queueSize. A size of zero gives a queue that drops every registration, and a
            // negative size throws from the List constructor.
            QueueElementList = new(queueSize);
            for (int i = 0; i < queueSize; i++)
            {
                QueueElementList.Add(new QueueElement());
            }
        }

        /// <summary>
        /// Ackメッセージをキューに追加する
        /// 空きがなければ一番古い要素を利用する
        /// </summary>
        /// <param name="ackMessage">Ackメッセージ</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RegisterAckMessage(AckMessage ackMessage)
        {
            QueueElement? freeElement = null;
            QueueElement? oldElement = null;

            // One timestamp is taken for the whole scan, so every elapsed time is measured against
            // the same instant.
            var timerCount = TimerCountUtility.TimerCount;

            // 格納場所を探す
            foreach (var element in QueueElementList)
            {
                // 一番古い要素
                if (oldElement == null)
                {
                    oldElement = element;
                }
                else
                {
                    // Age is elapsed time from unsigned subtraction, so the largest difference
                    // marks the oldest slot, and a slot never written (stamp 0) counts as oldest.
                    // Example: at time 700, slots stamped 100 and 600 give 600 and 100, so the
                    // slot stamped 100 is chosen.
                    var t1 = timerCount - oldElement.ReceivedTimerCount;
                    var t2 = timerCount - element.ReceivedTimerCount;
                    // The strict comparison keeps the earlier slot when two ages are equal.
                    if (t1 < t2)
                    {
                        oldElement = element;
                    }
                }

                // 1. 空のキュー要素を探す
                if (freeElement == null)
                {
                    if (element.IsActive == false)
                    {
                        freeElement = element;
                        // Stopping at the first inactive slot leaves the oldest-slot search
                        // incomplete, but oldElement is only used when no free slot exists.
                        break;
                    }
                }
            }

            // 空のキュー要素がなければ一番古い要素を使う
            if (freeElement == null)
            {
                // When every slot is active, the oldest pending ack is overwritten and can no
                // longer be matched.
                freeElement = oldElement;
            }

            // msgをコピーして格納
            if (freeElement != null)
            {
                // The slot's own AckMessage is overwritten with a copy, so the caller may reuse
                // its object. freeElement is null only for a zero-size queue.
                freeElement.IsActive = true;
                freeElement.ReceivedTimerCount = timerCount;
                freeElement.Message.OverWriteWith(ackMessage);
            }
        }

        /// <summary>
        /// Ack待ち状態になっているメッセージと一致するものがあるかを調べ、一致するものがあればそれを返し待ち状態を解除する
        /// </summary>
        /// <param name="message">チェックするメッセージ</param>
        /// <returns>一致するものがあればそれを返し、一致するものがなければnull</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public AckMessage? GetMatched(AgriBusMessage message)
        {
            // Slots are searched in list order, not by age. When two pending acks match the same
            // message, the lower slot wins, and each call consumes only one ack.
            foreach (var element in QueueElementList)
            {
                if (element.IsActive)
                {
                    // メッセージタイプのチェック
                    if (element.Message.MessageType == message.MessageType)
                    {
                        // パラメーターアドレスのチェック
                        if (element.Message.SourceAddress == message.DestinationAddress
                            && element.Message.DestinationAddress == message.SourceAddress)
                        {
                            // A match needs the same message type and swapped addresses, so an ack
                            // from a device to the app matches a message the app sent to that
                            // device. A copy is returned because the slot is freed next and may be
                            // overwritten by the next registration.
                            var matched = new AckMessage();
                            matched.OverWriteWith(element.Message);
                            element.IsActive = false;
                            return matched;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Ack待ちのメッセージを待機する
        /// </summary>
        /// <param name="message">待機するメッセージ</param>
        /// <param name="millisecondsTimeout">タイムアウトミリ秒</param>
        /// <param name="cancellationToken">キャンセルトークン</param>
        /// <returns>ackメッセージ</returns>
        public async Task<AckMessage?> WaitMatchedAsync(AgriBusMessage message, int millisecondsTimeout, CancellationToken cancellationToken = default)
        {
            // Each poll takes the instance lock only briefly, so new acks can be registered
            // between the 20 ms polls.
            try
            {
                using var timeoutCts = new CancellationTokenSource(millisecondsTimeout);
                // Linking lets either the timeout or the caller's token stop the loop. Both
                // sources are disposed when the method returns.
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);

                while (!linkedCts.IsCancellationRequested)
                {
                    // 受信したAckメッセージから当てはまるものを探し、あれば返す
                    var ack = GetMatched(message);
                    if (ack != null)
                    {
                        return ack;
                    }

                    // 20ミリ秒Delayし、キャンセルされたら終了
                    try
                    {
                        await Task.Delay(20, linkedCts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation during the delay ends the loop and falls through to null
                        // instead of propagating.
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Null means a timeout, a cancellation or a swallowed exception. One example is the
            // ArgumentOutOfRangeException that a negative timeout other than -1 raises when the
            // token source is created.
            return null;
        }
    }
}
