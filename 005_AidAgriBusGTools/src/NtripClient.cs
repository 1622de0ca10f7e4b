/*
 * Receives GNSS correction data from an NTRIP caster over a raw TCP socket using NTRIP 1.0. Start
 * queues ConnectionLoop on the thread pool. Every 2 seconds, while the service reports a connected
 * network and a signed-in session, the loop runs NtripV1Loop. That method sends an HTTP/1.0 GET
 * with Basic and Bearer authorization, waits for "ICY 200 OK", and hands the socket to
 * ReceiveCorrectionData. ReceiveCorrectionData feeds received bytes to the RTCM decoder, passes
 * each decoded message to the handler, and sends the latest GGA sentence about once a second. The
 * static GetMountPointListRaw requests the caster's source table instead. It shares the static
 * line converter and the timeout setting with the session code.
 */
using Aid.Messages.Rtcm;
using Aid.Utility.Common;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xamarin.Essentials;
using Aid.Utility;
using Aid.AgriBusConnect;

using static Aid.AgriBusConnect.AgriBusCaster;


namespace Aid.AgriBusGTools
{
    //------------------------------------------------------------------------
    /// <summary>
    /// <b>【機　　能】</b> NTRIPクライアント通信クラスです。
    /// </summary>
    //------------------------------------------------------------------------
    public class NtripClient
    {
        //---------------
        // プロパティ
        //---------------
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> ラインコンバータを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> ラインコンバータを指定／取得します。</value>
        //------------------------------------------------------------------------
        private static BytesToLineStringConverter BytesToLineStringConverter { get; set; } = new BytesToLineStringConverter();

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> アプリケーションを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> アプリケーションを指定／取得します。</value>
        //------------------------------------------------------------------------
        private AgriBusGToolsApplication GToolsApplication { get; set; }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> サービスを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> サービスを指定／取得します。</value>
        //------------------------------------------------------------------------
        private AgriBusGToolsService GToolsService { get; set; }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> スレッドプールを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> スレッドプールを指定／取得します。</value>
        //------------------------------------------------------------------------
        private Amib.Threading.SmartThreadPool ThreadPool { get; set; }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> RTCMデコーダを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> RTCMデコーダを指定／取得します。</value>
        //------------------------------------------------------------------------
        private RtcmDecoder RtcmDecoder { get; set; } = new RtcmDecoder();

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> RTCMメッセージハンドラを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> RTCMメッセージハンドラを指定／取得します。</value>
        //------------------------------------------------------------------------
        private IRtcmMessageHandler RtcmMessageHandler { get; set; }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 実行中の接続ループを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> 実行中の接続ループを指定／取得します。</value>
        //------------------------------------------------------------------------
        private bool IsRunningConnectionLoop { get; set; }


        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 動作開始を取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> 動作開始を指定／取得します。</value>
        //------------------------------------------------------------------------
        public bool IsWorking { get; set; }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> ホストを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> ホストを指定／取得します。</value>
        //------------------------------------------------------------------------
        public string Host { get; set; } = "ntrip-caster.example";

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> ポートを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> ポートを指定／取得します。</value>
        //------------------------------------------------------------------------
        public int Port { get; set; } = 2101;

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> ユーザー名を取得します。
        /// </summary>
        /// <value><b>【R/-】</b> ユーザー名を指定／取得します。</value>
        //------------------------------------------------------------------------
        public string Username{ get; set; }
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> パスワードを取得します。
        /// </summary>
        /// <value><b>【R/-】</b> パスワードを指定／取得します。</value>
        //------------------------------------------------------------------------
        public string Password { get; set; }
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> マウントポイントを取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> マウントポイントを指定／取得します。</value>
        //------------------------------------------------------------------------
        public string MountPoint { get; set; } = "RRSGD";

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> GGAメッセージ送信有効を取得・設定します。
        /// </summary>
        /// <value><b>【R/W】</b> GGAメッセージ送信有効を指定／取得します。</value>
        //------------------------------------------------------------------------
        public bool SendGgaMessage { get; set; } = true;

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 開始日時を取得します。
        /// </summary>
        /// <value><b>【R/-】</b> 開始日時を取得します。</value>
        //------------------------------------------------------------------------
        public DateTime? StartdDateTime { get; set; }

