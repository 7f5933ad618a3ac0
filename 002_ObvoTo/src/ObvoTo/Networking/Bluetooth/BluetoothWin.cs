/*
 * A no-op IBluetoothAdapter: every command is empty, and IsSupported, IsEnabled and IsDiscoverable
 * all return false, so callers see an unsupported, disabled adapter. It keeps no state and needs
 * no setup, and its constructor and Dispose do nothing.
 */
namespace ObvoTo.Networking.Bluetooth
{
	public class BluetoothWin : IBluetoothAdapter
	{
		public BluetoothWin()
		{
		}
		public void EnableBluetooth ()
		{
		}
		public void DisableBluetooth ()
		{
		}
		public void StartScanDevices ()
		{
		}
		public void StopScanDevices ()
		{
		}
		public void StartDiscoverable ()
		{
		}
		public void StopDiscoverable ()
		{
		}
		public void StartConnectionAsServer ()
		{
		}
		public void StartConnectionAsClient (int deviceIndex)
		{
		}
		public void SendMessage (string msg)
		{
		}
		public void StopConnection ()
		{
		}
		public bool IsSupported {
			get {
				return false;
			}
		}
		public bool IsEnabled {
			get {
				return false;
			}
		}
		public bool IsDiscoverable {
			get {
				return false;
			}
		}
		public void SetUUID (string UUID)
		{
		}
		public void SetUUID (string mostSigBits, string leastSigBits)
		{
		}
		public void SetCallbackName (string callbackObjectName, string callbackMethodName)
		{
		}
		public void Dispose ()
		{
		}
	}
}
