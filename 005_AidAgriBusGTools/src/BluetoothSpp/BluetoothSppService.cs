/*
 * Manages one Bluetooth classic RFCOMM serial link, either listening for a remote device (Accept)
 * or dialing one (Connect), each run as a job on the shared SmartThreadPool. Whichever side
 * succeeds cancels the other and calls Connected, which posts MESSAGE_CONNECTED to the Handler and
 * starts a reading job. That job pushes every received chunk to ReceivedLineString and
 * RxDataHandler until the socket fails. Failure and loss are posted as MESSAGE_FAIL and
 * MESSAGE_LOST. The Cancel methods stop jobs by closing the sockets their blocking calls wait on,
 * and Write sends through the current output stream under a lock.
 */
using System;
using System.IO;
using System.Threading;
using Amib.Threading;
using Android.Bluetooth;
using Android.OS;
using Java.Util;

using Aid.Utility;


namespace BluetoothSpp
{
	/// <summary>
	/// Bluetooth 接続制御サービスの実装
	/// </summary>
	public class BluetoothSppService
	{
		#region Fields - Constants

		// Intent request codes
		public const int REQUEST_CONNECT_DEVICE	= 1;
		public const int REQUEST_ENABLE_BT		= 2;

		// Message types sent from the BluetoothSppService Handler
		public const int MESSAGE_STATE_CHANGE	= 1;
		public const int MESSAGE_READ		 	= 2;
		public const int MESSAGE_WRITE		 	= 3;
		/// <summary>
		/// Connected, ConnectFailed and ConnectionLost post these three codes with the remote
		/// device name in the bundle under DEVICE_NAME.
		/// </summary>
		public const int MESSAGE_CONNECTED		= 4;
		public const int MESSAGE_FAIL			= 5;
		public const int MESSAGE_LOST			= 6;

		// Key names received from the BluetoothSppService Handler
		public const string DEVICE_NAME			= "device_name";

		#endregion


		#region Fields - Bluetooth Service Parameters

		// Name for the SDP record when creating server socket
		private const string ServiceName		= "BluetoothSpp";

		// Unique UUID for this application
		private static UUID Uuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

		#endregion


		#region Properties

		//====================

		/// <summary>
		/// スレッド管理用変数
		/// </summary>
		private SmartThreadPool ThreadPool {get; set;}
		
		//====================

        /// <summary>
        /// 接続状態の通知に使用するHandler
        /// </summary>
		private Handler Handler {get; set;}

		//====================
		#region スレッド管理用変数

		/// <summary>
		/// Acceptスレッドの処理状況管理用変数
		/// </summary>
		private IWorkItemResult AcceptThreadResult {get; set;}

		/// <summary>
		/// Connectスレッドの処理状況管理用変数
		/// </summary>
		private IWorkItemResult ConnectThreadResult {get; set;}

		/// <summary>
		/// Connectedスレッドの処理状況管理用変数
		/// </summary>
		private IWorkItemResult ConnectedThreadResult {get; set;}

		/// <summary>
		/// Acceptスレッドが実行中であればtrue
		/// </summary>
		private bool IsAccepting {get; set;}

		/// <summary>
		/// Connectスレッドが実行中であればtrue
		/// </summary>
		private bool IsConnecting {get; set;}
		
		#endregion

		//====================
		#region Bluetooth系プロパティ

		/// <summary>
		/// 自機のBluetoothアダプタ
		/// </summary>
		private BluetoothAdapter BluetoothAdapter {get; set;}
		
        /// <summary>
        /// 接続中Device
        /// </summary>
        public BluetoothDevice BluetoothDevice {get; private set;}

		/// <summary>
		/// Accept用のサーバーソケット
		/// </summary>
		private BluetoothServerSocket	BluetoothServerSocket {get; set;}

		/// <summary>
		/// Connect用のソケット
		/// </summary>
		private BluetoothSocket	BluetoothSocketConnect {get; set;}
		
		/// <summary>
		/// Connectedスレッド用のソケット
		/// </summary>
		private BluetoothSocket	BluetoothSocketConnected {get; set;}

		//--------------------
		/// <summary>
		/// 入力ストリーム
		/// </summary>
		private Stream InStream {get; set;}

