/*
 * Callback for received bytes, passed as a slice of a buffer: start index and length.
 */
namespace BluetoothSpp
{
	public interface IBluetoothSppRxDataHandler
	{
		void OnReceived(byte[] buffer, int startIndex, int length);
	}
}
