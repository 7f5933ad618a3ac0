namespace ObvoTo.Networking.Bluetooth
{
    /// <summary>
    /// Results come back as string messages to the object and method set by SetCallbackName, not as
    /// return values.
    /// </summary>
    public interface IBluetoothAdapter
    {
        bool IsSupported { get; }

        bool IsEnabled { get; }

        bool IsDiscoverable { get; }

        void SetUUID(string mostSigBits, string leastSigBits);

        void SetUUID(string UUID);
        
        void SetCallbackName(string callbackObjectName, string callbackMethodName);

        void EnableBluetooth();

        void DisableBluetooth();

        void StartScanDevices();

        void StopScanDevices();

        void StartDiscoverable();

        void StopDiscoverable();

        void StartConnectionAsServer();

        /// <summary>
        /// deviceIndex counts devices from zero in the order the scan reported them.
        /// </summary>
        void StartConnectionAsClient(int deviceIndex);

        void SendMessage(string msg);

        void StopConnection();

        void Dispose();
    }
}
