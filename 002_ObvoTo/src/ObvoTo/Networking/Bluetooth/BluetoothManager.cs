using UnityEngine;

namespace ObvoTo.Networking.Bluetooth
{
	public class BluetoothManager : MonoBehaviour
	{
		public const string BLUETOOTH_ENABLED = "enabled";
		public const string BLUETOOTH_DISABLED = "disabled";
		public const string CONNECTION_SUCCESS = "connected";
		public const string CONNECTION_FAILED = "not_connected";
		public const string DISCOVERABLE_SUCCESS = "discoverable_success";
		public const string DISCOVERABLE_FAILED = "discoverable_failed";
		public const string DISCOVERY_FINISHED = "discovery_finished";
		public const string DISCONNECTED = "disconnected";
		
		private IBluetoothAdapter adapter;

		public bool IsSupported 
		{
			get{ return this.adapter.IsSupported;}
		}
		
		public bool IsEnabled 
		{
			get{ return this.adapter.IsEnabled;}
		}
		
		public bool IsDiscoverable 
		{
			get{return this.adapter.IsDiscoverable;}
		}

		void Awake()
		{
			DontDestroyOnLoad (this.gameObject);
			#if (UNITY_ANDROID && !UNITY_EDITOR)
			this.adapter = new BluetoothAndroid ();
			#else
			this.adapter = new BluetoothStub ();
			#endif
		}

		public void SetUUID (string mostSigBits, string leastSigBits)
		{
			adapter.SetUUID (mostSigBits, leastSigBits);
		}

		public void SetUUID (string UUID)
		{
			adapter.SetUUID (UUID);
		}

		public void SetCallbackName (string callbackObjectName, string callbackMethodName)
		{
			adapter.SetCallbackName (callbackObjectName, callbackMethodName);
		}
		
		public void EnableBluetooth ()
		{
			this.adapter.EnableBluetooth ();
		}
		
		public void DisableBluetooth ()
		{
			this.adapter.DisableBluetooth ();
		}
		
		public void StartScanDevices ()
		{
			this.adapter.StartScanDevices ();
		}
		
		public void StopScanDevices ()
		{
			this.adapter.StopScanDevices ();
		}
		
		public void StartDiscoverable ()
		{
			this.adapter.StartDiscoverable ();
		}

		public void StopDiscoverable ()
		{
			this.adapter.StopDiscoverable ();
		}
		
		public void StartConnectionAsServer ()
		{
			this.adapter.StartConnectionAsServer ();
		}
		
		public void StartConnectionAsClient (int deviceIndex)
		{
			this.adapter.StartConnectionAsClient (deviceIndex);

		}
		
		public void Send (string msg)
		{
			this.adapter.SendMessage (msg);
		}
		
		public void StopConnection ()
		{
			this.adapter.StopConnection ();
		}
		
		public void Dispose ()
		{
			DestroyImmediate (this.gameObject);
		}
		
		void OnDestroy ()
		{
			this.adapter.Dispose ();
		}
	}
}
