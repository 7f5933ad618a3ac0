// Stand-in for the Unity engine: the Android Java bridge, handing calls to C# stand-ins registered by Java class name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// A C# stand-in for one Java class (and its instances): receives the static and the instance calls.
    public interface IJavaStandIn
    {
        object Call(string methodName, object[] args);
    }

    public delegate void AndroidJavaRunnable();

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// Static and instance calls both reach IJavaStandIn.Call; reading a static field f is Call("get:f").
    /// An IJavaStandIn result asked for as AndroidJavaObject comes back wrapped. An unregistered class throws,
    /// as off the device.
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, Func<IJavaStandIn>> classes = new Dictionary<string, Func<IJavaStandIn>>();
        readonly IJavaStandIn standIn;

        public static void Register(string className, Func<IJavaStandIn> factory) { classes[className] = factory; }

        public AndroidJavaObject(string className, params object[] args)
        {
            if (!classes.TryGetValue(className, out Func<IJavaStandIn> factory))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            standIn = factory();
        }

        AndroidJavaObject(IJavaStandIn standIn) { this.standIn = standIn; }

        static T Result<T>(object r)
        {
            if (r is IJavaStandIn s && typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(s);
            return r == null ? default : (T)r;
        }

        public void Call(string methodName, params object[] args) { standIn.Call(methodName, args); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => Result<ReturnType>(standIn.Call(methodName, args));
        public void CallStatic(string methodName, params object[] args) { standIn.Call(methodName, args); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => Result<ReturnType>(standIn.Call(methodName, args));
        public FieldType GetStatic<FieldType>(string fieldName) => Result<FieldType>(standIn.Call("get:" + fieldName, new object[0]));
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
