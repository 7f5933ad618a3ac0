// Stand-in for the Java plugin com.belralin.android.BluetoothHelper (a device: the phone's Bluetooth), played on this
// machine. Discoverable = listening on a loopback TCP port, advertised by a file "<port>.bt" (name, port, pid lines)
// in the folder OBVOTO_BT_DIR names (default obvoto-bt in the temp folder); a scan lists those files; messages are
// lines. Callbacks are queued and delivered on the main loop as GameObject.Find(object).SendMessage(method, msg),
// as UnitySendMessage does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Stubs.Android
{
    /// <summary>
    /// Every bridge call is dispatched by name in Call, and each result reaches the game only as a
    /// queued string, delivered by Pump's next Update; nothing is queued until setCallbackName has
    /// named a target. The callback target, the queue and the set of helpers that listened or
    /// connected are static and shared by all instances. Each instance keeps its own listener,
    /// advert file, link and list of found ports. startConnectionAsClient's index counts into the
    /// ports found by the last startDiscovery, so a scan must come first. Accepting and reading run
    /// on background threads, and lock(this) guards the link and writer they share with sendMessage
    /// and cancelConnection.
    /// </summary>
    public class BluetoothHelper : IJavaStandIn
    {
        static string callbackObject, callbackMethod;
        static readonly ConcurrentQueue<string[]> inbox = new ConcurrentQueue<string[]>();
        static readonly HashSet<BluetoothHelper> live = new HashSet<BluetoothHelper>();
        static Pump pump;

        TcpListener listener;
        string advert;
        TcpClient link;
        StreamWriter writer;
        readonly List<int> found = new List<int>();

        static string Folder { get { return Environment.GetEnvironmentVariable("OBVOTO_BT_DIR") ?? Path.Combine(Path.GetTempPath(), "obvoto-bt"); } }

        /// <summary>The device name others' scans show, from the device id.</summary>
        static string DeviceName { get { return "ObvoTo " + SystemInfo.deviceUniqueIdentifier; } }

        public BluetoothHelper()
        {
            if (pump == null)
            {
                var go = new GameObject("BluetoothHelper");
                pump = go.AddComponent<Pump>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
        }

        public object Call(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "isSupported": case "isEnabled": return true;
                case "isDiscoverable": return advert != null;
                case "setCallbackName": callbackObject = (string)args[0]; callbackMethod = (string)args[1]; break;
                case "enableBluetooth": Post("enabled"); break;
                case "setUUID": case "disableBluetooth": case "stopDiscovery": break;
                case "startDiscoverable":
                    try { Listen(); Post("discoverable_success"); }
                    catch (Exception e) when (e is IOException || e is SocketException) { Post("discoverable_failed"); }
                    break;
                case "startConnectionAsServer":
                    Listen();
                    TcpListener l = listener;
                    new Thread(() => Accept(l)) { IsBackground = true }.Start();
                    break;
                case "startDiscovery": Discover(); break;
                case "startConnectionAsClient":
                    int index = (int)args[0];
                    if (index < 0 || index >= found.Count) { Post("not_connected"); break; }
                    live.Add(this);
                    new Thread(() => Connect(found[index])) { IsBackground = true }.Start();
                    break;
                case "sendMessage":
                    lock (this)
                        try { writer?.WriteLine((string)args[0]); } catch (IOException) { }
                    break;
                case "cancelConnection": Close(); break;
                default: throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            }
            return null;
        }

        /// <summary>Queues a callback for the object and method set now.</summary>
        static void Post(string msg)
        {
            if (callbackObject != null) inbox.Enqueue(new[] { callbackObject, callbackMethod, msg });
        }

        void Listen()
        {
            if (listener != null) return;
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Directory.CreateDirectory(Folder);
            advert = Path.Combine(Folder, port + ".bt");
            File.WriteAllText(advert + ".tmp", DeviceName + "\n" + port + "\n" + Environment.ProcessId + "\n");
            File.Move(advert + ".tmp", advert, true);
            live.Add(this);
        }

        /// <summary>Lists the advertised devices of live processes, other than this one, in port order.</summary>
        void Discover()
        {
            found.Clear();
            Directory.CreateDirectory(Folder);
            foreach (string f in Directory.GetFiles(Folder, "*.bt").OrderBy(f => f, StringComparer.Ordinal))
            {
                if (f == advert) continue;
                string[] d;
                try { d = File.ReadAllLines(f); } catch (IOException) { continue; }
                if (!Alive(int.Parse(d[2]))) { File.Delete(f); continue; }
                found.Add(int.Parse(d[1]));
                Post(d[0]);
            }
            Post("discovery_finished");
        }

        static bool Alive(int pid)
        {
            try { return !Process.GetProcessById(pid).HasExited; } catch (ArgumentException) { return false; }
        }

        void Accept(TcpListener l)
        {
            TcpClient c;
            try { c = l.AcceptTcpClient(); } catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
            lock (this)
            {
                if (listener != l) { c.Close(); return; }
                StopListening();
            }
            Open(c);
        }

        void Connect(int port)
        {
            var c = new TcpClient();
            try { c.Connect(IPAddress.Loopback, port); } catch (SocketException) { Post("not_connected"); return; }
            Open(c);
        }

        /// <summary>Runs on the socket's thread: reports "connected", posts each line received, and "disconnected"
        /// when the peer closes (not after cancelConnection here).</summary>
        void Open(TcpClient c)
        {
            lock (this)
            {
                link?.Close();
                link = c;
                writer = new StreamWriter(c.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            }
            Post("connected");
            var reader = new StreamReader(c.GetStream(), new UTF8Encoding(false));
            try { for (string line; (line = reader.ReadLine()) != null;) Post(line); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            lock (this)
            {
                if (link != c) return;
                link = null; writer = null;
            }
            c.Close();
            Post("disconnected");
        }

        void StopListening()
        {
            if (advert != null) File.Delete(advert);
            advert = null;
            listener?.Stop();
            listener = null;
        }

        void Close()
        {
            lock (this)
            {
                StopListening();
                link?.Close();
                link = null; writer = null;
            }
        }

        /// <summary>Hidden object that delivers the queued callbacks each frame; its end (the app's) closes every
        /// helper's sockets.</summary>
        class Pump : MonoBehaviour
        {
            void Update()
            {
                while (inbox.TryDequeue(out string[] m))
                {
                    GameObject target = GameObject.Find(m[0]);
                    if (target != null) target.SendMessage(m[1], m[2]);
                }
            }

            void OnDestroy()
            {
                foreach (BluetoothHelper h in live) h.Close();
                live.Clear();
                callbackObject = null;
                inbox.Clear();
            }
        }
    }
}
