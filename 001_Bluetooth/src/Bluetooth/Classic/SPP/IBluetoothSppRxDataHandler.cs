/*
 * Receives bytes read from the SPP link; the service awaits each call before reading again.
 */
using System;
using System.Threading.Tasks;

namespace Bluetooth.Classic.SPP;

public interface IBluetoothSppRxDataHandler
{
    Task OnReceived(ReadOnlyMemory<byte> buffer);
}