        //---------------
        // イベントハンドラ宣言
        //---------------
        public event EventHandler OnNtripClientStart;
        /// <summary>
        /// Start raises OnNtripClientStart each time it sets IsWorking. Stop raises
        /// OnNtripClientStop only when IsWorking was set. Handlers run on the calling thread.
        /// </summary>
        public event EventHandler OnNtripClientStop;


        /// <summary>
        /// Holds one STR record of the source table. GetMountPointListRaw fills only MountPoint, so
        /// the other members keep their default values.
        /// </summary>
        public class SourceTableDataStreamElement
        {
            public string MountPoint { get; set; }
            public string Identifier { get; set; }
            public string Format { get; set; }
            public string FormatDetails { get; set; }
            public int Carrier { get; set; }
            public string NavSystem { get; set; }
            public string Network { get; set; }
            public string Country { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public int Nmea { get; set; }
            public int Solution { get; set; }

        }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> RTCMメッセージ受信時の処理を行うハンドラです。
        /// </summary>
        //------------------------------------------------------------------------
        public interface IRtcmMessageHandler
        {
            /// <summary>
            /// Called from ReceiveCorrectionData on the thread-pool thread that runs the connection
            /// loop, once per decoded message, in arrival order.
            /// </summary>
            void OnRtcmMessageReceived(RtcmMessage rtcmMessage);
        }

        ////------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 接続完了時の全体タイムアウトの秒数を取得・指定します。
        /// </summary>
        /// <value><b>【R/W】</b> 接続完了時の全体タイムアウトの秒数を指定／取得します。</value>
        //------------------------------------------------------------------------
        private static double ConnectionTimeoutSecond { get; set; } = DEFAULT_CONNECTION_TIMEOUT_SECOND;

        /// <summary>
        /// Serializes the static GetMountPointListRaw, so calls from different jobs or instances
        /// wait for each other while they use the shared line converter.
        /// </summary>
        private static object LockSourceTable { get; set; } = new object();

        //---------------
        // 定足数宣言
        //---------------
        private const int CONNECT_SESSION_INTERVAL = 2000;

        /// <summary>
        /// Serves both as the time allowed for a caster's response after sending a request and as
        /// the silence limit in ReceiveCorrectionData. It seeds the static ConnectionTimeoutSecond
        /// shared by all instances.
        /// </summary>
        private const double DEFAULT_CONNECTION_TIMEOUT_SECOND = 15;
        /// <summary>
        /// Placeholders: {0} is the mount point, where an empty value gives "GET / ", the
        /// source-table request. {1} is the user agent. {2} holds zero or more header lines, each
        /// ending in CRLF; the final CRLF then ends the headers with a blank line.
        /// </summary>
        private const string CONNECTION_STRING_FORMAT_BASE = ("GET /{0} HTTP/1.0\r\nUser-Agent: NTRIP {1}\r\nAccept: */*\r\nConnection: close\r\n{2}\r\n");
        private const string NTRIP_CLIENT_NAME = "AgriBus-GTools";
        /// <summary>
        /// {0} is base64 of "user:password" and {1} is the access token. A null token formats as
        /// empty text after "Bearer ".
        /// </summary>
        private const string AUTH_FORMAT_BASE = ("Authorization: Basic {0}\r\nX-Authorization: Bearer {1}\r\n");
        /// <summary>
        /// Produces, for example, "AgriBus-GTools/&lt;VersionName&gt;-&lt;device model&gt;/Android
        /// &lt;OS version&gt;", which follows "NTRIP " in the User-Agent line.
        /// </summary>
        private const string USER_AGENT_FORMAT_BASE = ("{0}/{1}-{2}/Android {3}");

