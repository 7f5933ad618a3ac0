/*
 * BluetoothManager forwards all its Bluetooth work to this contract, so platform implementations
 * can be swapped behind it. Status comes from three boolean properties, and every other member
 * returns nothing.
 */
namespace ObvoTo.Networking.Bluetooth
{
	public interface IBluetoothAdapter
	{
		bool IsSupported { get; }
		bool IsEnabled { get; }
		bool IsDiscoverable { get; }
		void SetUUID (string mostSigBits, string leastSigBits);
		void SetUUID (string UUID);
		void SetCallbackName (string callbackObjectName, string callbackMethodName);
		void EnableBluetooth ();
		void DisableBluetooth ();
		void StartScanDevices ();
		void StopScanDevices ();
		void StartDiscoverable ();
		void StopDiscoverable ();
		void StartConnectionAsServer ();
		void StartConnectionAsClient (int deviceIndex);
		void SendMessage (string msg);
		void StopConnection ();
		void Dispose ();
	}
}
