/*
 * Holds a fixed pool of slots that buffer replies until a requester claims the one answering its
 * request. RegisterResponse copies an incoming message into a free slot, or overwrites the oldest
 * slot when all are busy. GetMatched hands out and frees the first slot whose reply answers a
 * given request, and WaitMatched polls it until a match arrives or time runs out. Update retires
 * replies older than Timeout. The synchronized methods lock on the instance, so they never
 * interleave.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using System.Threading;

namespace Aid.AgriBusGTools
{
    public class ResponseQueue
    {
        public const Int32 DEFAULT_ELEMENT_QUEUE_SIZE = 6;
        /// <summary>
        /// Measured in TimerCountUtility.TimerCount ticks, like every age computed in this class.
        /// </summary>
        public const UInt64 DEFAULT_TIME_OUT = 1000;

        UInt64 Timeout { get; set; }

        List<QueueElement> QueueElementList { get; set; }

        public ResponseQueue() : this(DEFAULT_ELEMENT_QUEUE_SIZE, DEFAULT_TIME_OUT)
        {            
        }

        /// <summary>
        /// The pool size is fixed here, and each slot is created once and reused. With a queueSize
        /// of 0, RegisterResponse finds no slot and throws a NullReferenceException.
        /// </summary>
        public ResponseQueue(Int32 queueSize, UInt64 timeout)
        {
            Timeout = timeout;
            QueueElementList = new List<QueueElement>(queueSize);
            for (Int32 i = 0; i < queueSize; i++)
            {
                QueueElementList.Add(new QueueElement());
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RegisterResponse(AgriBusMessage message)
        {
            QueueElement freeElement = null;
            QueueElement oldElement = null;
            UInt64 timerCount = TimerCountUtility.TimerCount;

            for (Int32 i = 0; i < QueueElementList.Count; i++)
            {
                QueueElement element = QueueElementList[i];

                if (false == element.IsActive)
                {
                    freeElement = element;
                    break;
                }

                if (null == oldElement)
                {
                    oldElement = element;
                }
                else
                {
                    // A slot's age is now minus its receive time, and the larger age marks the
                    // older slot; ties keep the earlier slot. For example, slots received at 100
                    // and 300 with now at 500 have ages 400 and 200, so the first is chosen.
                    UInt64 oldTimerCount = timerCount - oldElement.ReceivedTimerCount;
                    UInt64 currentTimerCount = timerCount - element.ReceivedTimerCount;

                    if (oldTimerCount < currentTimerCount)
                    {
                        oldElement = element;
                    }
                }
            }

            if (null == freeElement)
            {
                freeElement = oldElement;
            }

            freeElement.IsActive = true;
            freeElement.ReceivedTimerCount = timerCount;
            freeElement.Response.OverWriteWith(message);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public AgriBusMessage GetMatched(AgriBusMessage message)
        {
            AgriBusMessage matchedMessage = null;

            for (Int32 i = 0; i < QueueElementList.Count; i++)
            {
                QueueElement element = QueueElementList[i];

                // A reply answers a request when the message type matches and the reply's source
                // and destination are the request's destination and source swapped.
                if ((true == element.IsActive) &&
                    (element.Response.MessageType == message.MessageType) &&
                    (element.Response.SourceAddress == message.DestinationAddress) &&
                    (element.Response.DestinationAddress == message.SourceAddress))
                {
                    // Claiming frees the slot, so each reply is handed out only once; the returned
                    // object is the slot's own buffer, and the slot takes a new one for later
                    // registrations.
                    element.IsActive = false;
                    matchedMessage = element.Response;
                    element.Response = new AgriBusMessage();
                    break;
                }
            }

            return matchedMessage;
        }

        public AgriBusMessage WaitMatched(AgriBusMessage message, UInt64 timeout)
        {
            AgriBusMessage matchedMessage = null;
            UInt64 startTime = TimerCountUtility.TimerCount;

            // A timeout of 0 skips the loop and returns null without checking the queue.
            // WaitMatched is not synchronized, so no lock is held during each 100 ms sleep and
            // RegisterResponse can add replies between polls.
            while (null == matchedMessage && TimerCountUtility.TimerCount - startTime < timeout)
            {
                matchedMessage = GetMatched(message);
                if (null == matchedMessage)
                {
                    Thread.Sleep(100);
                }
            }
            return matchedMessage;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Update()
        {
            UInt64 timerCounter = TimerCountUtility.TimerCount;

            for (Int32 i = 0; i < QueueElementList.Count; i++)
            {
                QueueElement element = QueueElementList[i];
                if (element.IsActive)
                {
                    UInt64 diffTimerCounter = timerCounter - element.ReceivedTimerCount;
                    // Expiry is strict: with Timeout 1000, a reply received at tick 500 survives
                    // an Update at 1500 and is dropped at 1501. GetMatched does not check age
                    // itself.
                    if (Timeout < diffTimerCounter)
                    {
                        element.IsActive = false;
                    }
                }
            }
        }

        class QueueElement
        {
            public UInt64 ReceivedTimerCount { get; set; }
            public Boolean IsActive { get; set; }
            public AgriBusMessage Response { get; set; } = new AgriBusMessage();
        }

    }
}
