// Stand-in for the Android device's Java side: registers, by Java class name, the C# stand-ins of the Java classes the
// game calls through AndroidJavaClass/AndroidJavaObject, as soon as the game's assembly loads.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Stubs.Android
{
    static class JavaStandIns
    {
        [ModuleInitializer]
        internal static void Register()
        {
            AndroidJavaObject.Register("com.unity3d.player.UnityPlayer", () => UnityPlayer.Instance);
            AndroidJavaObject.Register("android.view.View", () => new View());
            AndroidJavaObject.Register("com.belralin.UnityEnergyApp", () => UnityEnergyApp.Instance);
            AndroidJavaObject.Register("com.belralin.android.BluetoothHelper", () => new BluetoothHelper());
        }
    }
}
