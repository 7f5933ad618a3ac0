/*
 * Inert IBluetoothAdapter that BluetoothManager creates on every build other than an Android
 * device build, including the Unity editor. Its methods return without doing anything, and all
 * three status properties report false, so callers see an unsupported, disabled adapter.
 */
namespace ObvoTo.Networking.Bluetooth
{
	public class BluetoothStub : IBluetoothAdapter
	{
		public BluetoothStub()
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
				// Returning false here lets callers find out that Bluetooth cannot be used.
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

		public void SetUUID (string mostSigBits, string leastSigBits)
		{
		}

		public void SetUUID (string UUID)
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
