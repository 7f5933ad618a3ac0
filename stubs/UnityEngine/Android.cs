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
    /// An AndroidJavaObject argument reaches the stand-in as its IJavaStandIn, and an IJavaStandIn result
    /// asked for as AndroidJavaObject comes back wrapped. An unregistered class throws, as off the device.
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, Func<object[], IJavaStandIn>> classes = new Dictionary<string, Func<object[], IJavaStandIn>>();
        readonly IJavaStandIn standIn;

        public static void Register(string className, Func<object[], IJavaStandIn> factory) { classes[className] = factory; }

        public AndroidJavaObject(string className, params object[] args)
        {
            if (!classes.TryGetValue(className, out Func<object[], IJavaStandIn> factory))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            standIn = factory(Unwrap(args));
        }

        AndroidJavaObject(IJavaStandIn standIn) { this.standIn = standIn; }

        static object[] Unwrap(object[] args) => Array.ConvertAll(args, a => a is AndroidJavaObject o ? o.standIn : a);

        static T Result<T>(object r)
        {
            if (r is IJavaStandIn s && typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(s);
            return r == null ? default : (T)r;
        }

        public void Call(string methodName, params object[] args) { standIn.Call(methodName, Unwrap(args)); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => Result<ReturnType>(standIn.Call(methodName, Unwrap(args)));
        public void CallStatic(string methodName, params object[] args) { standIn.Call(methodName, Unwrap(args)); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => Result<ReturnType>(standIn.Call(methodName, Unwrap(args)));
        public FieldType GetStatic<FieldType>(string fieldName) => Result<FieldType>(standIn.Call("get:" + fieldName, new object[0]));
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