        //---------------------
        // コンストラクタ
        //---------------------
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> NTRIP通信クラスのインスタンスを生成します。
        /// </summary>
        /// <param name="gToolsService"><b>[I/-]</b> 本アプリケーションのサービスを指定します。</param>
        /// <param name="threadPool"><b>[I/-]</b> スレッドプールを指定します。</param>
        /// <param name="rtcmMessageHandler"><b>[I/-]</b> RTCMメッセージハンドラを指定します。</param>
        //------------------------------------------------------------------------
        public NtripClient(AgriBusGToolsApplication gToolsApplication, AgriBusGToolsService gToolsService, Amib.Threading.SmartThreadPool threadPool, IRtcmMessageHandler rtcmMessageHandler)
        {
            // The service supplies network and sign-in state, credentials, the access token and
            // the latest GGA sentence. The thread pool runs ConnectionLoop, and the handler may be
            // null, since it is only called with ?..
            GToolsApplication = gToolsApplication;
            GToolsService = gToolsService;
            ThreadPool = threadPool;
            RtcmMessageHandler = rtcmMessageHandler;
        }

        //---------------
        // メソッド
        //---------------
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 動作を開始します。
        /// </summary>
        //------------------------------------------------------------------------
        public void Start()
        {
            // Nothing to do when the loop is alive and working. If Stop cleared IsWorking but the
            // loop has not exited yet, setting IsWorking again below keeps that loop going, so the
            // later check queues no second loop.
            if (IsRunningConnectionLoop && IsWorking)
            {
                return;
            }

            // This is set before queueing, so ConnectionLoop's while condition holds on its first
            // check.
            IsWorking = true;

            // Records when working started; Stop sets this back to null.
            StartdDateTime = DateTimeProxy.Now;


            OnNtripClientStart?.Invoke(this, EventArgs.Empty);

            if (IsRunningConnectionLoop)
            {
                return;
            }

            // ConnectionLoop occupies this thread-pool thread until IsWorking becomes false. The
            // returned work item is not kept.
            var task = ThreadPool.QueueWorkItem(() =>
            {
                ConnectionLoop();
            }, Amib.Threading.WorkItemPriority.Normal);
        }
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 動作を停止します。
        /// </summary>
        //------------------------------------------------------------------------
        public void Stop()
        {
            // Stop only clears the flag. ReceiveCorrectionData notices within about 100 ms and
            // disconnects; ConnectionLoop exits after its current sleep or session.
            if (!IsWorking)
            {
                return;
            }

            IsWorking = false;

            StartdDateTime = null;
            OnNtripClientStop?.Invoke(this, EventArgs.Empty);

        }
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 指定の文字列を、BASE64エンコードします。
        /// </summary>
        /// <param name="str"><b>[I/-]</b> 文字列を指定します。</param>
        /// <returns>BASE64エンコードした文字列を返します。</returns>
        //------------------------------------------------------------------------
        private static string ToBase64(string str)
        {
            // ASCII encoding writes any non-ASCII character as '?'. Example: "a:b" becomes "YTpi".
            byte[] data = Encoding.ASCII.GetBytes(str);

            return Convert.ToBase64String(data, 0, data.Length);
        }
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> 指定値からNTP通信の接続文字列を生成します。
        /// </summary>
        /// <param name="mountPoint"><b>[I/-]</b> マウントポイントを指定します。</param>
        /// <param name="userName"><b>[I/-]</b> ユーザー名を指定します。</param>
        /// <param name="password"><b>[I/-]</b> パスワードを指定します。</param>
        /// <param name="accessToken"><b>[I/-]</b> アクセストークンを指定します。</param>
        /// <returns>NTP通信の接続文字列を返します。</returns>
        //------------------------------------------------------------------------
        private static byte[] GetConnectionString(string mountPoint = null, string userName = null, string password = null, string accessToken = null)
        {
            string authentication;
            if (!string.IsNullOrEmpty(userName))
            {
                // A null or empty password becomes empty, so the encoded pair is at least "user:".
                password = !string.IsNullOrEmpty(password) ? password : string.Empty;

                string userInfo = ToBase64(userName + ":" + password);

                authentication = string.Format(AUTH_FORMAT_BASE, userInfo, accessToken);
            }
            else
            {
                // Without a username no authorization header lines are added, as in the anonymous
                // source-table request.
                authentication = string.Empty;
            }

            var context = Android.App.Application.Context;
            // The app's VersionName is read from the package manager on every call and goes into
            // the user agent.
            var packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            string userAgent = string.Format(USER_AGENT_FORMAT_BASE,
                NTRIP_CLIENT_NAME,
                packageInfo.VersionName,
                DeviceInfo.Model,
                DeviceInfo.VersionString);

            string connectionString = string.Format(CONNECTION_STRING_FORMAT_BASE, mountPoint, userAgent, authentication);

            return Encoding.ASCII.GetBytes(connectionString);
        }