		/// <summary>
		/// InStream占有排反制御用のlockオブジェクト
		/// </summary>
		private Object InStreamLockObject { get; } = new Object();

		/// <summary>
		/// 出力ストリーム
		/// </summary>
		private Stream OutStream {get; set;}

		/// <summary>
		/// OutStream占有排反制御用のlockオブジェクト
		/// </summary>
		private Object OutStreamLockObject { get; } = new Object();

		/// <summary>
		/// Connectedスレッド切替排反制御用のlockオブジェクト
		/// </summary>
		private Object ConnectedLockObject { get; } = new Object();

		//--------------------
		/// <summary>
		/// 受信したバイト列のハンドラ
		/// </summary>
		public IBluetoothSppRxDataHandler RxDataHandler {get; set;}

		/// <summary>
		/// Readで行ごとに受信可能なStringの変換クラス
		/// </summary>
		public BytesToLineStringConverter ReceivedLineString {get; private set;} = new BytesToLineStringConverter();

		#endregion

		//====================
		/// <summary>
		/// Bluetoothの接続状態
		/// </summary>
		public enum ConnectionStateEnum
		{
			Disconnected,
			Connected,
		}
		
		/// <summary>
		/// 接続状態を管理するenum
		/// </summary>
		public ConnectionStateEnum ConnectionState {get; set;}
				
		#endregion


		#region Constructor

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BluetoothSppService(Handler handler, SmartThreadPool threadPool)
		{
			Handler = handler;
			ThreadPool = threadPool;
			BluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			// Only Connected sets the state to Connected; ConnectFailed and ConnectionLost set it
			// back to Disconnected.
			ConnectionState = ConnectionStateEnum.Disconnected;
		}

		#endregion

		#region Methods - Main Control

		//====================
		/// <summary>
		/// 全てのスレッドのタスクをキャンセルします。
		/// </summary>
		public void Stop()
		{
			CancelAcceptThreadTask();
			CancelConnectThreadTask();
			CancelConnectedThreadTask();
		}

		//========================================
		/// <summary>
		/// Acceptスレッド
		/// </summary>
		public void Accept()
		{
			// The flag keeps a second listening job from being queued while one runs;
			// AcceptThreadRun clears it when it ends, whether or not a connection came in.
			if (!IsAccepting)
			{
				IsAccepting = true;
				
				// Cancelling first closes any leftover server socket and drops the previous job
				// result before the new job is queued.
				CancelAcceptThreadTask();
				
				// Acceptスレッドのタスクを開始~終了まで実行
				AcceptThreadResult = ThreadPool.QueueWorkItem(() =>
				{
					AcceptThreadRun();
				});
			}
		}

		//========================================
		/// <summary>
		/// Connectスレッド
		/// </summary>
		public void Connect(BluetoothDevice device)
		{
			// As with Accept, the flag allows one outgoing attempt at a time and is cleared at the
			// end of ConnectThreadRun.
			if (!IsConnecting)
			{
				IsConnecting = true;

				CancelConnectThreadTask();

				// Connectスレッドのタスクを開始~終了まで実行
				ConnectThreadResult = ThreadPool.QueueWorkItem(()=>
				{
					ConnectThreadRun(device);
				});
			}
		}

		//========================================
		/// <summary>
		/// Connectedスレッド開始前処理
		/// </summary>
		private void Connected(BluetoothSocket socket, BluetoothDevice device)
		{
			// This lock pairs with the one in ConnectedThreadRun's catch, so replacing the socket
			// and deciding whether a read failure is a real loss cannot interleave.
			lock (ConnectedLockObject)
			{
				ConnectionState = ConnectionStateEnum.Connected;

				// Fetch the device that the connection was made to
				Message msg = Handler.ObtainMessage(MESSAGE_CONNECTED);
				Bundle bundle = new Bundle();
				bundle.PutString(DEVICE_NAME, device.Name);
				msg.Data = bundle;

				Handler.SendMessage(msg);

				// The old reading job's socket is closed before BluetoothSocketConnected is
				// replaced; when that job's Read then throws, its catch sees a different socket
				// and returns without posting MESSAGE_LOST.
				CancelConnectedThreadTask();

				BluetoothSocketConnected = socket;

				// Connectedスレッドのタスクを開始~終了まで実行
				ConnectedThreadResult = ThreadPool.QueueWorkItem(()=>
				{
					ConnectedThreadRun(socket, device);
				});
			}
		}

