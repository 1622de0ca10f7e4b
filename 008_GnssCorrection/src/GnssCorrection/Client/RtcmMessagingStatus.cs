/*
 * Keeps the latest RTCM message of each type and uses that history to filter output: once any
 * listed MSM7 type has been registered, the listed MSM4 types are withheld and every other message
 * passes.
 */
using System.Collections.Generic;
using Aid.Messages.Rtcm;

namespace GnssCorrection.Client
{
    public class RtcmMessagingStatus
    {
        public bool Msm4Available => LastMessages.ContainsKey(1074) || LastMessages.ContainsKey(1084) || LastMessages.ContainsKey(1094) || LastMessages.ContainsKey(1124);
        public bool Msm7Available => LastMessages.ContainsKey(1077) || LastMessages.ContainsKey(1087) || LastMessages.ContainsKey(1097) || LastMessages.ContainsKey(1127);

        /// <summary>
        /// Keyed by message type and holds one message per type; nothing removes entries, so the
        /// availability flags stay true once set.
        /// </summary>
        public Dictionary<int, RtcmMessage> LastMessages { get; } = new Dictionary<int, RtcmMessage>();

        private bool IsMsm4Message(RtcmMessage message)
        {
            return message.MessageType == 1074 || message.MessageType == 1084 || message.MessageType == 1094 || message.MessageType == 1124;
        }

        public void RegisterReceivedMessage(RtcmMessage message)
        {
            // Overwrites an earlier message of the same type, because Add throws on a duplicate
            // key.
            if (LastMessages.ContainsKey((int)message.MessageType))
            {
                LastMessages[(int)message.MessageType] = message;
            }
            else
            {
                LastMessages.Add((int)message.MessageType, message);
            }
        }

        public bool ShallSendMessage(RtcmMessage message)
        {
            // Example: after a 1077 is registered, a 1074 returns false while a 1077 still returns
            // true.
            if (Msm7Available && IsMsm4Message(message))
            {
                return false;
            }
            return true;
        }
    }
}