        /// <summary>
        /// Returns true only when the first non-empty line was "SOURCETABLE 200 OK". sourceTable is
        /// always a new list; it can hold entries even when false is returned after a later
        /// exception.
        /// </summary>
        public static bool GetMountPointListRaw(out List<SourceTableDataStreamElement> sourceTable)
        {
            // The whole fetch, including network waits, runs under the lock, so a second caller
            // can wait up to the full timeout.
            lock (LockSourceTable)
            {
            sourceTable = new List<SourceTableDataStreamElement>();
            bool result = false;

            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    // Connects to a fixed endpoint rather than Host and Port, because those are
                    // instance properties and this method is static.
                    socket.Connect("ntrip-caster.example", 2101);

                    // An empty mount point and no credentials produce the anonymous source-table
                    // request.
                    byte[] connectionBytes = GetConnectionString(string.Empty, null, null, null);

                    socket.Send(connectionBytes);
                }
                catch (Exception)
                {
                    // A connect or send failure returns false with an empty list.
                    return false;
                }

                try
                {
                    bool isLast = false;
                    int headerCounter = 0;

                    BytesToLineStringConverter.Clear();

                    // timeLastReceived is never updated in this method, so reading stops at most
                    // ConnectionTimeoutSecond (15 s) after the request, even while data keeps
                    // arriving.
                    DateTime timeLastReceived = DateTime.Now;
                    while ((DateTime.Now - timeLastReceived).TotalSeconds < ConnectionTimeoutSecond)
                    {
                        // Available is polled without blocking, and Receive then reads exactly
                        // that many bytes.
                        int available = socket.Available;
                        if (available > 0)
                        {
                            byte[] buffer = new byte[available];
                            socket.Receive(buffer, available, SocketFlags.None);

                            for (int i = 0; i < available; i++)
                            {
                                // Each byte is appended alone and GetNextLine is asked after it,
                                // so a line is handled as soon as its ending arrives, even when
                                // one buffer holds several lines.
                                BytesToLineStringConverter.AppendByteArray(buffer, i, 1);

                                string str = BytesToLineStringConverter.GetNextLine();

                                if (!string.IsNullOrEmpty(str))
                                {
                                    // The first line decides the outcome. Only exact "SOURCETABLE
                                    // 200 OK" sets result; any other status, including 401, ends
                                    // reading with false.
                                    if (headerCounter == 0)
                                    {
                                        switch (str)
                                        {
                                            case "SOURCETABLE 200 OK":
                                                sourceTable.Clear();
                                                result = true;
                                                headerCounter++;
                                                break;
                                            case "401 Unauthorized":
                                                isLast = true;
                                                break;
                                            default:
                                                isLast = true;
                                                break;
                                        }
                                        // continue keeps the status line out of STR parsing.
                                        continue;
                                    }


                                    // isLast is only checked after the current buffer, so any STR
                                    // lines remaining in that buffer are still added.
                                    if (str.StartsWith("ENDSOURCETABLE"))
                                    {
                                        isLast = true;
                                    }
                                    else if (str.StartsWith("STR"))
                                    {
                                        // Example: "STR;ABC;..." splits so that element[1] is
                                        // "ABC". A line with no ';' throws
                                        // IndexOutOfRangeException, which the catch below turns
                                        // into false.
                                        string[] element = str.Split(';');

                                        if (element != null)
                                        {
                                            SourceTableDataStreamElement sourceTableDataStreamElement = new SourceTableDataStreamElement();

                                            sourceTableDataStreamElement.MountPoint = element[1];

                                            sourceTable.Add(sourceTableDataStreamElement);
                                        }
                                    }

                                }
                            }
                        }

                        if (isLast)
                        {
                            break;
                        }

                    }

                    socket.Disconnect(false);

                }
                catch (Exception)
                {
                    return false;
                }
            }

