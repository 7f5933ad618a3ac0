/*
 * Implements IBluetoothAdapter by delegating to a BluetoothHelper from the WP8 namespace and
 * adapts that helper's string callbacks to Unity messages. SetCallbackName finds a scene
 * GameObject by name and registers UnitySendMessage with the helper, and that method forwards each
 * string to the named method on the object. Dispose unregisters the callback. The status
 * properties and commands pass straight through to the helper.
 */
using System;
using ObvoTo.Networking.Bluetooth.WP8;
using UnityEngine;

namespace ObvoTo.Networking.Bluetooth
{
	public class BluetoothWP8 : IBluetoothAdapter
	{
		private BluetoothHelper helper;
		
		/// <summary>
		/// This field is null whenever no callback target was found, and UnitySendMessage checks it
		/// before sending.
		/// </summary>
		private GameObject callbackObject;
		
		private string callbackMethodName;
		
		public BluetoothWP8()
		{
			this.helper = new BluetoothHelper();

		}
		
		#region IBluetoothAdapter implementation
		#region IBluetoothAdapter implementation
		public bool IsSupported {
			get{ 
				return this.helper.IsSupported;
			}
		}
		
		public bool IsEnabled {
			get{ 
				return this.helper.IsEnabled;
			}
		}
		
		public bool IsDiscoverable {
			get{ 
				return this.helper.IsDiscoverable;
			}
		}
		#endregion

		public void SetUUID (string mostSigBits, string leastSigBits)
		{
		}

		public void SetUUID (string UUID)
		{
			this.helper.SetUUID(UUID);
		}

		public void SetCallbackName (string objectName, string methodName)
		{
			this.callbackObject = GameObject.Find(objectName);
			// If no object has that name, the method name is cleared and the helper's callback is
			// removed, so an earlier target stops receiving messages.
			if(this.callbackObject == null)
			{
				this.callbackMethodName = null;
				// The cast chooses the Action<string> overload of SetCallback for the null
				// argument.
				helper.SetCallback((Action<string>)null);
			}
			else
			{
				this.callbackMethodName = methodName;
				this.helper.SetCallback(UnitySendMessage);
			}
		}
		
		public void EnableBluetooth ()
		{
			this.helper.EnableBluetooth ();
		}
		
		public void DisableBluetooth ()
		{
			this.helper.DisableBluetooth ();
		}
		
		public void StartScanDevices ()
		{
			this.helper.StartScanDevices ();
		}
		
		public void StopScanDevices ()
		{
			this.helper.StopScanDevices ();
		}
		
		public void StartDiscoverable ()
		{
			this.helper.StartDiscoverable ();
		}

		public void StopDiscoverable ()
		{
			this.helper.StopDiscoverable ();
		}

		public void StartConnectionAsServer ()
		{
			this.helper.StartConnectionAsServer ();
		}
		
		public void StartConnectionAsClient (int deviceIndex)
		{
			this.helper.StartConnectionAsClient (deviceIndex);
		}
		
		public void SendMessage (string msg)
		{
			this.helper.SendMessage (msg);
		}
		
		public void StopConnection ()
		{
			this.helper.StopConnection ();
		}
		#endregion
		
		private void UnitySendMessage (string msg)
		{
			if(this.callbackObject != null)
			{
				// GameObject.SendMessage calls the named method on the object's components and
				// passes the string as the argument.
				this.callbackObject.SendMessage(this.callbackMethodName, msg);
			}
		}
		
		public void Dispose ()
		{
			this.callbackObject = null;
			this.callbackMethodName = null;
			this.helper.SetCallback((Action<string>)null);
		}
	}
}