		//========================================
		/// <summary>
		/// 接続失敗時の処理
		/// </summary>
		private void ConnectFailed(BluetoothDevice device)
		{
			ConnectionState = ConnectionStateEnum.Disconnected;

			Message msg = Handler.ObtainMessage(MESSAGE_FAIL);
			Bundle bundle = new Bundle();
			bundle.PutString(DEVICE_NAME, device.Name);
			msg.Data = bundle;
			Handler.SendMessage(msg);
		}

		//========================================
		/// <summary>
		/// 接続中の切断を検知した場合の処理
		/// </summary>
		private void ConnectionLost(BluetoothDevice device)
		{
			ConnectionState = ConnectionStateEnum.Disconnected;

			// Send a failure message back to the Activity
			Message msg = Handler.ObtainMessage(MESSAGE_LOST);
			Bundle bundle = new Bundle();
			bundle.PutString(DEVICE_NAME, device.Name);
			msg.Data = bundle;
			Handler.SendMessage(msg);			
		}

		#endregion


		#region Methods - Thread

		//====================
		/// <summary>
		/// Acceptスレッド
		/// スレッドプール使用
		/// </summary>
		private void AcceptThreadRun()
		{
			// If a connection was accepted
			try
			{
				// Accept blocks until a client connects; closing BluetoothServerSocket from
				// CancelAcceptThreadTask makes it throw, and the catch below absorbs that.
				BluetoothServerSocket = BluetoothAdapter.ListenUsingInsecureRfcommWithServiceRecord(ServiceName, Uuid);
				
				// Sppのソケット接続用のクライアントからの要求を待つ
				// サーバーソケットが閉じられた場合は例外となる
				BluetoothSocket socket = BluetoothServerSocket?.Accept();

				// An incoming connection wins over any outgoing attempt, whose socket is closed
				// here.
				CancelConnectThreadTask();
				
				Connected(socket, socket.RemoteDevice);

			}
			catch
			{
				// 例外
			}
			
			// Without a connection the server socket is closed, so nothing keeps listening.
			if(ConnectionState != ConnectionStateEnum.Connected)
			{
				CancelAcceptThreadTask();
			}
			
			IsAccepting = false;
		}

		//========================================
		/// <summary>
        /// Connectスレッド
		/// スレッドプール使用
		/// </summary>
		private void ConnectThreadRun(BluetoothDevice device)
		{
			// Remember the name of connecting device.
			BluetoothDevice = device;

			// GetUuids can return null; the empty array then makes the loop run zero times, and
			// the attempt ends with MESSAGE_FAIL.
			ParcelUuid[] uuids = device.GetUuids() ?? new ParcelUuid[0];

			foreach (var uuid in uuids)
			{
				// Each UUID the device advertises is tried in turn: an exception moves on to the
				// next one, and the first attempt that gets through Connected ends the loop via
				// the break below.
				try
				{
					// デバイスが持つUUIDを順に試す
					BluetoothSocketConnect = device.CreateInsecureRfcommSocketToServiceRecord(uuid.Uuid);

					BluetoothSocketConnect.Connect();

					// An outgoing connection closes the listening socket, so a pending Accept
					// throws and its job ends.
					CancelAcceptThreadTask();

					Connected(BluetoothSocketConnect, device);
				}
				catch
				{
					// 例外
					continue;
				}

				break;
			}

			// Reaching here unconnected means every UUID failed or none was offered; the connect
			// socket is closed and MESSAGE_FAIL is posted.
			if (ConnectionState != ConnectionStateEnum.Connected)
			{
				CancelConnectThreadTask();
				ConnectFailed(device);
			}

			IsConnecting = false;

		}

