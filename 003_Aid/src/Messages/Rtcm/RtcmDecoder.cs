/*
 * Reassembles RTCM frames from a byte stream one byte at a time and queues the decoded messages.
 * Bytes are ignored until a 0xD3 preamble, and the next two bytes give a 10-bit payload length.
 * Once the header, payload and 3-byte CRC have arrived, the frame goes to RtcmMessage.CreateFrom.
 * Valid messages wait in a bounded queue that GetNextMessage drains oldest first.
 */
using System;
using System.Collections.Generic;

namespace Aid.Messages.Rtcm
{
	public class RtcmDecoder
	{
		public const int StoredMessageQueueSize = 20;
		private List<byte> StoredRawBytes { get; set; }
		private int MessageLength { get; set; }
		private Queue<RtcmMessage> StoredMessageQueue { get; set;}
		/// <summary>
		/// Lookup handed to CreateFrom for instance reuse.
		/// </summary>
		private Dictionary<int, RtcmMessage> MessageDictionary { get; } = new Dictionary<int, RtcmMessage>();

		public RtcmDecoder()
		{
			StoredRawBytes = new List<byte>();
			MessageLength = 0;
			StoredMessageQueue = new Queue<RtcmMessage>();
		}

		public void AppendBinaryData(byte[] buffer)
		{
			AppendBinaryData((ReadOnlySpan<byte>)buffer.AsSpan());
		}

		public void AppendBinaryData(byte[] buffer, int length)
		{
			AppendBinaryData((ReadOnlySpan<byte>)buffer.AsSpan(0, length));
		}

		public void AppendBinaryData(ReadOnlySpan<byte> buffer)
		{
			foreach (byte b in buffer)
			{
				AppendBinaryData(b);
			}
		}

		public void AppendBinaryData(byte b)
		{
			switch (StoredRawBytes.Count)
			{
				case 0:
					if (b == 0xD3)
					{
						StoredRawBytes.Add(b);
					}
					break;
				case 1:
					StoredRawBytes.Add(b);
					break;
				case 2:
					StoredRawBytes.Add(b);
					UInt32 tmpUInt32 = (uint)StoredRawBytes[1] << 8 | (uint)StoredRawBytes[2];
					// The length is the low 10 bits of bytes 1 and 2. For example, 0x00 0x13 gives
					// 19, so the frame completes at 3 + 19 + 3 = 25 bytes.
					MessageLength = (int)(tmpUInt32 & 0x3ff);
					break;
				default:
					StoredRawBytes.Add(b);
					if ((RtcmMessage.MessageHeaderSize + MessageLength + RtcmMessage.CrcSize) == StoredRawBytes.Count)
					{
						byte[] rawBytes = StoredRawBytes.ToArray();
						// The buffer is cleared whether or not the frame passes, so a bad CRC
						// discards these bytes and the search restarts at the next 0xD3.
						StoredRawBytes.Clear();
						RtcmMessage msg = RtcmMessage.CreateFrom(rawBytes, 0, rawBytes.Length, MessageDictionary);
						// Each queued message keeps its own instance; the next frame gets a new one.
						MessageDictionary.Clear();

						if (null != msg)
						{
							QueueMessage(msg);
						}
					}
					break;
			}
		}

		private void QueueMessage(RtcmMessage rtcmMessage)
		{
			// When the queue already holds more than StoredMessageQueueSize messages, the oldest
			// is dropped, so a slow reader loses old messages rather than new ones.
			if (StoredMessageQueueSize < StoredMessageQueue.Count)
			{
				StoredMessageQueue.Dequeue();
			}
			StoredMessageQueue.Enqueue(rtcmMessage);
		}

		public RtcmMessage GetNextMessage()
		{
			if (0 < StoredMessageQueue.Count)
			{
				return StoredMessageQueue.Dequeue();
			}
			// Null means no complete message is waiting.
			return null;
		}
	}
}
