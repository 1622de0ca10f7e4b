/*
 * Holds the timing and address constants for the message and update code: the ack wait and retries
 * in milliseconds and tries, the age limit for cached replies, and the delays and timeouts for NXP
 * update status.
 */
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;

using Bluetooth;
using Bluetooth.Classic.SPP;
using Aid.AgriBusConnect;
using Aid.AgriBusCore;
using Aid.Messages;
using Aid.Messages.AgriBus;
using Aid.Messages.Nmea;
using Aid.Messages.Rtcm;
using Aid.Messages.Ubx;
using Connect.Manager.Client.Model;
using GnssCorrection.Client;

namespace Aid.AgriBusGTools
{
	public partial class AgriBusGToolsService
	{
        private const int DEFAULT_WAITING_REPLY_TIME = 1000;
        private const int DEFAULT_MESSAGING_RETRY_TIME = 3;
        private const uint MESSAGE_TIMEOUT = 5000;
        private const int DATA_TX_WAITING_TIME_IN_BOOTLOADER_MODE = 1000;
        private const int DATA_TX_WAITING_TIME_IN_FIRMWARE_MODE = 1000;
        /// <summary>
        /// These two are in seconds, unlike the millisecond values above; WaitFWUpdateStatus turns
        /// them into a TimeSpan.
        /// </summary>
        private const double DATA_TX_WAIT_TIMEOUT_IN_BOOTLOADER_MODE = 10;
        private const double DATA_TX_WAIT_TIMEOUT_IN_FIRMWARE_MODE = 10;
        //	ブートローダーのスタートアドレス（Agri-busG2）
        private const uint BOOTLOADER_START_ADDRESS_G2 = 0x1A040000;
        //	ファームウェアのスタートアドレス（Agri-busG2）
        private const uint FIRMWARE_START_ADDRESS_G2 = 0x1B000000;
    }
}
