/*
 * Implements IBluetoothAdapter on Android by forwarding each call to a Java helper object through
 * Unity's AndroidJavaObject bridge. The constructor creates one helper instance, and the
 * properties and commands call instance methods on it by name. Callback registration instead goes
 * through a static method on the same Java class. Only the three status properties return values.
 * BluetoothManager creates this adapter in Awake on Android device builds.
 */
using UnityEngine;
using ObvoTo.Networking.Bluetooth;

namespace ObvoTo.Networking.Bluetooth
{
	public class BluetoothAndroid : IBluetoothAdapter
	{
		/// <summary>
		/// This is the Java instance created in the constructor, and every instance call in this
		/// class goes to it.
		/// </summary>
		private AndroidJavaObject helper;
		
		public BluetoothAndroid()
		{
			this.helper = new AndroidJavaObject("com.belralin.android.BluetoothHelper");

		}

		public bool IsSupported {
			get{ return this.helper.Call<bool> ("isSupported");}
		}
		
		public bool IsEnabled {
			get{ return this.helper.Call<bool> ("isEnabled");}
		}
		
		public bool IsDiscoverable {
			get{ return this.helper.Call<bool> ("isDiscoverable");}
		}
		
		public void SetUUID (string mostSigBits, string leastSigBits)
		{
			// The explicit two-element array makes both strings separate arguments to the Java
			// setUUID method.
			helper.Call ("setUUID", new object[2]{mostSigBits, leastSigBits});
		}
		
		public void SetUUID (string UUID)
		{
			helper.Call ("setUUID", UUID);
		}
		
		public void SetCallbackName (string callbackObjectName, string callbackMethodName)
		{
			// Callback names go to a static Java method, not to the helper instance, and the using
			// block disposes the temporary class reference.
			using (AndroidJavaClass jc = new AndroidJavaClass("com.belralin.android.BluetoothHelper"))
			{
				jc.CallStatic("setCallbackName", new object[2]{callbackObjectName, callbackMethodName});
			}
		}
		
		public void EnableBluetooth ()
		{
			this.helper.Call ("enableBluetooth");
		}
		
		public void DisableBluetooth ()
		{
			this.helper.Call ("disableBluetooth");
		}
		
		public void StartScanDevices ()
		{
			// Discovery starts only when IsEnabled reports true, which costs one extra call into
			// Java; when Bluetooth is off, the request does nothing.
			if(this.IsEnabled)
				this.helper.Call ("startDiscovery");
		}
		
		public void StopScanDevices ()
		{
			this.helper.Call ("stopDiscovery");
		}
		
		public void StartDiscoverable ()
		{
			this.helper.Call ("startDiscoverable");
		}
		
		public void StopDiscoverable ()
		{
		}

		public void StartConnectionAsServer ()
		{
			this.helper.Call ("startConnectionAsServer");
		}

		public void StartConnectionAsClient (int deviceIndex)
		{
			this.helper.Call ("startConnectionAsClient", new object[1]{deviceIndex});
		}
		
		public void SendMessage (string msg)
		{
			this.helper.Call ("sendMessage", msg);
		}
		
		public void StopConnection ()
		{
			this.helper.Call ("cancelConnection");
		}
		
		public void Dispose ()
		{
		}
	}
}
