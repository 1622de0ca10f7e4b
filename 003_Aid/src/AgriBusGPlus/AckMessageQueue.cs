/*
 * Keeps a fixed pool of slots holding recently received acknowledgements, so a sender can later
 * find the ack that answers its own message. RegisterAckMessage fills a free slot or, if none is
 * free, reuses the slot received longest ago. GetMatched and WaitMatched then consume a matching
 * ack. Update deactivates slots older than Timeout, and GetMatched itself never checks age, so
 * Update must be called periodically for expiry to take effect. The synchronized methods lock on
 * the instance, which serialises access to the shared slots.
 */
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Aid.AgriBusGPlus
{
    /// <summary>
    /// Ackリスト
    /// </summary>
    public class AckMessageQueue
    {
        public const int DefaultElementQueueSize = 6;

        public const ulong DefaultTimeout = 1000;

        /// <summary>
        /// Maximum age, in TimerCount ticks, that an active slot may reach before Update
        /// deactivates it.
        /// </summary>
        private ulong Timeout
        {
            get;
            set;
        }

        /// <summary>
        /// Created once with every slot allocated up front; later code only reuses the slots, never
        /// adds or removes them.
        /// </summary>
        private List<QueueElement> QueueElementList
        {
            get;
            set;
        }
        
        public AckMessageQueue() : this(DefaultElementQueueSize, DefaultTimeout)
        {
        }
        
        /// <summary>
        /// queueSize must be at least 1, since RegisterAckMessage dereferences the chosen slot and
        /// with no slots none can be chosen.
        /// </summary>
        public AckMessageQueue(int queueSize, ulong timeout)
        {
            Timeout = timeout;
            QueueElementList = new List<QueueElement>(queueSize);
            for(int i = 0; i < queueSize; i++)
            {
                QueueElementList.Add(new QueueElement());
            }
        }

        /// <summary>
        /// Picks the first inactive slot; only if every slot is active does it overwrite the one
        /// with the greatest elapsed time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RegisterAckMessage(AckMessage ackMessage)
        {
            QueueElement toBeUpdated = null;
            QueueElement oldest = null;
            ulong currentTimeStamp = Utility.TimerCountUtility.TimerCount;
            //1ms単位の時間で解決できない可能性あり、同時刻で先勝ち
            for(int i = 0; i < QueueElementList.Count; i++)
            {
                var element = QueueElementList[i];
                //最古の要素を記録する
                if(oldest == null)
                {
                    oldest = element;
                }
                else
                {
                    // Age is measured as elapsed ticks through unsigned subtraction rather than by
                    // comparing raw timestamps, and inactive slots take part in this comparison
                    // too.
                    var oldTimeOut = currentTimeStamp - oldest.ReceivedTimerCount;
                    var currTimeOut = currentTimeStamp - element.ReceivedTimerCount;
                    // The strict comparison keeps the earlier slot on a tie, so equal ages go to
                    // the lowest index.
                    if(oldTimeOut < currTimeOut)
                    {
                        oldest = element;
                    }
                }
                //空き要素を記録する
                if(toBeUpdated == null && element.IsActive == false)
                {
                    toBeUpdated = element;
                }
            }
            if(toBeUpdated == null)
            {
                toBeUpdated = oldest;
            }
            
            toBeUpdated.IsActive = true;
            toBeUpdated.ReceivedTimerCount = currentTimeStamp;
            // The ack's contents are copied into the slot's own AckMessage, so the caller's object
            // is not retained.
            toBeUpdated.Message.OverWriteWith(ackMessage);
        }

        /// <summary>
        /// Returns a copy of the first active ack, in slot order, that answers message, or null if
        /// there is none; the matching slot is freed so it cannot be returned twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public AckMessage GetMatched(AgriBusGPlusMessage message)
        {
            AckMessage foundAck = null;
            ulong currentTimeStamp = Utility.TimerCountUtility.TimerCount;
            for(int i = 0; i < QueueElementList.Count; i++)
            {
                var element = QueueElementList[i];
                if(element.IsActive == true)
                {
                    // An answer must have the same type and have its addresses swapped, e.g.
                    // message 1→2 matches an ack 2→1.
                    if(element.Message.MessageType == message.MessageType &&
                        element.Message.SourceAddress == message.DestinationAddress &&
                        element.Message.DestinationAddress == message.SourceAddress
                    )
                    {
                        element.IsActive = false;
                        // The ack is copied out because the freed slot may be overwritten by the
                        // next registration.
                        foundAck = new AckMessage();
                        foundAck.OverWriteWith(element.Message);
                        break;
                    }
                }
            }
            return foundAck;
        }
        
        /// <summary>
        /// Not synchronized: it polls GetMatched every 100 ticks of sleep, releasing the lock
        /// between polls so registrations can arrive. A timeout of 0 never polls and returns null.
        /// </summary>
        public AckMessage WaitMatched(AgriBusGPlusMessage message, ulong timeout)
        {
            AckMessage foundAck = null;
            var timeBegins = Utility.TimerCountUtility.TimerCount;
            while(foundAck == null && Utility.TimerCountUtility.TimerCount - timeBegins < timeout)
            {
                foundAck = this.GetMatched(message);
                if(foundAck == null)
                {
                    Thread.Sleep(100);
                }
            }
            return foundAck;
        }

        /// <summary>
        /// With Timeout 1000, a slot received at 5000 stays active at 6000 (passed 1000) and is
        /// cleared at 6001.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Update()
        {
            ulong currentTimeStamp = Utility.TimerCountUtility.TimerCount;
            for(int i = 0; i < QueueElementList.Count; i++)
            {
                var element = QueueElementList[i];
                if(element.IsActive == true)
                {
                    var passed = currentTimeStamp - element.ReceivedTimerCount;
                    //1ms単位の時間で解決できない可能性あり、同時刻で先勝ち
                    if(this.Timeout < passed)
                    {
                        element.IsActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// One reusable slot; the Message instance lives as long as the slot and is only
        /// overwritten.
        /// </summary>
        private class QueueElement
        {
            public AckMessage Message { get; } = new AckMessage();
            public ulong ReceivedTimerCount { get; set; } = 0;
            public bool IsActive { get; set; } = false;
        }
    }
}