		//========================================
		/// <summary>
		/// Connectedスレッド
		/// スレッドプール使用
		/// </summary>
		private void ConnectedThreadRun(BluetoothSocket socket, BluetoothDevice device)
		{
			// The 1024-byte buffer is reused for every read, so each chunk is passed on with its
			// length before the next Read overwrites it.
			byte[] rawData = new byte[1024];

			// The loop below has no exit condition and ends only when Read or a handler throws,
			// for example after CancelConnectedThreadTask closes the socket or the link drops.
			try
			{
				BluetoothSocketConnected = socket;

				InStream = socket.InputStream;
				OutStream = socket.OutputStream;

	
				// スレッドのCancelを発動できるように、TIMEOUTは持たずにスレッド間通信は行わない実装
				while (true)
				{
                    // InStreamはlockで専有
					lock (InStreamLockObject)
					{
						// データ受信が無い間はここでブロックされ
						// データを受けとるまでは先に進まない
						int idx = InStream.Read(rawData, 0, rawData.Length); // ブロック

                        // 読み出したデータが無い場合は次の処理へ行かない
						if (0 < idx)
						{
							// Both consumers get the same range rawData[0..idx) on this pool
							// thread while InStreamLockObject is held.
							ReceivedLineString?.AppendByteArray(rawData, 0, idx);

							RxDataHandler?.OnReceived(rawData, 0, idx);
						}
					}

					Thread.Sleep(1);
				}
			}
			catch
			{
                // 例外(リモート機器との切断)
				lock (ConnectedLockObject)
				{
					// If Connected has already installed a newer socket, this failure belongs to a
					// replaced link and is not reported.
					if (BluetoothSocketConnected != socket)
					{
						return;
					}
					// Otherwise the current socket is closed and MESSAGE_LOST is posted, all under
					// the lock so a concurrent Connected cannot swap sockets in between.
					CancelConnectedThreadTask();
					ConnectionLost(device);
				}
			}		
		}

		#endregion


		#region Methods - IO

		//====================
		/// <summary>
		/// 書き込み
		/// </summary>
		public void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// 書き込み
		/// </summary>
		public void Write(byte[] buffer, int startIndex, int length)
		{
			// The lock serializes writers, so the bytes of two concurrent Write calls are not
			// interleaved on the stream.
			lock (OutStreamLockObject)
			{
				try
				{
					// Every exception here is caught and discarded; a Write before any connection,
					// while OutStream is still unset, returns without sending anything.
					OutStream.Write(buffer, startIndex, length);
				}
				catch
				{
					// IOException を起こす可能性有
				}
			}
		}

		#endregion


		#region Methods - Threadの終了処理

		//========================================
		/// <summary>
		/// Acceptスレッドのタスクをキャンセル
		/// ※要求してもBCL側の仕様等でCancel出来ない場合も存在（Threadに対してはAbortを使用しない方針とした）
		/// </summary>
		private void CancelAcceptThreadTask()
		{
			try
			{
				// Cancel only affects the pool job; closing the socket afterwards is what unblocks
				// a job already waiting in Accept.
				AcceptThreadResult?.Cancel();
				AcceptThreadResult = null;

				BluetoothServerSocket?.Close();
			}
			catch
			{
				// 例外
			}
		}

		//========================================
		/// <summary>
		/// Connectスレッドのタスクをキャンセル
		/// ※要求してもBCL側の仕様等でCancel出来ない場合も存在（Threadに対してはAbortを使用しない方針とした）
		/// </summary>
		private void CancelConnectThreadTask()
		{
			try
			{
				// Closing BluetoothSocketConnect makes a Connect still in progress throw inside
				// ConnectThreadRun.
				ConnectThreadResult?.Cancel();
				ConnectThreadResult = null;

				BluetoothSocketConnect?.Close();
			}
			catch
			{
				// 例外
			}
		}

		//========================================
		/// <summary>
		/// Connectedスレッドのタスクをキャンセル
		/// ※要求してもBCL側の仕様等でCancel出来ない場合も存在（Threadに対してはAbortを使用しない方針とした）
		/// </summary>
		private void CancelConnectedThreadTask()
		{
			try
			{
				// Closing BluetoothSocketConnected makes the reading job's blocking Read throw,
				// which ends ConnectedThreadRun.
				ConnectedThreadResult?.Cancel();
				ConnectedThreadResult = null;

				BluetoothSocketConnected?.Close();
			}
			catch
			{
				// 例外
			}
		}

		#endregion
		
	}
}
