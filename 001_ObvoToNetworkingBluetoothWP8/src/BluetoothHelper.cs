/*
 * Every member here does nothing: each property returns false and each method returns at once, so
 * callers see Bluetooth as unsupported, disabled and not discoverable.
 */
using System;

namespace ObvoTo.Networking.Bluetooth.WP8
{
	public class BluetoothHelper
	{
		public BluetoothHelper ()
		{
		}


		#region Static Methods

		public static void ShowBluetoothSettings() { }

		#endregion

		#region Properties

		/// <summary>
		/// Fixed at false; no field here changes it, whatever is called first.
		/// </summary>
		public bool IsSupported { get { return false; } }


		public bool IsEnabled { get { return false; } }

		public bool IsDiscoverable { get { return false; } }
		

		#endregion

		#region Methods

		public void SetUUID(string UUID) { }

		public void SetCallback(Action<string> callbackMethod) { }


		public void EnableBluetooth() { }


		public void DisableBluetooth() { }

		public void StartScanDevices() { }


		public void StopScanDevices() { }


		public void StartDiscoverable() { }


		public void StopDiscoverable() { }

		public void StartConnectionAsServer() { }


		/// <summary>
		/// Any deviceIndex, negative included, is accepted without error.
		/// </summary>
		public void StartConnectionAsClient(int deviceIndex) { }


		public void StopConnection() { }

		public void SendMessage(string msg) { }

		#endregion
	}
}
