/*
 * Keeps one Bluetooth Classic RFCOMM link to a device on a background task and reports its life
 * cycle to an Android Handler as messages carrying the device name. Connect starts
 * RunTaskConnectionAsync, which tries the device's service UUIDs in turn until one connects. It
 * then publishes the output stream for the Write methods and passes received bytes to
 * RxDataHandler until the link ends. Stop cancels the token and closes the socket so a blocked
 * read or connect returns, then waits for the task. _connectionLock orders Connect against Stop,
 * _socketLock guards _socket, and _writeLock guards _writeStream so that a write never overlaps a
 * stream swap.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.OS;
using Java.Util;
using Stream = System.IO.Stream;

namespace Bluetooth.Classic.SPP;

public class BluetoothSppService
{
    public enum ConnectionStateEnum
    {
        Disconnected = 0,
        Connected = 1
    }

    // Intent request codes
    public const int REQUEST_CONNECT_DEVICE = 1;
    public const int REQUEST_ENABLE_BT = 2;

    /// <summary>
    /// Values for Message.What. The connection task posts only CONNECTED, FAIL and LOST.
    /// </summary>
    public const int MESSAGE_STATE_CHANGE = 1;
    public const int MESSAGE_READ = 2;
    public const int MESSAGE_WRITE = 3;
    public const int MESSAGE_CONNECTED = 4;
    public const int MESSAGE_FAIL = 5;
    public const int MESSAGE_LOST = 6;
    /// <summary>
    /// Bundle key under which every posted message carries the device name.
    /// </summary>
    public const string DEVICE_NAME = "device_name";

    private readonly Handler _handler;
    private readonly object _socketLock = new();
    /// <summary>
    /// Reused across connections while it can be reset, and replaced once it has been cancelled.
    /// </summary>
    private CancellationTokenSource _connectionCts = new();
    private readonly object _connectionLock = new();
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    private BluetoothSocket? _socket;
    /// <summary>
    /// Null before the first Connect and again after Stop has waited for the task.
    /// </summary>
    private Task _connectionTask;

    /// <summary>
    /// Non-null only while a connected socket has a writable output stream; the Write methods
    /// return false while it is null.
    /// </summary>
    private Stream? _writeStream;

    // UUID for SPP
    private static readonly UUID SPP_UUID =
        UUID.FromString("00001101-0000-1000-8000-00805F9B34FB") ??
        throw new InvalidOperationException("Failed to parse UUID.");

    public BluetoothSppService(Handler handler)
    {
        _handler = handler;
    }

    public BluetoothDevice? BluetoothDevice { get; private set; }
    public IBluetoothSppRxDataHandler? RxDataHandler { get; set; }

    public bool IsConnected
    {
        get
        {
            lock (_socketLock)
            {
                // The connection task replaces _socket, so the read is taken under the same lock.
                return _socket?.IsConnected ?? false;
            }
        }
    }

    /// <summary>
    /// Does nothing if no connection task exists or the task has already finished. Any exception is
    /// swallowed.
    /// </summary>
    public void Stop()
    {
        try
        {
            lock (_connectionLock)
            {
                if (_connectionTask is null || _connectionTask.IsCompleted)
                {
                    return;
                }

                // Cancelling before closing the socket matters: when the close makes the pending
                // connect or read throw, the task's catch sees the cancellation and reports
                // MESSAGE_LOST instead of MESSAGE_FAIL and trying the next UUID.
                _connectionCts.Cancel();

                // Unblocks pending synchronous Write() calls which are waiting on Stream.Read()
                // https://developer.android.com/reference/java/io/InputStream#read()
                lock (_socketLock)
                {
                    if (_socket is not null && _socket.IsConnected)
                    {
                        _socket.Close();
                    }
                }

                if (_connectionTask is not null)
                {
                    // Blocks the caller until the task's finally block has cleared the write
                    // stream and closed the socket. _connectionLock is held meanwhile, so a
                    // concurrent Connect waits too.
                    _connectionTask.Wait();
                    _connectionTask.Dispose();
                    _connectionTask = null!;
                }
            }
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// Returns at once; the outcome arrives later as a handler message. A call while a task is
    /// still running is ignored. With validateProfile set, only the SPP UUID is tried.
    /// </summary>
    public void Connect(BluetoothDevice device, bool validateProfile = false)
    {
        try
        {
            lock (_connectionLock)
            {
                if (_connectionTask is not null && !_connectionTask.IsCompleted)
                {
                    // Already connected or establishing connection
                    return;
                }

                // TryReset fails once the source has been cancelled (after Stop), so a fresh
                // source is needed, or the new task would see cancellation immediately.
                if (!_connectionCts.TryReset())
                {
                    _connectionCts.Dispose();
                    _connectionCts = new CancellationTokenSource();
                }

                // An async method runs synchronously until its first await, so the UUID lookup and
                // socket creation happen on the calling thread while _connectionLock is held.
                _connectionTask = RunTaskConnectionAsync(device, validateProfile, _connectionCts.Token);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Posts nothing when no handler was given; otherwise it sends one message whose Bundle holds a
    /// single string.
    /// </summary>
    private void HandlerSendMessage(int what, string key, string value)
    {
        if (_handler is not null)
        {
            var bundle = new Bundle();
            bundle.PutString(key, value);

            var msg = _handler.ObtainMessage(what);
            msg.Data = bundle;

            _handler.SendMessage(msg);
        }
    }

    /// <summary>
    /// Tries UUIDs in the order GetUuids returns them; a null array means nothing is tried and no
    /// message is posted. Each attempt's finally block clears the write stream and _socket and
    /// closes its socket, so at most one socket is open at a time.
    /// </summary>
    private async Task RunTaskConnectionAsync(BluetoothDevice device, bool validateProfile, CancellationToken cancellationToken)
    {
        // https://developer.android.com/reference/android/bluetooth/BluetoothDevice#createInsecureRfcommSocketToServiceRecord(java.util.UUID)
        BluetoothDevice = device;
        var uuids = device.GetUuids();
        if (uuids is not null)
        {
            foreach (var uuid in uuids)
            {
                BluetoothSocket? bluetoothSocket = null;
                var connected = false;
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (validateProfile && !SPP_UUID.Equals(uuid.Uuid))
                    {
                        // Ignore UUID for non-SPP profiles
                        continue;
                    }

                    // Empty UUIDs return a Guid with all zeros "00000000-0000-0000-0000-000000000000"
                    if (new Guid(uuid.ToString()!) != Guid.Empty)
                    {
                        // Device supports SPP

                        // Create a RFCOMM (SPP) connection
                        var candidate = device.CreateInsecureRfcommSocketToServiceRecord(uuid.Uuid);

                        if (candidate is null)
                        {
                            throw new InvalidOperationException("Failed to create RFCOMM socket.");
                        }

                        bluetoothSocket = candidate;

                        lock (_socketLock)
                        {
                            _socket = bluetoothSocket;
                        }

                        // ConnectAsync takes no token. Stop can interrupt it only by closing
                        // _socket, and that works because _socket is set before this call.
                        await bluetoothSocket.ConnectAsync();
                        connected = true;

                        HandlerSendMessage(MESSAGE_CONNECTED, DEVICE_NAME, device.Name!);

                        if (bluetoothSocket.OutputStream is not null && bluetoothSocket.OutputStream.CanWrite)
                        {
                            try
                            {
                                // Taken without a token so that any write in progress finishes
                                // before the stream is published.
                                await _writeLock.WaitAsync(CancellationToken.None);
                                _writeStream = bluetoothSocket.OutputStream;
                            }
                            finally
                            {
                                _writeLock.Release();
                            }
                        }

                        if (bluetoothSocket.InputStream is not null && bluetoothSocket.InputStream.CanRead)
                        {
                            // Returns only by throwing, which lands in the catch as a lost link.
                            // If RxDataHandler is unset, this throws at once, so the link is
                            // reported lost right after MESSAGE_CONNECTED.
                            await RunTaskReceiveDataAsync(bluetoothSocket.InputStream, cancellationToken);
                        }

                        // Reached only when the input stream is missing or unreadable. A receive
                        // loop ending in an error goes to the catch, which reports the link lost and stops.
                        break;
                    }
                }
                catch (Exception)
                {
                    // Cancellation (Stop) or an error after connecting ends the link: report
                    // MESSAGE_LOST and try no further UUIDs. Any other error posts MESSAGE_FAIL and
                    // the loop continues.
                    if (cancellationToken.IsCancellationRequested || connected)
                    {
                        HandlerSendMessage(MESSAGE_LOST, DEVICE_NAME, device.Name!);
                        break;
                    }

                    // A failure before connecting moves on to the next UUID. If every UUID fails,
                    // one MESSAGE_FAIL is posted per attempt.
                    HandlerSendMessage(MESSAGE_FAIL, DEVICE_NAME, device.Name!);
                }
                finally
                {
                    try
                    {
                        // The write stream is cleared first, under the write lock, so no Write
                        // touches the stream of a closing socket. Then _socket is cleared so
                        // IsConnected turns false, and only then is the socket closed.
                        await _writeLock.WaitAsync(CancellationToken.None);
                        _writeStream = null;
                    }
                    finally
                    {
                        _writeLock.Release();
                    }

                    lock (_socketLock)
                    {
                        _socket = null;
                    }

                    bluetoothSocket?.Close();
                    bluetoothSocket?.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Ends only by throwing: on cancellation, on a read error such as the socket being closed, or
    /// when the stream or RxDataHandler is unusable.
    /// </summary>
    private async Task RunTaskReceiveDataAsync(Stream stream, CancellationToken cancellationToken)
    {
        if (!stream.CanRead)
        {
            throw new InvalidOperationException("The stream does not support reading.");
        }

        if (RxDataHandler is null)
        {
            throw new InvalidOperationException("No handler for received data.");
        }

        // One 2048-byte buffer is reused for every read. The slice given to OnReceived is
        // overwritten by the next read, so a handler must copy any bytes it keeps past its awaited
        // call.
        var buffer = new Memory<byte>(new byte[2048]);
        while (true)
        {
            var bytes = await stream.ReadAsync(buffer, cancellationToken);
            if (bytes > 0)
            {
                await RxDataHandler.OnReceived(buffer.Slice(0, bytes));
            }

            // Checked after every read, so cancellation ends the loop even while reads keep
            // returning data.
            cancellationToken.ThrowIfCancellationRequested();
        }
    }

    public bool Write(byte[] buffer)
    {
        return Write(buffer.AsSpan());
    }

    public bool Write(byte[] buffer, int startIndex, int length)
    {
        // AsSpan runs before the try block, so an out-of-range startIndex or length throws to the
        // caller instead of returning false.
        return Write(buffer.AsSpan(startIndex, length));
    }

    /// <summary>
    /// Blocks until _writeLock is free. Returns true only when connected and both the write and the
    /// flush succeed; any exception gives false, and so does a call before Connect or after Stop.
    /// </summary>
    public bool Write(ReadOnlySpan<byte> buffer)
    {
        try
        {
            _writeLock.Wait();
            if (IsConnected && _writeStream is not null)
            {
                _writeStream.Write(buffer);
                _writeStream.Flush();
                return true;
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            _writeLock.Release();
        }

        return false;
    }

    public async Task<bool> WriteAsync(byte[] buffer, CancellationToken cancellationToken = default)
    {
        return await WriteAsync(buffer.AsMemory(), cancellationToken);
    }

    public async Task<bool> WriteAsync(byte[] buffer, int start, int length, CancellationToken cancellationToken = default)
    {
        // As with Write, AsMemory throws for an invalid range before any lock is taken.
        return await WriteAsync(buffer.AsMemory(start, length), cancellationToken);
    }

    /// <summary>
    /// Same contract as the synchronous Write, but waits for the lock asynchronously; a cancelled wait throws
    /// without taking the lock.
    /// </summary>
    public async Task<bool> WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
    {
        await _writeLock.WaitAsync(cancellationToken);
        try
        {
            if (IsConnected && _writeStream is not null)
            {
                // Once the lock is held, a cancellation during the write or flush is caught like
                // any other error and yields false.
                await _writeStream.WriteAsync(buffer, cancellationToken);
                await _writeStream.FlushAsync(cancellationToken);
                return true;
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            _writeLock.Release();
        }

        return false;
    }
}
