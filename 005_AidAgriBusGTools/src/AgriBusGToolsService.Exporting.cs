/*
 * Connects the app to a GNSS device over Bluetooth SPP, decodes what the device sends into cached
 * message objects, relays correction data from an NTRIP caster to it, and runs ESP and NXP
 * firmware updates. Requests are written straight to the SPP link. Commands that need confirmation
 * go through SendMessageWithAckAsync, which waits on the ack queue that HandleAgriBusMessage
 * fills. Incoming bytes enter through OnReceived, are split into messages by the decoder and are
 * routed by HandleMessage into shared response objects; the public getters read those objects,
 * subject to a staleness check. UpdateInProgress stays set for the whole of either update and
 * keeps RequestDeviceInfo from polling a G2 during it.
 */
using Android.App.Job;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

using Bluetooth;
using Bluetooth.Classic.SPP;
using BluetoothSpp;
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
	public partial class AgriBusGToolsService : Java.Lang.Object, IBluetoothSppRxDataHandler
	{

		private AgriBusGToolsApplication GToolsApplication { get; set; }

		public RemoteConfigSettings RemoteConfig { get; private set; }

		public ConnectSession ConnectSession { get; private set; }

		/// <summary>
		/// Reads lazily: the first access asks ConnectSession for the account data and caches it. A
		/// null answer is not kept, so later reads ask again until one succeeds or a value is set.
		/// </summary>
		public UserInfo UserInfo 
		{
			get
			{
				if (this._UserInfo == null)
				{
					this._UserInfo = this.ConnectSession?.GetUserInfo();
				}
				return this._UserInfo;
			}
			set
			{
				this._UserInfo = value;
			}
		}
		public UserInfo _UserInfo = null;

		/// <summary>
		/// Set only when GnssCorrectionClientStart actually starts the client, and cleared by
		/// GnssCorrectionClientStop.
		/// </summary>
		public DateTime? GnssCorrectionClientStartDateTime = null;

		/// <summary>
		/// Keeps the polling loop of RequestEnableBluetooth running; CancelEnableBluetooth clears
		/// it to end the loop.
		/// </summary>
		private bool IsRequestingBluetooth { get; set; }
		/// <summary>
		/// StartBluetoothSpp refuses to connect while this is false.
		/// </summary>
		public bool IsBluetoothAvailable { get; set; }
		private BluetoothAdapter BluetoothAdapter { get; set; }

		private BluetoothSppHandler BluetoothSppHandler { get; set; } = null;

        private BluetoothSppService BluetoothSppService { get; set; }

		public AgriBusProduct DeviceType { get; private set; }

		private const string PRODUCT_ID_G2 = "G2";
		private const string PRODUCT_ID_GMINIR = "GMiniR";

		/// <summary>
		/// Null when the SPP service holds no device or the device reports no name.
		/// </summary>
		public string DeviceName
		{
			get
			{
				return this.BluetoothSppService.BluetoothDevice?.Name;
			}
		}
		
		/// <summary>
		/// True for the whole of EspUpdate or UpdateFirm and reset in their finally blocks;
		/// RequestDeviceInfo sends no G2 queries while it is set.
		/// </summary>
		public bool UpdateInProgress { get; set; } = false;

		/// <summary>
		/// Receives the transfer progress of either update as a whole percent, reaching 100 after
		/// the last block.
		/// </summary>
		public Action<int> OnUpdateProgress { get; set; }

		/// <summary>
		/// A single fixed file in the app's files directory. Both update paths unzip into it and
		/// then read it back, and each update overwrites it.
		/// </summary>
		private string UnzippedLocalFilePath
		{
			get
			{
				return Path.Combine(GToolsApplication.FilesDir.Path, LOCAL_FILE_NAME);
            }
		}
		public GnssCorrectionClient GnssCorrectionClient { get; set; } = new GnssCorrectionClient();

		/// <summary>
		/// CurrentGnssStatus is refreshed from Gnss1Properties after every handled message.
		/// Gnss1Properties takes plain NMEA sentences and NAV-PVT from GNSS_1; Gnss2Properties
		/// takes NAV-PVT from GNSS_2.
		/// </summary>
		public GnssProperties CurrentGnssStatus { get; } = new GnssProperties();
		public GnssProperties Gnss1Properties { get; } = new GnssProperties();
		public GnssProperties Gnss2Properties { get; } = new GnssProperties();


		public VersionComparatorUtility VersionComparatorUtility { get; } = new VersionComparatorUtility();

		/// <summary>
		/// Holds received acks so that SendMessageWithAckAsync can wait for the one that matches
		/// the command it sent.
		/// </summary>
		private AckMessageQueue _ackMessageQueue = new AckMessageQueue();
		/// <summary>
		/// Keeps the incoming byte stream across OnReceived calls and hands out decoded messages
		/// from it.
		/// </summary>
		private MessageDecoder _messageDecoder = new MessageDecoder();
		/// <summary>
		/// These decoded UBX messages are overwritten in place by
		/// HandleAgriBusSerialDataUbloxMessage, so readers see the latest one received of each
		/// kind.
		/// </summary>
		public UbxNavHpposEcefMessage UbxNavHpposEcefMessage { get; } = new UbxNavHpposEcefMessage();
		public UbxCfgValgetMessage UbxCfgValgetMessage { get; } = new UbxCfgValgetMessage();
		public UbxNavSvinMessage UbxNavSvinMessage { get; } = new UbxNavSvinMessage();
		public UbxNavStatusMessage UbxNavStatusMessage { get; } = new UbxNavStatusMessage();
		public UbxNavPvtMessage UbxNavPvtMessage { get; } = new UbxNavPvtMessage();
		/// <summary>
		/// One NAV-SAT buffer per receiver, chosen by the source address of the message that
		/// carries it.
		/// </summary>
		public UbxNavSatMessage UbxNavSatMessageGnss1 { get; } = new UbxNavSatMessage();
		public UbxNavSatMessage UbxNavSatMessageGnss2 { get; } = new UbxNavSatMessage();

		/// <summary>
		/// A single reused instance: every incoming ack overwrites it before it is registered with
		/// the queue.
		/// </summary>
		private AckMessage _ackMessage = new AckMessage();

		/// <summary>
		/// Cached replies to the device info requests. The nullable getters below hide them once
		/// CheckTimeout reports them stale.
		/// </summary>
		private DeviceSerialNumberMessage _deviceSerialNumberResponse = new DeviceSerialNumberMessage();
		private DeviceImeiMessage _deviceImeiResponse = new DeviceImeiMessage();
		private DeviceImsiMessage _deviceImsiResponse = new DeviceImsiMessage();
		private RtkModeMessage _deviceRtkModeResponse = new RtkModeMessage();
		private DeviceAppModeMessage _deviceAppModeResponse = new DeviceAppModeMessage();

		/// <summary>
		/// SetRtkMode reads this to decide whether the caster link may be switched on.
		/// </summary>
		public GnssCorrectionSettingsMessage GnssCorrectionSettingsResponse { get; set; } = new GnssCorrectionSettingsMessage();

		private GnssCorrectionServiceStatusMessage _ntripStatusResponse = new GnssCorrectionServiceStatusMessage();

		/// <summary>
		/// SetRtkMode uses the SSID in WiFiConfigsResponse to decide whether to switch the NTRIP
		/// link on.
		/// </summary>
		public WiFiStatusMessage WiFiStateResponse { get; set; } = new WiFiStatusMessage();
		public WiFiConfigsMessage WiFiConfigsResponse { get; set; } = new WiFiConfigsMessage();
		public WiFiSearchMessage WiFiSearchResponse { get; set; } = new WiFiSearchMessage();
		/// <summary>
		/// The ESP slot also receives version replies from MAIN, which is where a GMiniR is asked;
		/// SetWiFiConfigs reads it.
		/// </summary>
		public FwVersionMessage DeviceFwVersionResponseEsp { get; set; } = new FwVersionMessage();
		public FwVersionMessage DeviceFwVersionResponseNxp { get; set; } = new FwVersionMessage();

		/// <summary>
		/// HandleAgriBusMessage overwrites NxpUpdateStatusMessage and points
		/// LastNxpUpdateStatusMessage at that same object. WaitFWUpdateStatus clears the latter to
		/// null and takes its becoming non-null again as the arrival of a new status.
		/// </summary>
		NxpUpdateStatusMessage NxpUpdateStatusMessage = new NxpUpdateStatusMessage();
		NxpUpdateStatusMessage LastNxpUpdateStatusMessage = new NxpUpdateStatusMessage();

		public AgriBusGToolsService(AgriBusGToolsApplication GToolsApplication)
		{
			this.GToolsApplication = GToolsApplication;
			this.RemoteConfig = new RemoteConfigSettings();
			this.ConnectSession = new ConnectSession(GToolsApplication);
			// Each change to signed-in re-fetches the remote config and reschedules the base
			// station job; that job needs UserInfo to be available.
			this.ConnectSession.NetworkStatusChanged += (object sender, EventArgs e) =>
			{
				if (this.ConnectSession.NetworkStatus == NetworkStatusEnum.SignedIn)
				{
					this.RemoteConfig.ReFetchAndActivate();
					ScheduleCheckMyBaseStationStatus();
				}
			};


			BluetoothAdapter = BluetoothUtil.GetBluetoothAdapter(GToolsApplication);
			this.BluetoothSppHandler = new BluetoothSppHandler(this, GToolsApplication);
			this.BluetoothSppService = new BluetoothSppService(this.BluetoothSppHandler);
			// Makes this service the receiver of SPP data, through OnReceived.
			this.BluetoothSppService.RxDataHandler = this;

			// Runs without end and is never awaited, refreshing the network state once a second.
			Task task = Task.Run(async () =>
			{
				while (true)
				{
					await Task.Delay(1000);
					this.ConnectSession.UpdateNetworkState(null);
				}
            });
		}

		/// <summary>
		/// Schedules the background check of the signed-in user's base station (the user name is its
		/// mount point name); a new sign-in replaces the job. Without account data nothing is scheduled.
		/// </summary>
		private void ScheduleCheckMyBaseStationStatus()
		{
			string username = this.UserInfo?.UserName;
			if (username == null)
			{
				return;
			}
			PersistableBundle extras = new PersistableBundle();
			extras.PutString("username", username);
			JobInfo jobInfo = GToolsApplication.CreateJobBuilderUsingJobId<CheckMyBaseStationStatus>((int)JobSchedulerHelper.JobSchedulerJobId.CheckMyBaseStationStatus, CheckMyBaseStationStatus.JOB_INTERVAL_MILLIS)
				.SetExtras(extras)
				.Build();
			((JobScheduler)GToolsApplication.GetSystemService(Context.JobSchedulerService)).Schedule(jobInfo);
		}

		/// <summary>
		/// Starts a background loop that keeps IsBluetoothAvailable in step with the adapter until
		/// CancelEnableBluetooth is called. With no adapter the loop never sets the flag.
		/// </summary>
		public void RequestEnableBluetooth(Android.App.Activity Activity)
		{
			this.IsRequestingBluetooth = true;
			Task.Run(async () =>
			{
				// count goes up once per second, so the adapter is checked on ticks 0, 5, 10 and
				// so on, about every five seconds. Each check that finds Bluetooth off launches
				// the platform's enable prompt again, with request code 2.
				uint count = 0;
				while (this.IsRequestingBluetooth)
				{
					if (count % 5 == 0 && this.BluetoothAdapter != null)
					{
						if (!this.BluetoothAdapter.IsEnabled)
						{
							this.IsBluetoothAvailable = false;
							Intent intent = new Intent("android.bluetooth.adapter.action.REQUEST_ENABLE");
							Activity.StartActivityForResult(intent, 2);
						}
						else
						{
							this.IsBluetoothAvailable = true;
						}
					}
					count++;
					await Task.Delay(1000);
				}
			});
		}

		public void CancelEnableBluetooth()
		{
			this.IsRequestingBluetooth = false;
		}

		/// <summary>
		/// Records the device type first, so ProductId and the request methods follow it even when
		/// no connection is opened. Switching to a device with another address stops the current
		/// link. A connect is attempted only for a bonded device with an address, and only while no
		/// link is up.
		/// </summary>
		public void StartBluetoothSpp(AgriBusProduct deviceType, BluetoothDevice device)
		{
			if (!this.IsBluetoothAvailable || this.BluetoothSppService == null || device == null || deviceType == AgriBusProduct.none)
			{
				return;
			}
			this.DeviceType = deviceType;

			if (this.BluetoothSppService.BluetoothDevice != null && device.Address != this.BluetoothSppService.BluetoothDevice.Address)
			{
				this.BluetoothSppService.Stop();
			}

			if (this.BluetoothAdapter != null && !string.IsNullOrEmpty(device.Address) && device.BondState == Bond.Bonded && !this.BluetoothSppService.IsConnected)
			{
				this.BluetoothSppService.Connect(device, BluetoothPrefix.IsAgriBusDevice(device.Name));
			}
		}

		public void StopBluetoothSpp()
		{
			if (this.BluetoothSppService == null)
			{
				return;
			}
			this.BluetoothSppService.Stop();
		}

        /// <summary>
        /// Toasts must be shown from the UI thread, so the call is posted to the main looper and
        /// may run after this method returns.
        /// </summary>
        public void ShowCustomToast(string msg, ToastLength length)
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                Toast.MakeText(GToolsApplication.ApplicationContext, msg, length).Show();
            });
        }

		/// <summary>
		/// Set as the correction client's callback: each RTCM message from the caster is written to
		/// the device as received, without waiting for an ack.
		/// </summary>
		public async Task OnRtcmMessageReceived(RtcmMessage rtcmMessage)
		{
			await SendMessageAsync(rtcmMessage);
		}

		/// <summary>
		/// The caster settings are applied on every call, but the client starts only for a
		/// signed-in user. In that case it uses the account's mount point credentials and the
		/// session token, and records the start time.
		/// </summary>
		public void GnssCorrectionClientStart()
		{
			GnssCorrectionClient.Protocol = GnssCorrectionClient.ConnectionProtocol.NtripV1;
			GnssCorrectionClient.Host = "caster.ntrip-service.example";
			GnssCorrectionClient.Port = 2101;
			GnssCorrectionClient.Mountpoint = "RRSGD";
			GnssCorrectionClient.ForceNmeaSend = true;

			GnssCorrectionClient.OnReceivedRtcmMessageAsync = OnRtcmMessageReceived;

			if (this.ConnectSession.IsSignedIn)
			{
				AgriBusCaster agriBusCaster = AgriBusCaster.GetMountPointAndPassword(this.UserInfo);
				GnssCorrectionClient.Username = agriBusCaster.Username;
				GnssCorrectionClient.Password = agriBusCaster.Password;
				GnssCorrectionClient.AccessToken = this.ConnectSession.AccessToken;

				GnssCorrectionClient.Start();
				this.GnssCorrectionClientStartDateTime = DateTime.Now;
			}
		}

		public void GnssCorrectionClientStop()
		{
			GnssCorrectionClient.Stop();
			this.GnssCorrectionClientStartDateTime = null;
		}

		/// <summary>
		/// Queries the same fixed caster for its source table. Returns null when the list is empty
		/// or when a socket or IO error occurs; any other exception reaches the caller.
		/// </summary>
		public static async Task<List<GnssCorrectionClient.SourceTableParameters>> GetMountpoint()
		{
			string host = "caster.ntrip-service.example";
			ushort port = 2101;
			List<GnssCorrectionClient.SourceTableParameters> list;
			try
			{
				list = await GnssCorrectionClient.NtripGetSourcetableAsync(host, port, CancellationToken.None);
			}
			catch (Exception e) when (e is System.Net.Sockets.SocketException || e is IOException)
			{
				// A failed fetch (no network, the caster not reached) is reported as null.
				return null;
			}
			if (list != null && list.Count > 0)
			{
				return list;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Empty for any device type other than g2 and gminir, including none before a device has
		/// been started.
		/// </summary>
		public string ProductId
		{
			get
			{
				switch (DeviceType)
				{
					case AgriBusProduct.g2:
						return PRODUCT_ID_G2;
					case AgriBusProduct.gminir:
						return PRODUCT_ID_GMINIR;
					default:
						return string.Empty;
				}
			}
        }

        /// <summary>
        /// The steps run in a fixed order and stop at the first failure, each with its own code:
        /// switching off the GMiniR links, finding and unzipping the asset, checking the size limit
        /// and the digest, sending the start command, the chunked transfer, then the finish
        /// command. Any exception gives OtherErrors, and UpdateInProgress is cleared on every exit.
        /// The links switched off at the start are not switched back on here.
        /// </summary>
        public async Task<EspUpdateErrorCode> EspUpdate(String filePath, CancellationToken cancellationToken)
		{
			try
			{
				this.UpdateInProgress = true;
				// ＲＴＫを停止する。
				if (this.DeviceType == AgriBusProduct.gminir)
				{
					if (!await this.SetOnOff(AddressEnum.NTRIP, OnOffEnum.Off, cancellationToken))
					{
						return EspUpdateErrorCode.OtherErrors;
					}
					if (!await this.SetOnOff(AddressEnum.NTRIP_CASTER, OnOffEnum.Off, cancellationToken))
					{
						return EspUpdateErrorCode.OtherErrors;
					}
				}

				if (!FileUtility.IsExistAssetsFile(this.GToolsApplication, filePath))
				{
					return EspUpdateErrorCode.FileExist;
				}

				// The returned length is the size of the unzipped data. It is also sent in the
				// start command and used as the progress divisor.
				uint length = FileUtility.UnzipAssetsFileToLocalFile(this.GToolsApplication, filePath, this.UnzippedLocalFilePath);
				if (length > ESP_FW_MAX_SIZE)
				{
					return EspUpdateErrorCode.FileSize;
				}

				byte[] md5;
				md5 = FileUtility.GetLocalFileMD5(this.UnzippedLocalFilePath);
				// BitConverter.ToString yields dash-separated upper-case hex pairs. Removing the
				// dashes leaves the 32-character form whose length CompareMD5 checks.
				if (md5 == null || md5.Length != 16 || !CompareMD5(filePath, BitConverter.ToString(md5).Replace("-", "")))
				{
					return EspUpdateErrorCode.MD5;
				}

				if (!await this.FwUpdateStartFinish(EspUpdateStartFinishCommandMessage.EspUpdateCommandEnum.StartUpdate, length, md5, cancellationToken))
				{
					return EspUpdateErrorCode.StartUpdate;
				}

				if (!await this.FwBinaryTransfer(filePath, length, cancellationToken))
				{
					return EspUpdateErrorCode.TransferData;
				}

				// The finish command reuses the start message layout, with zero length and sixteen
				// zero bytes in place of the digest.
				if (!await FwUpdateStartFinish(EspUpdateStartFinishCommandMessage.EspUpdateCommandEnum.FinishUpdate, 0, new byte[16], cancellationToken))
				{
					return EspUpdateErrorCode.FinishUpdate;
				}
				return EspUpdateErrorCode.NoError;
			}
			catch (Exception)
			{
				return EspUpdateErrorCode.OtherErrors;
			}
			finally
			{
				this.UpdateInProgress = false;
			}
		}

		/// <summary>
		/// One attempt, with a ten-second wait for the ack.
		/// </summary>
		private async Task<bool> FwUpdateStartFinish(EspUpdateStartFinishCommandMessage.EspUpdateCommandEnum cmd, uint length, byte[]? md5, CancellationToken cancellationToken)
		{
			EspUpdateStartFinishCommandMessage commandMessage = new EspUpdateStartFinishCommandMessage(cmd, length, md5);
			return await SendMessageWithAckAsync(commandMessage, 10000, 1, cancellationToken);
		}

		/// <summary>
		/// Sends the unzipped file in ESP_FW_SPLIT_SIZE-byte chunks numbered from 0, and each chunk
		/// needs an ack within 5 s on a single attempt. Example: a 5000-byte file goes as 2048,
		/// 2048 and 904 bytes and reports 40, 81 and 100 percent. Under the 16,000,000-byte cap,
		/// the written byte count times 100 stays within uint.
		/// </summary>
		private async Task<bool> FwBinaryTransfer(string filePath, uint filesize, CancellationToken cancellationToken)
		{
			byte[] tmp = new byte[ESP_FW_SPLIT_SIZE];
			using (FileStream fs = new FileStream(this.UnzippedLocalFilePath, FileMode.Open, FileAccess.Read))
			{
				uint index = 0;
				uint totalWrittenLength = 0;
				int length;
				while ((length = await fs.ReadAsync(tmp, 0, tmp.Length, cancellationToken)) > 0)
				{
					EspUpdateBinaryTransferCommandMessage binaryTransferCommandMessage = new EspUpdateBinaryTransferCommandMessage(index++, tmp.AsSpan(0, length));
					if (!await SendMessageWithAckAsync(binaryTransferCommandMessage, 5000, 1, cancellationToken))
					{
						return false;
					}
					totalWrittenLength += (uint)length;
					OnUpdateProgress?.Invoke((int)((totalWrittenLength * 100) / filesize));
				}
			}
			return true;
		}

		/// <summary>
		/// Accepts the file only when the last eight characters of its lower-cased name, without
		/// extension, equal the last eight of the 32-digit digest. Example: an asset named
		/// fw_12345678.zip matches any digest ending in 12345678. A null or empty path, or a digest
		/// of any other length, is rejected.
		/// </summary>
		private static bool CompareMD5(string path, string md5)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			if (md5.Length != 32)
			{
				return false;
			}

			string fileName = Path.GetFileNameWithoutExtension(path).ToLower();

			md5 = md5.ToLower();
			if (fileName.Substring(fileName.Length - 8) == md5.Substring(24))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Null when CheckTimeout reports the last serial number reply as stale under
		/// MESSAGE_TIMEOUT. The same rule holds for the IMEI, IMSI, mode and NTRIP status getters
		/// below.
		/// </summary>
		public string? DeviceSerialNumber
		{
			get
			{
				if (_deviceSerialNumberResponse.CheckTimeout(MESSAGE_TIMEOUT))
				{
					return null;
				}
				return _deviceSerialNumberResponse.SerialNumber;
			}
		}

		public string? DeviceImei
		{
			get
			{
				if (_deviceImeiResponse.CheckTimeout(MESSAGE_TIMEOUT))
				{
					return null;
				}
				return _deviceImeiResponse.Imei;
			}
		}

		public string? DeviceImsi
		{
			get
			{
				if (_deviceImsiResponse.CheckTimeout(MESSAGE_TIMEOUT))
				{
					return null;
				}
				return _deviceImsiResponse.Imsi;
			}
		}

		public DeviceModeEnum? DeviceMode
		{
			get
			{
				if (_deviceRtkModeResponse.CheckTimeout(MESSAGE_TIMEOUT))
				{
					return null;
				}
				return _deviceRtkModeResponse.Mode;
			}
		}

		public GnssCorrectionServiceStatusMessage.NtripStatusEnum? NtripStatus
		{
			get
			{
				if (_ntripStatusResponse.CheckTimeout(MESSAGE_TIMEOUT))
				{
					return null;
				}
				return _ntripStatusResponse.Status;
			}
		}

		/// <summary>
		/// Runs synchronously: it appends the bytes and handles every message the decoder can now
		/// return before the task completes.
		/// </summary>
		public async Task OnReceived(ReadOnlyMemory<byte> buffer)
		{
			this._messageDecoder.AppendByteArray(buffer.Span);

			DoHandleMessage();

			await Task.CompletedTask;
		}

		/// <summary>
		/// Requests are only written, not acknowledged. The replies arrive later through OnReceived
		/// and refresh the cached response objects. A G2 is skipped while an update runs, a GMiniR
		/// is not, and other device types send nothing.
		/// </summary>
		public async Task RequestDeviceInfo(bool requestWiFiSearch)
		{
			switch (this.DeviceType)
			{
				case AgriBusProduct.g2:
					if (!this.UpdateInProgress)
					{
						await RequestDeviceSerialNumber(AddressEnum.MAIN);
						await RequestDeviceFwVersion(AddressEnum.ESP);
						await RequestDeviceFwVersion(AddressEnum.NXP);
						await RequestDeviceAppMode(AddressEnum.NXP);
						await RequestDeviceImsi();
						await RequestDeviceImei();
						await RequestDeviceRtkMode();
						await RequestGnssCorrectionServiceStatus();
						await RequestGnssCorrectionServiceSettings();
						await RequestUbxCfgVal(UbxCfgKeyEnum.CFG_TMODE_MODE);
						await RequestUbxCfgVal(UbxCfgKeyEnum.CFG_TMODE_FIXED_POS_ACC);
					}
					break;
				case AgriBusProduct.gminir:
					await RequestDeviceSerialNumber(AddressEnum.MAIN);
					await RequestDeviceFwVersion(AddressEnum.MAIN);
					await RequestDeviceRtkMode();
					await RequestGnssCorrectionServiceStatus();
					await RequestGnssCorrectionServiceSettings();
					await RequestWiFiState();
					await RequestWiFiConfigs();
					if (requestWiFiSearch)
					{
						await RequestWiFiSearch();
					}
					await RequestUbxCfgVal(UbxCfgKeyEnum.CFG_TMODE_MODE);
					await RequestUbxCfgVal(UbxCfgKeyEnum.CFG_TMODE_FIXED_POS_ACC);
					break;
			}
		}

		/// <summary>
		/// A G2 is polled on both receivers, a GMiniR on GNSS_1 only.
		/// </summary>
		public async Task RequestSatelliteInfo()
		{
			switch (this.DeviceType)
			{
				case AgriBusProduct.g2:
					await RequestNavSat(AddressEnum.GNSS_1);
					await RequestNavSat(AddressEnum.GNSS_2);
					break;
				case AgriBusProduct.gminir:
					await RequestNavSat(AddressEnum.GNSS_1);
					break;
			}
		}

		/// <summary>
		/// Writes the first RawDataLength bytes of the message's binary data and returns the write
		/// result; no reply is awaited.
		/// </summary>
		private async Task<bool> SendMessageAsync(IBinaryMessage msg, CancellationToken cancellationToken = default)
		{
			return await this.BluetoothSppService.WriteAsync(msg.BinaryData, 0, msg.RawDataLength, cancellationToken);
		}

		/// <summary>
		/// Uses DEFAULT_WAITING_REPLY_TIME and DEFAULT_MESSAGING_RETRY_TIME, which give one second
		/// per try and three tries.
		/// </summary>
		private async Task<bool> SendMessageWithAckAsync(AgriBusMessage message, CancellationToken cancellationToken)
		{
			return await SendMessageWithAckAsync(message, DEFAULT_WAITING_REPLY_TIME, DEFAULT_MESSAGING_RETRY_TIME, cancellationToken);
		}

		/// <summary>
		/// Each try sends the message and then waits for a matching ack. A failed write moves
		/// straight to the next try, and any result other than ACK_OK, such as BUSY, counts the
		/// same as no reply. Example: with 2000 ms and 5 tries, a device that never answers takes
		/// about ten seconds before false is returned.
		/// </summary>
		private async Task<bool> SendMessageWithAckAsync(AgriBusMessage message, int millisecondsTimeout, int retryCount, CancellationToken cancellationToken)
		{
			for (int i = 0; i < retryCount; i++)
			{
				bool isSuccess = await SendMessageAsync(message, cancellationToken);
                if (!isSuccess)
                {
                    continue;
                }
				AckMessage ackMessage = await this._ackMessageQueue.WaitMatchedAsync(message, millisecondsTimeout, cancellationToken);
				if (ackMessage != null && ackMessage.Result == AckMessage.ResultEnum.ACK_OK)
				{
					return true;
				}
			}
			return false;
		}

        private async Task RequestDeviceAppMode(AddressEnum address)
        {
            await SendMessageAsync(new RequestMessage(MessageTypeEnum.DEVICE_APP_MODE, address));
        }

        private async Task RequestDeviceFwVersion(AddressEnum address)
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.DEVICE_FW_VERSION, address));
		}

		private async Task RequestDeviceImei()
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.DEVICE_IMEI, AddressEnum.LTE));
		}

		private async Task RequestDeviceImsi()
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.DEVICE_IMSI, AddressEnum.LTE));
		}

		private async Task RequestDeviceRtkMode()
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.DEVICE_RTK_MODE, AddressEnum.MAIN));
		}

		private async Task RequestDeviceSerialNumber(AddressEnum address)
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.DEVICE_SERIAL_NUMBER, address));
		}

		private async Task RequestDeviceSurveyIn()
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.DEVICE_SURVEY_IN, AddressEnum.MAIN));
		}

		private async Task RequestGnssCorrectionServiceSettings()
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.NTRIP_SETTINGS, AddressEnum.NTRIP_CASTER));
		}

		private async Task RequestGnssCorrectionServiceStatus()
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.NTRIP_STATUS, AddressEnum.NTRIP_CASTER));
		}

		private async Task RequestWiFiConfigs()
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.WIFI_CONFIGS, AddressEnum.NTRIP));
		}

		private async Task RequestWiFiSearch()
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.WIFI_SEARCH, AddressEnum.NTRIP));
		}

		private async Task RequestWiFiState()
		{
			await SendMessageAsync(new RequestMessage(MessageTypeEnum.WIFI_STATUS, AddressEnum.NTRIP));
		}

		/// <summary>
		/// Two-second ack wait, five tries; used to switch the NTRIP and caster links.
		/// </summary>
		public async Task<bool> SetOnOff(AddressEnum target, OnOffEnum onoff, CancellationToken cancellationToken)
		{
			OnOffCommandMessage commandMessage = new OnOffCommandMessage(target, onoff);
			return await SendMessageWithAckAsync(commandMessage, 2000, 5, cancellationToken);
		}

		/// <summary>
		/// After the mode is acknowledged, MOBILE_BASE turns both links off. Any other mode turns
		/// the NTRIP link on only if a Wi-Fi SSID has been cached, and the caster link only if the
		/// cached settings hold a host, port, path and password. These cached values come from
		/// earlier device info replies; without them the links are left alone and true is still
		/// returned.
		/// </summary>
		public async Task<bool> SetRtkMode(DeviceModeEnum mode, CancellationToken cancellationToken)
		{
			DeviceRtkModeCommandMessage commandMessage = new DeviceRtkModeCommandMessage(mode);
			if (!await SendMessageWithAckAsync(commandMessage, 2000, 5, cancellationToken))
			{
				return false;
			}

			if (mode == DeviceModeEnum.MOBILE_BASE)
			{
				// ＲＴＫを停止する。
				if (!await this.SetOnOff(AddressEnum.NTRIP, OnOffEnum.Off, cancellationToken))
				{
					return false;
				}
				if (!await this.SetOnOff(AddressEnum.NTRIP_CASTER, OnOffEnum.Off, cancellationToken))
				{
					return false;
				}
			}
			else
			{
				// 測量親機設置、測量子機設置、仮想基準局でＲＴＫを起動する。
				if (this.WiFiConfigsResponse != null && !string.IsNullOrEmpty(this.WiFiConfigsResponse.SSID))
				{
					if (!await this.SetOnOff(AddressEnum.NTRIP, OnOffEnum.On, cancellationToken))
					{
						return false;
					}
				}
				if (this.GnssCorrectionSettingsResponse != null &&
					!string.IsNullOrEmpty(this.GnssCorrectionSettingsResponse.Host) &&
					this.GnssCorrectionSettingsResponse.Port != 0 &&
					!string.IsNullOrEmpty(this.GnssCorrectionSettingsResponse.Path) &&
					!string.IsNullOrEmpty(this.GnssCorrectionSettingsResponse.Password))
				{
					if (!await this.SetOnOff(AddressEnum.NTRIP_CASTER, OnOffEnum.On, cancellationToken))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// All survey-in parameters go in one command, acknowledged with the same wait and tries as
		/// the other setters.
		/// </summary>
		public async Task<bool> SetSurveyIn(DeviceSurveyInModeEnum mode, uint svinMinDur, uint svinAccLimit, double lat, double lon, double height, double acc, CancellationToken cancellationToken)
		{
			DeviceSurveyInCommandMessage commandMessage = new DeviceSurveyInCommandMessage(mode, svinMinDur, svinAccLimit, lat, lon, height, acc);
			return await SendMessageWithAckAsync(commandMessage, 2000, 5, cancellationToken);
		}

		/// <summary>
		/// The reply lands in UbxCfgValgetMessage through the serial data path.
		/// </summary>
		private async Task RequestUbxCfgVal(UbxCfgKeyEnum key)
		{
			await SendMessageAsync(new UbxCfgValgetMessage(key));
		}

		/// <summary>
		/// forceNoGPSUpdate stays true except on a GMiniR whose ESP firmware value is above
		/// VersionValue(1, 5, 0, 0); a value equal to it still keeps true. A G2 always sends true.
		/// After the configs are acked, the NTRIP link is switched on.
		/// </summary>
		public async Task<bool> SetWiFiConfigs(string ssid, string password, CancellationToken cancellationToken)
		{
			bool forceNoGPSUpdate = true;
			if (this.DeviceType == AgriBusProduct.gminir)
			{
				uint firmwareVersionCheckValue = FwVersionMessage.VersionValue(1, 5, 0, 0);
				uint firmwareVersionValue = this.DeviceFwVersionResponseEsp == null ? 0 : this.DeviceFwVersionResponseEsp.FirmwareVersionValue;
				if (firmwareVersionCheckValue < firmwareVersionValue)
				{
					forceNoGPSUpdate = false;
				}
			}

			WiFiConfigsMessage commandMessage = new WiFiConfigsMessage(ssid, password, forceNoGPSUpdate);
			if (!await SendMessageWithAckAsync(commandMessage, 2000, 5, cancellationToken))
			{
				return false;
			}
			return await SetOnOff(AddressEnum.NTRIP, OnOffEnum.On, cancellationToken);
		}

		/// <summary>
		/// The settings must be acked first; only then is the caster link switched on, and a
		/// failure at either step returns false.
		/// </summary>
		public async Task<bool> SetNtripConfigs(string host, ushort port, string mntpnt, string username, string password, bool uploadUbxRaw, CancellationToken cancellationToken)
		{
			GnssCorrectionSettingsMessage commandMessage = new GnssCorrectionSettingsMessage(MessageFunctionEnum.COMMAND);
			commandMessage.Host = host;
			commandMessage.Path = mntpnt;
			commandMessage.Port = port;
			commandMessage.UserName = username;
			commandMessage.Password = password;
			commandMessage.IsUploadUbxRawToCaster = uploadUbxRaw;

			commandMessage.UpdateBinaryData();
			commandMessage.UpdateCrc24();

			if (!await SendMessageWithAckAsync(commandMessage, 2000, 5, cancellationToken))
			{
				return false;
			}
			if (!await SetOnOff(AddressEnum.NTRIP_CASTER, OnOffEnum.On, cancellationToken))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The NAV-SAT reply is stored in the buffer of whichever receiver sent it.
		/// </summary>
		private async Task RequestNavSat(AddressEnum dstAddress)
		{
			await SendMessageAsync(new UbxPollingMessage(UbloxMessage.UbxNAV.SAT, dstAddress));
		}

		public bool IsLegacyRtcmGenerationSupported
		{
			get
			{
				return this.DeviceFwVersionResponseEsp.CheckVersionGreaterOrEqual(9, 9, 9, 9);
			}
		}

		/// <summary>
		/// Drains the decoder, ending when GetNextMessage yields no message.
		/// </summary>
		private void DoHandleMessage()
		{
			while (true)
			{
				IBinaryMessage? message = null;
				_messageDecoder.GetNextMessage(ref message);
				if (message == null)
				{
					break;
				}

				HandleMessage(message);
			}
		}

		/// <summary>
		/// AgriBus messages and plain NMEA sentences are routed separately; plain NMEA is always
		/// treated as coming from GNSS_1.
		/// </summary>
		private void HandleMessage(IBinaryMessage msg)
		{
			if (msg is AgriBusMessage agrimsg)
			{
				HandleAgriBusMessage(agrimsg);
			}
			else if (msg is Nmea0183Message nmmsg)
			{
				HandleNmeaMessage(nmmsg, this.Gnss1Properties);
			}

			// After every message the GGA sentence, when active and with a fix quality above 0 in
			// field 6, is forwarded to the caster. An empty or unreadable quality field counts as no fix.
			CurrentGnssStatus.UpdateWith(this.Gnss1Properties);

			if (CurrentGnssStatus.GxggaMessageRxStatus.IsActive)
			{
				string[] strGxggaMessage = CurrentGnssStatus.LastGxggaMessage.Split(',');
				// Example: in $GPGGA,120000,3500.000,N,13900.000,E,4,12,... field 6 is 4, so the
				// sentence is passed on; a 0 there would stop it.
				if (strGxggaMessage != null && strGxggaMessage.Length >= 7 && int.TryParse(strGxggaMessage[6], out int fixQuality) && fixQuality > 0)
				{
					GnssCorrectionClient.NtripUpdateNmea(CurrentGnssStatus.LastGxggaMessage);
				}
			}
		}

		/// <summary>
		/// Acks refill the shared ack object and go to the queue. Other messages are taken only
		/// when their function is MESSAGE, and are stored by type. Messages from GNSS_1 or GNSS_2
		/// carry that receiver's properties and NAV-SAT buffer; from any other source both stay
		/// null.
		/// </summary>
		private void HandleAgriBusMessage(AgriBusMessage msg)
		{

			if (msg.MessageFunction == MessageFunctionEnum.ACK)
			{
				_ackMessage.OverWriteWith(msg);
				_ackMessageQueue.RegisterAckMessage(_ackMessage);

				switch (_ackMessage.Result)
				{
					case AckMessage.ResultEnum.ACK_OK:
						break;
					case AckMessage.ResultEnum.INVALID_CHECKSUM:
						break;
					case AckMessage.ResultEnum.INVALID_ADDRESS:
						break;
					case AckMessage.ResultEnum.ADDRESS_NOT_FOUND:
						break;
					case AckMessage.ResultEnum.INVALID_LENGTH:
						break;
					case AckMessage.ResultEnum.INVALID_FUNCTION:
						break;
					case AckMessage.ResultEnum.TYPE_NOT_FOUND:
						break;
					case AckMessage.ResultEnum.INVALID_MESSAGE:
						break;
					case AckMessage.ResultEnum.PARAMETER_VALUE_ERROR:
						break;
					case AckMessage.ResultEnum.BUSY:
						break;
					case AckMessage.ResultEnum.OTHER_ERROR:
						break;
				}
				return;
			}
			else
			{
				GnssProperties? propForMessagesFromGnss1or2 = null;
				UbxNavSatMessage? satMessageForMessagedFromGnss1or2 = null;
				switch (msg.SourceAddress)
				{
					case AddressEnum.GNSS_1:
						propForMessagesFromGnss1or2 = this.Gnss1Properties;
						satMessageForMessagedFromGnss1or2 = this.UbxNavSatMessageGnss1;
						break;
					case AddressEnum.GNSS_2:
						propForMessagesFromGnss1or2 = this.Gnss2Properties;
						satMessageForMessagedFromGnss1or2 = this.UbxNavSatMessageGnss2;
						break;
				}

				if (msg.MessageFunction == MessageFunctionEnum.MESSAGE)
				{
					switch (msg.MessageType)
					{
						case MessageTypeEnum.SERIAL_DATA:
							HandleAgriBusSerialDataMessage(msg, propForMessagesFromGnss1or2, satMessageForMessagedFromGnss1or2);
							break;

						case MessageTypeEnum.NXP_UPDATE_STATUS:
							this.NxpUpdateStatusMessage.OverWriteWith(msg);
							this.LastNxpUpdateStatusMessage = this.NxpUpdateStatusMessage;
							break;

						case MessageTypeEnum.NTRIP_STATUS:
							this._ntripStatusResponse.OverWriteWith(msg);
							break;

						case MessageTypeEnum.NTRIP_SETTINGS:
							this.GnssCorrectionSettingsResponse.OverWriteWith(msg);
							break;

						case MessageTypeEnum.WIFI_STATUS:
							this.WiFiStateResponse.OverWriteWith(msg);
							break;

						case MessageTypeEnum.WIFI_CONFIGS:
							this.WiFiConfigsResponse.OverWriteWith(msg);
							break;

						case MessageTypeEnum.WIFI_SEARCH:
							this.WiFiSearchResponse.OverWriteWith(msg);
							break;

						case MessageTypeEnum.DEVICE_FW_VERSION:
							// MAIN and ESP versions share one slot; NXP has its own.
							if (msg.SourceAddress == AddressEnum.MAIN || msg.SourceAddress == AddressEnum.ESP)
							{
								this.DeviceFwVersionResponseEsp.OverWriteWith(msg);
							}
							else if (msg.SourceAddress == AddressEnum.NXP)
							{
								this.DeviceFwVersionResponseNxp.OverWriteWith(msg);
							}
							break;

						case MessageTypeEnum.DEVICE_APP_MODE:
							this._deviceAppModeResponse.OverWriteWith(msg);
							break;
						case MessageTypeEnum.DEVICE_RTK_MODE:
							this._deviceRtkModeResponse.OverWriteWith(msg);
							break;
						case MessageTypeEnum.DEVICE_IMSI:
							this._deviceImsiResponse.OverWriteWith(msg);
							break;
						case MessageTypeEnum.DEVICE_IMEI:
							this._deviceImeiResponse.OverWriteWith(msg);
							break;
						case MessageTypeEnum.DEVICE_SERIAL_NUMBER:
							this._deviceSerialNumberResponse.OverWriteWith(msg);
							break;
					}
				}
				return;
			}
		}

		private void HandleNmeaMessage(Nmea0183Message nmea0183Message, GnssProperties gnssProperties)
		{
			string message = nmea0183Message.Message;
			Nmea0183Decoder.DecodeMessage(gnssProperties, message, false);
		}

		/// <summary>
		/// Only the first two payload bytes are inspected to pick the format; a payload that starts
		/// with neither pattern is ignored.
		/// </summary>
		private void HandleAgriBusSerialDataMessage(AgriBusMessage msg, GnssProperties? gnssProperties, UbxNavSatMessage? satMessage)
		{
			/* シリアルデータメッセージのペイロードに入っているのはUbxメッセージだけ */
			byte syncChar1 = msg.Payload[0];
			byte syncChar2 = msg.Payload[1];

			if (syncChar1 == '$')
			{
				/* NMEAメッセージのデコードは GNSS 統合機能で処理するため、HandleMessage の Nmea0183Message で処理する */
			}
			else if (syncChar1 == 0xB5 && syncChar2 == 0x62)
			{
				// B5 62 is the UBX sync pair.
				HandleAgriBusSerialDataUbloxMessage(msg, gnssProperties, satMessage);
			}
		}

		/// <summary>
		/// UBX layout inside the payload: byte 2 is the class, byte 3 the id, and bytes 4 and 5 the
		/// little-endian length. Example: 0x5C, 0x00 gives 92. NAV-PVT and NAV-SVIN are stored only
		/// when that length equals the expected one, and NAV or CFG kinds not listed are ignored.
		/// </summary>
		private void HandleAgriBusSerialDataUbloxMessage(AgriBusMessage msg, GnssProperties? gnssProperties, UbxNavSatMessage? satMessage)
		{
			UbloxMessage.UbxClass cls = (UbloxMessage.UbxClass)msg.Payload[2];
			int lengthLimit = msg.Payload[4] | msg.Payload[5] << 8;

			if (cls == UbloxMessage.UbxClass.NAV)
			{
				UbloxMessage.UbxNAV navMsgId = (UbloxMessage.UbxNAV)msg.Payload[3];

				switch (navMsgId)
				{
					case UbloxMessage.UbxNAV.STATUS:
						this.UbxNavStatusMessage.OverWriteWith(msg);
						break;

					case UbloxMessage.UbxNAV.PVT:
						if (lengthLimit == UbxNavPvtMessage.UBLOX_MESSAGE_LENGTH)
						{
							this.UbxNavPvtMessage.OverWriteWith(msg);

							// Only PVT from GNSS_1 or GNSS_2 feeds the receiver properties; from
							// other sources only the shared message is updated.
							if (gnssProperties != null)
							{
								gnssProperties.NumOfSats = (int)this.UbxNavPvtMessage.NumOfSats;
								gnssProperties.Hdop = this.UbxNavPvtMessage.Hdop;
								gnssProperties.SingleAntennaHeading = this.UbxNavPvtMessage.Heading;
								gnssProperties.SingleAntennaVelocity = this.UbxNavPvtMessage.Velocity;
								gnssProperties.SingleAntennaHeadingAndVelocityStatus.Update();

								gnssProperties.GnssStatus = this.UbxNavPvtMessage.GnssStatus;
							}
						}
						break;

					case UbloxMessage.UbxNAV.HPPOSECEF:
						if (true)
						{
							this.UbxNavHpposEcefMessage.OverWriteWith(msg);
						}
						break;
					case UbloxMessage.UbxNAV.SVIN:
						if (lengthLimit == UbxNavSvinMessage.UBLOX_MESSAGE_LENGTH)
						{
							this.UbxNavSvinMessage.OverWriteWith(msg);
						}
						break;

					case UbloxMessage.UbxNAV.SAT:
						if (true)
						{
							satMessage?.OverWriteWith(msg);
						}
						break;
				}
			}
			else if (cls == UbloxMessage.UbxClass.CFG)
			{
				UbloxMessage.CFG cfgMsgId = (UbloxMessage.CFG)msg.Payload[3];

				switch (cfgMsgId)
				{
					case UbloxMessage.CFG.VALGET:
						this.UbxCfgValgetMessage.OverWriteWith(msg);
						break;
				}
			}
		}

		public async Task<NxpUpdateErrorCode> NxpUpdateFirmware(String filePath, CancellationToken cancellationToken)
		{
			return await UpdateFirm(filePath, NxpUpdateCommandMessage.UpdateTypeEnum.Firmware, cancellationToken);
		}

		public async Task<NxpUpdateErrorCode> NxpUpdateBootLoader(String filePath, CancellationToken cancellationToken)
		{
			return await UpdateFirm(filePath, NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader, cancellationToken);
		}


		/// <summary>
		/// The shared NXP update path. It needs a fresh app mode reply (CheckTimeout within 2000
		/// ms) and refuses a bootloader update while the device is already in bootloader mode. It
		/// then sends the start command, waits for the device state, streams the file and ends with
		/// a Completed command. Any exception ends in OtherErrors, and UpdateInProgress is cleared
		/// on every exit.
		/// </summary>
		private async Task<NxpUpdateErrorCode> UpdateFirm(String filePath, NxpUpdateCommandMessage.UpdateTypeEnum updateType, CancellationToken cancellationToken)
		{
			try
			{
				this.UpdateInProgress = true;
				if (!FileUtility.IsExistAssetsFile(this.GToolsApplication, filePath))
				{
					return NxpUpdateErrorCode.FileExist;
				}

				NxpUpdateCommandMessage NxpUpdateCommandMessage = new NxpUpdateCommandMessage();
				NxpUpdateDataMessage NxpUpdateDataMessage = new NxpUpdateDataMessage();
				NxpUpdateCommandMessage.DestinationAddress = AddressEnum.NXP;
				NxpUpdateDataMessage.DestinationAddress = AddressEnum.NXP;

				//　１．アプリケーションモードまたはブートモードか確認
				if (this._deviceAppModeResponse.CheckTimeout(2000))
				{
					return NxpUpdateErrorCode.DeviceAppModeResponse;
				}

				bool isInBootloaderMode = this._deviceAppModeResponse.IsInBootloaderMode();

				//　ブートモードにもかかかわらず、ブートローダ更新回避
				if (isInBootloaderMode && (updateType == NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader))
				{
					return NxpUpdateErrorCode.BootloaderOnlyUpdateFirmware;
				}

				try
				{
					uint fileLength = FileUtility.UnzipAssetsFileToLocalFile(this.GToolsApplication, filePath, this.UnzippedLocalFilePath);

				// ２．ファイルの割り出しと、最初の更新コマンド
				NxpUpdateCommandMessage.ComandType = NxpUpdateCommandMessage.CommandTypeEnum.Start_Update;
					NxpUpdateCommandMessage.FileSize = fileLength;
					if (updateType == NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader)
					{
						NxpUpdateCommandMessage.UpdateType = NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader;
						NxpUpdateCommandMessage.StartAddress = BOOTLOADER_START_ADDRESS_G2;
					}
					else
					{
						NxpUpdateCommandMessage.UpdateType = NxpUpdateCommandMessage.UpdateTypeEnum.Firmware;
						NxpUpdateCommandMessage.StartAddress = FIRMWARE_START_ADDRESS_G2;
					}
					NxpUpdateCommandMessage.UpdateBinaryData();

					if (!await SendMessageWithAckAsync(NxpUpdateCommandMessage, 2000, 5, cancellationToken))
					{
						return NxpUpdateErrorCode.NxpUpdateCommandMessageAtFirst;
					}

					//　ブートローダを更新する場合でも、ファームモードでファームウェア消去完了待ち処理はあったほうがよいと判断して
					//　処理する事とした
					if (isInBootloaderMode || (updateType == NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader))
					{
						// In bootloader mode, or for a bootloader update, the device must answer
						// UpdateReady. Otherwise a firmware update from application mode waits for
						// Reboot and then sends the start command again.
						if (!await this.WaitFWUpdateStatus(DATA_TX_WAITING_TIME_IN_BOOTLOADER_MODE, DATA_TX_WAIT_TIMEOUT_IN_BOOTLOADER_MODE, NxpUpdateStatusMessage.StatusEnum.UpdateReady, cancellationToken))
						{
							return NxpUpdateErrorCode.WaitFWUpdateStatusBootloaderMode;
						}
					}
					else
					{
						if (!await this.WaitFWUpdateStatus(DATA_TX_WAITING_TIME_IN_FIRMWARE_MODE, DATA_TX_WAIT_TIMEOUT_IN_FIRMWARE_MODE, NxpUpdateStatusMessage.StatusEnum.Reboot, cancellationToken))
						{
							return NxpUpdateErrorCode.WaitFWUpdateStatusFirmwareMode;
						}
						// ファームウェアモードの場合は再起動後に再度コマンドを送る
						if (!await SendMessageWithAckAsync(NxpUpdateCommandMessage, 2000, 5, cancellationToken))
						{
							return NxpUpdateErrorCode.NxpUpdateCommandMessageAfterReboot;
						}
					}

					uint bytesToWrite = fileLength;
					NxpUpdateDataMessage.SequenceNumber = 0;
					try
					{
						using (FileStream fileStream = new FileStream(this.UnzippedLocalFilePath, FileMode.Open, FileAccess.Read))
						using (BinaryReader binaryReader = new BinaryReader(fileStream))
						{
							// Sends 512-byte blocks with sequence numbers from 0, reusing one
							// message object for every block. Example: 1300 bytes go as 512, 512
							// and 276, and progress reads 40, 79 and 100.
							while (bytesToWrite > 0)
							{
								NxpUpdateDataMessage.ResetData();
								uint readLength = (512 < bytesToWrite) ? 512 : bytesToWrite;

								byte[] readData = binaryReader.ReadBytes((int)readLength);
								for (int i = 0; i < readData.Length; i++)
								{
									NxpUpdateDataMessage[i] = readData[i];
								}

								NxpUpdateDataMessage.ValidDataSize = (ushort)readLength;
								NxpUpdateDataMessage.UpdateBinaryData();

								if (!await SendMessageWithAckAsync(NxpUpdateDataMessage, 2000, 5, cancellationToken))
								{
									return NxpUpdateErrorCode.NxpUpdateDataMessage;
								}

								bytesToWrite -= readLength;
								NxpUpdateDataMessage.SequenceNumber++;

								// 進捗を表示する
								this.OnUpdateProgress?.Invoke(100 - (int)(bytesToWrite * 100 / fileLength));
							}
							await Task.Delay(200, cancellationToken);
							NxpUpdateCommandMessage.ComandType = NxpUpdateCommandMessage.CommandTypeEnum.Completed;
							NxpUpdateCommandMessage.UpdateBinaryData();

							// The Completed command uses the default one-second, three-try ack; a
							// missing ack returns Completed, not NoError.
							if (await SendMessageWithAckAsync(NxpUpdateCommandMessage, cancellationToken))
							{
								return NxpUpdateErrorCode.NoError;
							}
							return NxpUpdateErrorCode.Completed;
						}
					}
					catch
					{
						// On any failure during the transfer the device is sent Canceled. It uses
						// CancellationToken.None so the message still goes out after the caller
						// cancels; the method then returns OtherErrors.
						NxpUpdateCommandMessage.ComandType = NxpUpdateCommandMessage.CommandTypeEnum.Canceled;
						NxpUpdateCommandMessage.UpdateBinaryData();
						await SendMessageWithAckAsync(NxpUpdateCommandMessage, CancellationToken.None);
					}
				}
				catch (Exception)
				{
				}
				return NxpUpdateErrorCode.OtherErrors;
			}
			catch (Exception)
			{
				return NxpUpdateErrorCode.OtherErrors;
			}
			finally
			{
				this.UpdateInProgress = false;
			}
		}

		/// <summary>
		/// Waits waitingMSTime, clears LastNxpUpdateStatusMessage, then polls every 10 ms until a
		/// status arrives or timeoutSecond passes. Only the first status after clearing is
		/// compared, so a different status returns false at once. A timeout or caller cancellation
		/// throws out of Task.Delay and is caught, which also gives false.
		/// </summary>
		private async Task<bool> WaitFWUpdateStatus(int waitingMSTime, double timeoutSecond, NxpUpdateStatusMessage.StatusEnum waitingStatus, CancellationToken cancellationToken)
		{
			try
			{
				await Task.Delay(waitingMSTime, cancellationToken);
				this.LastNxpUpdateStatusMessage = null;

				using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSecond)))
				using (CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken))
				{
					while (this.LastNxpUpdateStatusMessage == null && !cts.IsCancellationRequested)
					{
						await Task.Delay(10, linkedTokenSource.Token);
					}
				}

				if (this.LastNxpUpdateStatusMessage?.Status == waitingStatus)
				{
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
