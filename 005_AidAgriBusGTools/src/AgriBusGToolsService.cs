/*
 * Declares the local unzip file name, the ESP size limit and chunk size, and the result codes that
 * both update methods return.
 */
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Widget;
using System;
using Newtonsoft.Json;

using Bluetooth;
using Bluetooth.Classic.SPP;
using Aid.Navigation;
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
		private static String LOCAL_FILE_NAME = "tmp";
		private static int ESP_FW_MAX_SIZE = 16000000;
		private static int ESP_FW_SPLIT_SIZE = 2048;
		/// <summary>
		/// The codes between NoError and OtherErrors (99) follow the order of the update steps, and
		/// each update returns the code of the first step that fails.
		/// </summary>
		public enum EspUpdateErrorCode
		{
			NoError = 0,
			FileExist,
			FileSize,
			MD5,
			StartUpdate,
			TransferData,
			FinishUpdate,
			OtherErrors = 99
		}
		public enum NxpUpdateErrorCode
		{
			NoError = 0,
			FileExist,
			DeviceAppModeResponse,
			BootloaderOnlyUpdateFirmware,
			NxpUpdateCommandMessageAtFirst,
			WaitFWUpdateStatusBootloaderMode,
			WaitFWUpdateStatusFirmwareMode,
			NxpUpdateCommandMessageAfterReboot,
			NxpUpdateDataMessage,
			Completed,
			OtherErrors = 99
		}
	}
}
