/*
 * Keeps a GNSS correction stream alive and passes each decoded RTCM message to
 * OnReceivedRtcmMessageAsync. Start runs RunTaskConnectionLoopAsync on the thread pool. Each pass
 * picks a path by Protocol: raw TCP, NTRIP v1 with optional periodic NMEA GGA upload, or the
 * Hokuren login/receive/logout sequence. A path that connects reads through ReceiveLoopAsync,
 * which feeds an RtcmDecoder. When a session ends, by exception or by return, the outcome is
 * mapped to Status, and after a 2 s pause the loop reconnects until Stop cancels the shared token
 * and waits for the task. Settings are read again on each pass, so a change takes effect at the
 * next reconnect.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.IO;
using System.Collections.Concurrent;
using Aid.Messages.Rtcm;

namespace GnssCorrection.Client
{
    public class GnssCorrectionClient
    {
        /// <summary>
        /// Pause in milliseconds between the end of one session and the next connection attempt.
        /// </summary>
        private const int ConnectSessionInterval = 2000;
        /// <summary>
        /// Shared limit in milliseconds: a single read, the wait for a first NMEA sentence, the
        /// wait for the NTRIP reply, the Hokuren logout, and the run of zero-byte reads that forces
        /// a restart.
        /// </summary>
        private const int ConnectionTimeout = 10000;

        /// <summary>
        /// The trimming setters throw on null, so these string fields are never null; _accessToken
        /// alone may hold null.
        /// </summary>
        private string _host = string.Empty;
        private ushort _port;
        private string _mountpoint = string.Empty;
        private string _username = string.Empty;
        private string _password = string.Empty;
        private string _accessToken;
        /// <summary>
        /// The running connection loop; it is null before the first Start and after Stop, and is
        /// guarded by _connectionLock.
        /// </summary>
        private Task _connectionTask;

        /// <summary>
        /// Cancelled by Stop; Start replaces it with a new source when it cannot be reset.
        /// </summary>
        private CancellationTokenSource _connectionCts = new CancellationTokenSource();
        private readonly object _connectionLock = new object();

        /// <summary>
        /// Set only by the Hokuren receive path when the older server is used; ReceiveLoopAsync
        /// awaits it before every read, and the connection loop clears it after each session so the
        /// next session does not reuse a delegate that holds a closed stream.
        /// </summary>
        private Func<Task> PreDataReceiveFuncAsync;

        /// <summary>
        /// Awaited once per decoded message on the receive path, so a slow handler delays the next
        /// read; an exception it throws ends the session, and the loop reconnects as it does after
        /// any other error.
        /// </summary>
        public Func<RtcmMessage, Task> OnReceivedRtcmMessageAsync;

        #region Public Properties

        public ConnectionProtocol Protocol { get; set; }

        /// <summary>
        /// Written by the connection loop and its helpers with no lock. Each pass first sets
        /// ConnectionStarted, so a value such as Unauthorized or MissingMountPoint stays visible
        /// only until the next attempt about 2 s later.
        /// </summary>
        public ConnectionStatus Status { get; set; }

        public bool IsWorking
        {
            get
            {
                // Start and Stop call this while already holding _connectionLock; Monitor locks
                // are reentrant on the same thread, so that does not deadlock.
                lock (_connectionLock)
                {
                    return _connectionTask != null && !_connectionTask.IsCompleted;
                }
            }
        }

        public string Host
        {
            get { return _host; }
            // Trim throws on null, so Host, Mountpoint, Username and Password must be set to
            // non-null strings.
            set { _host = value.Trim(); }
        }

        public ushort Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string Mountpoint
        {
            get { return _mountpoint; }
            set { _mountpoint = value.Trim(); }
        }

        public string Username
        {
            get { return _username; }
            set { _username = value.Trim(); }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value.Trim(); }
        }

        public string AccessToken
        {
            get { return _accessToken; }
            // Unlike the other strings, a null token is kept as null and leads to no bearer
            // header.
            set { _accessToken = value?.Trim(); }
        }

        /// <summary>
        /// When true, the NTRIP path waits for and uploads GGA even if the mountpoint's source
        /// table entry does not ask for it.
        /// </summary>
        public bool ForceNmeaSend { get; set; }

        /// <summary>
        /// Cleared at the start of every NTRIP attempt and replaced by the fetched list on success,
        /// so it stays empty when no STR rows were found.
        /// </summary>
        public List<SourceTableParameters> SourceTable = new List<SourceTableParameters>();

        /// <summary>
        /// When true, the Hokuren receive request is sent again before every read instead of once
        /// after connecting.
        /// </summary>
        public bool HokurenUseOldServer { get; set; }

        #endregion

        #region Public Methods

        public void Start()
        {
            try
            {
                lock (_connectionLock)
                {
                    // A second Start while the loop is still running does nothing, and Protocol
                    // None never starts a loop.
                    if (IsWorking) { return; }
                    if (Protocol == ConnectionProtocol.None) { return; }

                    // TryReset fails once the source has been cancelled, which is the case after
                    // every Stop, so a restart then gets a fresh source.
                    if (!_connectionCts.TryReset())
                    {
                        _connectionCts.Dispose();
                        _connectionCts = new CancellationTokenSource();
                    }

                    // Run on the thread pool: started on a UI thread, the loop's awaits would come back to it, and
                    // a Stop() called there (its Wait()) would then never return.
                    CancellationToken cancellationToken = _connectionCts.Token;
                    // The token is captured into a local before Task.Run, so the loop holds the
                    // token of this run even if a later Start replaces the source.
                    _connectionTask = Task.Run(() => RunTaskConnectionLoopAsync(cancellationToken));
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void Stop()
        {
            try
            {
                lock (_connectionLock)
                {
                    // Stop on a loop that is not running does nothing, and no token is cancelled.
                    if (!IsWorking) { return; }

                    _connectionCts.Cancel();

                    if (_connectionTask != null)
                    {
                        // Blocks while holding the lock until the loop observes cancellation. The
                        // loop itself never takes _connectionLock, so it can finish while Stop
                        // waits.
                        _connectionTask.Wait();
                        _connectionTask.Dispose();
                        _connectionTask = null;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        private async Task RunTaskConnectionLoopAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Every pass restarts from this state, and it is later overwritten by
                    // ReceivingData or by the outcome of the session.
                    Status = ConnectionStatus.ConnectionStarted;

                    // Early returns for bad settings (empty host, port 0, missing credentials or
                    // mountpoint) end the pass without an exception, so Status stays
                    // ConnectionStarted and the loop retries after the pause.
                    switch (Protocol)
                    {

                        case ConnectionProtocol.TcpRaw:
                            await TcpRawConnectionAsync(Host, Port, cancellationToken);
                            break;

                        case ConnectionProtocol.NtripV1:
                            await NtripConnectionAsync(Host, Port, Mountpoint, Username, Password, AccessToken, ForceNmeaSend, cancellationToken);
                            break;

                        case ConnectionProtocol.Hokuren:
                            await HokurenConnectionAsync(Username, Password, Port, HokurenUseOldServer, cancellationToken);
                            break;
                    };
                }
                catch (TimeoutException ex)
                {
                    // Raised by ReadWithTimeoutAsync, by the zero-byte restart in
                    // ReceiveLoopAsync, and by NtripWaitNmea.
                    Status = ConnectionStatus.ConnectionTimeout;
                    // Operation Timeout was occurred.
                }
                catch (OperationCanceledException ex)
                {
                    // A caller cancellation propagates here as OperationCanceledException; the
                    // timeout helpers turn their own expiry into TimeoutException, which is caught
                    // above.
                    Status = ConnectionStatus.ConnectionStopped;
                    // Task was intentionally cancelled.
                }
                catch (Exception ex)
                {
                    Status = ConnectionStatus.ConnectionError;
                    // Error was occurred during connecting.
                }
                finally
                {
                    this.PreDataReceiveFuncAsync = null;
                }

                try
                {
                    // Cancellation during the pause is swallowed; the while condition then sees
                    // the cancelled token and ends the loop.
                    await Task.Delay(ConnectSessionInterval, cancellationToken);
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs until cancellation or an exception. The decoder is created per session, so partial
        /// bytes from a dropped connection never join the next stream.
        /// </summary>
        private async Task ReceiveLoopAsync(Stream stream, CancellationToken cancellationToken)
        {
            var rtcmDecoder = new RtcmDecoder();
            var buffer = new Memory<byte>(new byte[4096]);

            DateTime? stoppedTime = null;

            while (!cancellationToken.IsCancellationRequested)
            {
                // Used only by the older Hokuren server, which needs the receive request repeated
                // before each read.
                if (PreDataReceiveFuncAsync != null)
                {
                    await PreDataReceiveFuncAsync.Invoke();
                }

                // Throws TimeoutException if no read completes within ConnectionTimeout, which
                // ends the session.
                int numRead = await ReadWithTimeoutAsync(stream, buffer, ConnectionTimeout, cancellationToken);

                if (numRead > 0)
                {
                    Status = ConnectionStatus.ReceivingData;

                    rtcmDecoder.AppendBinaryData(buffer.Span.Slice(0, numRead));

                    // The decoder keeps incomplete bytes between reads; this drains every complete
                    // message now buffered and stops when it yields null.
                    while (rtcmDecoder.GetNextMessage() is { } message)
                    {
                        if (OnReceivedRtcmMessageAsync != null) await OnReceivedRtcmMessageAsync.Invoke(message);
                    }

                    stoppedTime = null;
                }
                else if (numRead == 0)
                {
                    // A zero-byte read normally means the peer closed the stream, so reads return
                    // at once and the loop spins. stoppedTime marks the first such read: with the
                    // first zero at t=0 ms, a zero at t=10000 ms or later throws and forces a
                    // reconnect, and any data in between clears the mark.
                    stoppedTime ??= DateTime.Now;

                    if (DateTime.Now - stoppedTime >= TimeSpan.FromMilliseconds(ConnectionTimeout))
                    {
                        throw new TimeoutException($"{this.Protocol} Client will restart because zero byte since {stoppedTime}");
                    }
                }
                else
                {
                    break;
                }
            }
        }

        private static async Task SendRequestAsync(Stream stream, string request, CancellationToken cancellationToken)
        {
            // A stream that cannot be written is skipped silently and no exception is raised.
            if (stream.CanWrite)
            {
                // ASCII encoding replaces any non-ASCII character with '?', which affects
                // credentials, mountpoints and NMEA text.
                await stream.WriteAsync(Encoding.ASCII.GetBytes(request), cancellationToken);
                await stream.FlushAsync(cancellationToken);
            }
        }

        private static async ValueTask<int> ReadWithTimeoutAsync(
            Stream stream,
            Memory<byte> buffer,
            int millisecondsTimeout,
            CancellationToken cancellationToken)
        {
            // Each call gets a fresh timer, so the limit applies to this single read and not to
            // the whole session.
            using (var timeoutCts = new CancellationTokenSource(millisecondsTimeout))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken))
            {
                try
                {
                    return await stream.ReadAsync(buffer, linkedCts.Token);
                }
                catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested)
                {
                    throw new TimeoutException("The read operation timed out.");
                }
            }
        }

        private static bool IsValidHostname(string host)
        {
            // CheckHostName returns Unknown for null or empty input, so an unset host is rejected
            // along with Basic or malformed names.
            UriHostNameType hostType = Uri.CheckHostName(host);
            return hostType == UriHostNameType.Dns || hostType == UriHostNameType.IPv4 || hostType == UriHostNameType.IPv6;
        }

        private async Task HokurenConnectionAsync(string username, string password, ushort port, bool useOldServer, CancellationToken cancellationToken)
        {
            // Missing port or credentials end the pass quietly; the connection loop retries them
            // every 2 s.
            if (port == 0 || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) { return; }

            // Login uses a short connection of its own; the data connection is opened only after
            // an OK reply.
            if (await HokurenLoginAsync(username, password, cancellationToken))
            {
                try
                {
                    await HokurenReceiveLoopAsync(username, port, useOldServer, cancellationToken);
                }
                finally
                {
                    // The loop's token is cancelled by Stop, so the logout gets its own, bounded by the timeout.
                    using (var logoutCts = new CancellationTokenSource(ConnectionTimeout))
                    {
                        await HokurenLogoutAsync(username, logoutCts.Token);
                    }
                }
            }
            else
            {
                // HokurenLoginAsync swallows connection errors, so a network failure during login
                // also ends up reported as Unauthorized.
                Status = ConnectionStatus.Unauthorized;
            }
        }

        private static async Task<bool> HokurenLoginAsync(string username, string password, CancellationToken cancellationToken)
        {
            try
            {
                using (var client = new TcpClient(AddressFamily.InterNetwork))
                {
                    await client.ConnectAsync(HokurenHost, HokurenLoginPort, cancellationToken);

                    using (var stream = client.GetStream())
                    {
                        // Credentials are sent as one comma-separated ASCII line with no
                        // terminator, e.g. user "abc", password "xyz" gives "login,abc,xyz,2A".
                        string request = $"login,{username},{password},2A";
                        await SendRequestAsync(stream, request, cancellationToken);

                        // The result depends only on the first read of the reply, as judged by
                        // HokurenWaitResponseAsync.
                        return await HokurenWaitResponseAsync(stream, ConnectionTimeout, cancellationToken);
                    }
                }
            }
            catch (Exception ex) { }

            return false;
        }

        private static async Task<bool> HokurenLogoutAsync(string username, CancellationToken cancellationToken)
        {
            try
            {
                using (var client = new TcpClient(AddressFamily.InterNetwork))
                {
                    await client.ConnectAsync(HokurenHost, HokurenLoginPort, cancellationToken);

                    using (var stream = client.GetStream())
                    {
                        // The logout command carries only the username; "dummy" fills the third
                        // field where login sends the password.
                        string request = "logout,"+ username + ",dummy";
                        await SendRequestAsync(stream, request, cancellationToken);
                        return await HokurenWaitResponseAsync(stream, ConnectionTimeout, cancellationToken);
                    }
                }
            }
            catch (Exception ex) { }

            return false;
        }

        private async Task HokurenReceiveLoopAsync(string username, ushort port, bool useOldServer, CancellationToken cancellationToken)
        {
            using (var client = new TcpClient(AddressFamily.InterNetwork))
            {
                // The data connection goes to the fixed host but on the user-set Port, unlike
                // login and logout, which use HokurenLoginPort.
                await client.ConnectAsync(HokurenHost, port, cancellationToken);
                using (var stream = client.GetStream())
                {
                    if (useOldServer)
                    {
                        // The delegate captures this session's stream and token; ReceiveLoopAsync
                        // invokes it before every read, and the connection loop clears it once the
                        // session ends.
                        PreDataReceiveFuncAsync = async () => {
                            await HokurenSendReceiveRequest(stream, username, port, cancellationToken);
                        };
                    }
                    else
                    {
                        PreDataReceiveFuncAsync = null;
                        await HokurenSendReceiveRequest(stream, username, port, cancellationToken);
                    }

                    await ReceiveLoopAsync(stream, cancellationToken);
                }
            }
        }

        private static async Task HokurenSendReceiveRequest(Stream stream, string username, ushort port, CancellationToken cancellationToken)
        {
            // In this non-verbatim interpolated string "\\\\" yields two backslash characters, so
            // user "abc" on port 2101 sends abc,2101 followed by two backslashes.
            string request = $"{username},{port}\\\\";
            await SendRequestAsync(stream, request, cancellationToken);
        }

        private static async ValueTask<bool> HokurenWaitResponseAsync(Stream stream, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            try
            {
                // Only one read of at most 32 bytes is examined; a reply split across reads is
                // judged on its first part alone.
                var buffer = new Memory<byte>(new byte[32]);
                int numRead = await ReadWithTimeoutAsync(stream, buffer, millisecondsTimeout, cancellationToken);

                if (numRead > 0)
                {
                    string response = Encoding.ASCII.GetString(buffer.Span.Slice(0, numRead));

                    // The comparison is exact and ordinal, so a reply with trailing characters
                    // such as a line ending does not count as OK.
                    if (response.Equals("OK"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex) { }

            return false;
        }

        #region NTRIP client

        private static string NtripUserAgent
        {
            get
            {
                // Built from MAUI app name and version plus device model and OS version, and sent
                // after "NTRIP " in the User-Agent header.
                return $"{Microsoft.Maui.ApplicationModel.AppInfo.Name}/{Microsoft.Maui.ApplicationModel.AppInfo.VersionString}-{Microsoft.Maui.Devices.DeviceInfo.Model}/Android {Microsoft.Maui.Devices.DeviceInfo.VersionString}";
            }
        }

        private string nmeaGGA = string.Empty;
        /// <summary>
        /// NmeaGGA is written by NtripUpdateNmea from the caller's thread and read by the
        /// connection loop and the timer thread, so both accessors lock.
        /// </summary>
        private readonly object nmeaGGALockObj = new object();

        private string NmeaGGA
        {
            get
            {
                lock (nmeaGGALockObj)
                {
                    return this.nmeaGGA;
                }
            }
            set
            {
                lock (nmeaGGALockObj)
                {
                    this.nmeaGGA = value;
                }
            }
        }

        /// <summary>
        /// Set on each NTRIP attempt to whether the chosen mountpoint appears in the fetched source
        /// table; false when no table was obtained.
        /// </summary>
        public bool IsMpOnline { get; set; }

        public void NtripUpdateNmea(string nmeaGGA)
        {
            // Null or empty input is ignored, so once a sentence has arrived NmeaGGA stays
            // non-empty and is reused by later sessions.
            if (!string.IsNullOrEmpty(nmeaGGA))
            {
                this.NmeaGGA = nmeaGGA;
            }
        }

        private async Task NtripConnectionAsync(string host, ushort port, string mountpoint, string username, string password, string accessToken, bool forceNmeaSend, CancellationToken cancellationToken)
        {
            try
            {
                if (!IsValidHostname(host) || port == 0 || string.IsNullOrEmpty(mountpoint)) { return; }

                // Cleared first, so a failed fetch leaves an empty list rather than the previous
                // caster's table.
                this.SourceTable.Clear();

                // Uses a separate connection; the mountpoint stream is opened afterwards on a new
                // one.
                var sourceTable = await NtripGetSourcetableAsync(host, port, cancellationToken);

                if (sourceTable == null)
                {
                    Status = ConnectionStatus.MissingMountPoint;
                }
                else
                {
                    this.SourceTable = sourceTable;
                }

                // Matching is exact and case-sensitive against the trimmed names from the STR
                // rows.
                IsMpOnline = sourceTable?.Exists(x => x.mountpoint.Equals(mountpoint)) ?? false;

                // Find on a list of structs returns a default entry, not null, when nothing
                // matches, so targetMount is null only when no table was fetched. An unlisted
                // mountpoint is still requested with nmea false, and the caster's reply then sets
                // Status.
                var targetMount = sourceTable?.Find((x) =>
                {
                    return x.mountpoint.Equals(mountpoint);
                });

                if (targetMount != null)
                {
                    bool nmeaRequired = targetMount.Value.nmea || forceNmeaSend;

                    if (nmeaRequired)
                    {
                        // Throws TimeoutException if no GGA sentence arrives within
                        // ConnectionTimeout, so the mountpoint is not requested without a
                        // position.
                        await this.NtripWaitNmea(ConnectionTimeout, cancellationToken);
                    }

                    using (var client = new TcpClient(AddressFamily.InterNetwork))
                    {
                        await client.ConnectAsync(host, port, cancellationToken);

                        using (var stream = client.GetStream())
                        using (var reader = new StreamReader(stream))
                        {
                            await NtripSendRequestAsync(stream, mountpoint, username, password, accessToken, cancellationToken);

                            // Only an "ICY 200 OK" first line starts reception; on any other
                            // outcome the method returns normally and the loop retries after the
                            // pause.
                            if (await NtripWaitResponse(reader, ConnectionTimeout, cancellationToken))
                            {
                                if (nmeaRequired)
                                {
                                    // Send NMEA once immediately after connecting
                                    await NtripSendNmeaAsync(stream, NmeaGGA, cancellationToken);
                                    // Later GGA uploads come from a timer once per second, while
                                    // this task stays in the receive loop.
                                    this.NtripNmeaSendTimerStart(stream, cancellationToken);
                                }

                                await ReceiveLoopAsync(stream, cancellationToken);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Stops the timer whatever way the session ended, so no upload targets a closed
                // stream.
                NtripNmeaSendTimerStop();
            }
        }

        private async Task NtripWaitNmea(int millisecondsTimeout, CancellationToken cancellationToken)
        {
            using (var timeoutCts = new CancellationTokenSource(millisecondsTimeout))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken))
            {
                try
                {
                    // Polls every 100 ms; it returns at once when a sentence is already stored.
                    while (string.IsNullOrEmpty(this.NmeaGGA) && !linkedCts.IsCancellationRequested)
                    {
                        await Task.Delay(100, linkedCts.Token);
                    }
                }
                catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested)
                {
                    throw new TimeoutException("Waiting for valid NMEA data timed out.");
                }
            }
        }

        private async Task<bool> NtripWaitResponse(StreamReader reader, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            using (var timeoutCts = new CancellationTokenSource(millisecondsTimeout))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken))
            {
                try
                {
                    // Only the status line is checked; the reply headers are not read here.
                    string serverResponse = await reader.ReadLineAsync(linkedCts.Token);

                    if (serverResponse != null)
                    {
                        // A caster that does not serve the requested mountpoint answers with its
                        // source table, which is reported as OfflineMountPoint.
                        if (serverResponse.StartsWith("ICY 200 OK"))
                        {
                            return true;
                        }
                        else if (serverResponse.Contains("401 Unauthorized"))
                        {
                            Status = ConnectionStatus.Unauthorized;
                        }
                        else if (serverResponse.StartsWith("SOURCETABLE 200 OK"))
                        {
                            Status = ConnectionStatus.OfflineMountPoint;
                        }
                    }
                }
                catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested)
                {
                    Status = ConnectionStatus.ConnectionTimeout;
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    Status = ConnectionStatus.ConnectionStopped;
                }
            }

            // Reached on every outcome except ICY 200 OK, including timeouts and caller
            // cancellation, which set Status instead of throwing.
            return false;
        }

        private System.Timers.Timer _nmeaTimer;
        private void NtripNmeaSendTimerStart(Stream stream, CancellationToken cancellationToken)
        {
            // Fires every 1000 ms on a thread-pool thread, and each tick sends the latest stored
            // GGA sentence.
            _nmeaTimer = new System.Timers.Timer(1000);

            _nmeaTimer.Elapsed += async delegate (object source, ElapsedEventArgs e)
            {
                try
                {
                    // This asynchronous handler catches its own failures, so a failed upload skips
                    // that tick and neither stops the timer nor ends the session.
                    await NtripSendNmeaAsync(stream, this.NmeaGGA, cancellationToken);
                }
                catch (Exception ex)
                {
                    // Error was occurred during sending NMEA.
                }
            };

            _nmeaTimer.AutoReset = true;
            _nmeaTimer.Start();
            return;
        }

        private void NtripNmeaSendTimerStop()
        {
            // Safe to call when no timer was started, because both calls use null-conditional
            // access.
            _nmeaTimer?.Stop();
            _nmeaTimer?.Dispose();
            _nmeaTimer = null;
        }

        private static string NtripGetRequestHeader(string mountpoint, string username, string password, string accessToken = null)
        {
            string basicAuth = null;
            // Basic auth is added only when a username is given. It is Base64 of ASCII
            // "user:password", e.g. "u" and "p" give "u:p", which encodes to "dTpw".
            if (!string.IsNullOrEmpty(username))
            {
                string upPair = Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
                basicAuth = "Authorization: Basic " + upPair + "\r\n";
            }

            string bearerAuth = null;
            if (!string.IsNullOrEmpty(accessToken))
            {
                bearerAuth = "X-Authorization: Bearer " + accessToken + "\r\n";
            }

            // Null header parts add nothing to the concatenation, and a null mountpoint gives "GET
            // / HTTP/1.0", which asks for the source table. The final blank line ends the header
            // block.
            string request =
                "GET /" + $"{mountpoint}" + " HTTP/1.0\r\n" +
                "User-Agent: NTRIP " + NtripUserAgent + "\r\n" +
                "Accept: */*\r\n" +
                "Connection: close\r\n" +
                basicAuth +
                bearerAuth +
                "\r\n";

            return request;
        }

        private static async Task NtripSendRequestAsync(Stream stream, string mountpoint, string username, string password, string accessToken, CancellationToken cancellationToken)
        {
            string request = NtripGetRequestHeader(mountpoint, username, password, accessToken);
            await SendRequestAsync(stream, request, cancellationToken);
        }

        private static async Task NtripSendNmeaAsync(Stream stream, string nmeaGGA, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrEmpty(nmeaGGA))
            {
                // Makes sure each GGA sentence ends in CRLF, as the caster reads NMEA line by
                // line.
                if (!nmeaGGA.EndsWith("\r\n")) { nmeaGGA += "\r\n"; }
                await SendRequestAsync(stream, nmeaGGA, cancellationToken);
            }
        }

        public struct SourceTableParameters
        {
            public string mountpoint;
            /// <summary>
            /// True when the STR row's field at index 11 parses to a non-zero integer.
            /// </summary>
            public bool nmea;
        }

        public static async Task<List<SourceTableParameters>> NtripGetSourcetableAsync(string host, ushort port, CancellationToken cancellationToken)
        {
            using (var client = new TcpClient(AddressFamily.InterNetwork))
            {
                await client.ConnectAsync(host, port, cancellationToken);

                using (var stream = client.GetStream())
                {
                    // Sending a request for mountpoint null yields the root path, so the caster
                    // returns its source table.
                    await NtripSendRequestAsync(stream, null, null, null, null, cancellationToken);

                    using (var reader = new StreamReader(stream))
                    {
                        var sourceTable = new List<SourceTableParameters>();

                        string line;
                        // Reads until the caster closes the connection; the request sets
                        // "Connection: close", so the read ends when the server finishes the
                        // table.
                        while ((line = await reader.ReadLineAsync(cancellationToken)) != null)
                        {
                            if (line.StartsWith("STR"))
                            {
                                string[] items = line.Split(';');

                                // Rows with fewer than 18 fields are skipped. In a row such as
                                // "STR;MP1;...", index 1 holds the mountpoint and index 11 the
                                // NMEA flag.
                                if (items.Length >= 18)
                                {
                                    var param = new SourceTableParameters
                                    {
                                        mountpoint = items[1].Trim(),
                                        nmea = int.Parse(items[11].Trim()) != 0
                                    };

                                    sourceTable.Add(param);
                                }
                            }
                        }

                        if (sourceTable.Count > 0)
                        {
                            return sourceTable;
                        }
                    }
                }
            }

            // Null signals that no STR rows were found, which NtripConnectionAsync reports as
            // MissingMountPoint.
            return null;
        }

        #endregion

        private async Task TcpRawConnectionAsync(string host, ushort port, CancellationToken cancellationToken)
        {
            // Raw TCP sends no request; the server is expected to start sending RTCM as soon as
            // the connection is made.
            if (!IsValidHostname(host) || port == 0) { return; }

            using (var client = new TcpClient(AddressFamily.InterNetwork))
            {
                await client.ConnectAsync(host, port, cancellationToken);

                using (var stream = client.GetStream())
                {
                    await ReceiveLoopAsync(stream, cancellationToken);
                }
            }
        }

        #region Adapters

        private const string HokurenHost = "www.rtk.hokuren.or.jp";
        /// <summary>
        /// Login and logout each open a short connection to this port, while data is read on the
        /// user-set Port.
        /// </summary>
        private const int HokurenLoginPort = 7001;

        #endregion

        #region nested struct/class/enum define

        public enum ConnectionProtocol
        {
            None,
            TcpRaw,
            NtripV1,
            NtripV2,
            Hokuren
        }

        /// <summary>
        /// Written to Status by the connection loop and its helpers; ReceivingData is set on every
        /// read that returns data.
        /// </summary>
        public enum ConnectionStatus
        {
            ConnectionStopped,
            ConnectionStarted,
            ConnectionError,
            ReceivingData,
            Unauthorized,
            MissingMountPoint,
            OfflineMountPoint,
            ConnectionTimeout,
            RetryTimesOver
        };

        #endregion
    }

}