            // Also true when the header was OK but ENDSOURCETABLE did not arrive before the
            // timeout; the list then holds whatever entries came in.
            return result;
            }
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> NTRIP通信の接続ループを実行します。
        /// </summary>
        //------------------------------------------------------------------------
        public void ConnectionLoop()
        {

            // Start reads this flag to avoid queueing a second loop.
            IsRunningConnectionLoop = true;

            while (IsWorking)
            {
                // Sleeping first means the first session starts 2 s after Start, and each
                // reconnect starts 2 s after a session ends.
                System.Threading.Thread.Sleep(CONNECT_SESSION_INTERVAL);


                // Sessions are opened only while the service's connect session reports a connected
                // network and a signed-in user; otherwise the loop just keeps polling.
                if ((NetworkStatusEnum.Connected == GToolsService.ConnectSession.NetworkStatus)&&
                    (true == GToolsService.ConnectSession.IsSignedIn))
                {
                    NtripV1Loop();
                }
            }

            // Cleared on exit, so the next Start queues a new loop.
            IsRunningConnectionLoop = false;
        }
        //------------------------------------------------------------------------
        /// <summary>
        /// <b>【機　　能】</b> NTRIP1.0通信の接続ループを実行します。
        /// </summary>
        //------------------------------------------------------------------------
        public void NtripV1Loop()
        {
            // With no mount point the session is skipped, and ConnectionLoop tries again every 2
            // s.
            if (string.IsNullOrEmpty(MountPoint))
            {
                return;
            }

            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    socket.Connect(Host, Port);

                    // Credentials are fetched again for every session from the service's user
                    // info, and the returned character arrays are copied into the Username and
                    // Password strings.
                    AgriBusCaster agriBusCastor = AgriBusCaster.GetMountPointAndPassword(GToolsService.UserInfo);
                    this.Username = new string(agriBusCastor.Username);
                    this.Password = new string(agriBusCastor.Password);

                    // Sends Basic authorization from those credentials together with the current
                    // access token as a Bearer header.
                    byte[] connectionBytes = GetConnectionString(MountPoint, this.Username, this.Password, GToolsService.ConnectSession.AccessToken);
                    socket.Send(connectionBytes);
                }
                catch (Exception e)
                {
                    // Connect, credential or send errors are reported through App Center Crashes.
                    // The session then ends, and the using block disposes the socket.
                    Crashes.TrackError(e, null, Array.Empty<Microsoft.AppCenter.Crashes.ErrorAttachmentLog>());
                    return;
                }

                try
                {
                    BytesToLineStringConverter.Clear();

                    // Not reset while reading, so this is one 15 s window from the request.
                    // ReceiveCorrectionData returns only after 15 s of silence or a stop, so the
                    // loop normally ends right after it.
                    DateTime timeLastReceived = DateTime.Now;
                    while ((DateTime.Now - timeLastReceived).TotalSeconds < ConnectionTimeoutSecond)
                    {
                        int available = socket.Available;
                        if (available > 0)
                        {
                            byte[] buffer = new byte[available];
                            socket.Receive(buffer, available, SocketFlags.None);

                            for (int i = 0; i < available; i++)
                            {
                                BytesToLineStringConverter.AppendByteArray(buffer, i, 1);

                                string str = BytesToLineStringConverter.GetNextLine();

                                if (!string.IsNullOrEmpty(str))
                                {
                                    // Normalized because some casters append text after "ICY 200
                                    // OK", as the trailing comment notes.
                                    if (str.StartsWith("ICY 200 OK"))
                                        str = "ICY 200 OK";// ICY 200 OKの末尾に他の文字列が続く基地局があるため

                                    // Only "ICY 200 OK" starts streaming. Other status lines are
                                    // ignored, and the loop waits out the window before
                                    // ConnectionLoop reconnects.
                                    switch (str)
                                    {
                                        case "ICY 200 OK":
                                            ReceiveCorrectionData(socket);
                                            break;
                                        case "401 Unauthorized":
                                            break;
                                        case "SOURCETABLE 200 OK":
                                            break;
                                        default:
                                            break;
                                    }
                                    
                                }
                            }
                        }
                    }

                    socket.Disconnect(false);

                    return;
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e, null, Array.Empty<Microsoft.AppCenter.Crashes.ErrorAttachmentLog>());
                    return;
                }

            }
        }

        /// <summary>
        /// Streams correction data on an already accepted socket until 15 s pass with no bytes or
        /// Stop clears IsWorking. The loop polls about every 100 ms and sends GGA roughly once a
        /// second.
        /// </summary>
        private void ReceiveCorrectionData(Socket socket)
        {
            DateTime timeLastReceived = DateTime.Now;
            DateTime timeLastGga = DateTime.Now;

            while (true)
            {
                int available = socket.Available;
                if (available == 0)
                {
                    // The silence timer is measured from the last received byte, so a steady
                    // stream keeps the session open indefinitely.
                    TimeSpan span = DateTime.Now - timeLastReceived;
                    if (span.TotalSeconds > ConnectionTimeoutSecond)
                    {
                        return;
                    }
                }
                else
                {
                    timeLastReceived = DateTime.Now;

                    byte[] buffer = new byte[available];
                    socket.Receive(buffer, available, SocketFlags.None);

                    // The decoder is an instance property and is not cleared between sessions, so
                    // bytes left from an incomplete message stay buffered.
                    RtcmDecoder.AppendBinaryData(buffer, available);

                    RtcmMessage rtcmMessage;
                    // Drains every complete message the buffered bytes now hold, not just one.
                    while ((rtcmMessage = RtcmDecoder.GetNextMessage()) != null)
                    {
                        RtcmMessageHandler?.OnRtcmMessageReceived(rtcmMessage);
                    }
                }

                var gss = DateTime.Now - timeLastGga;
                // With the 100 ms sleep below, GGA goes out about every 1.0 to 1.1 s. Example: a
                // check at 1.05 s after the last send passes and sends, while one at 0.95 s waits.
                if (gss.TotalSeconds > 1)
                {
                    if (SendGgaMessage)
                    {
                        // The service's latest GGA sentence gets CRLF appended. A null sentence
                        // sends just CRLF.
                        var message = Encoding.ASCII.GetBytes(GToolsService.CurrentGnssStatus.LastGxggaMessage + "\r\n");
                        try
                        {
                            // Send errors are ignored here; a lost connection surfaces as the
                            // silence timeout instead.
                            socket.Send(message);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    timeLastGga = DateTime.Now;
                }

                // Stop is noticed here once per iteration, and the socket is disconnected before
                // returning.
                if (!IsWorking)
                {
                    socket.Disconnect(false);
                    return;
                }

                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
