/*
 * Keeps the energy count, last increment time and pool size in memory, and loads or saves them
 * through static calls on a Java class in the Android player, passing the current activity.
 */
using UnityEngine;

public class AndroidEnergyApp : IEnergyApp {
	public bool Notification { get; set; }
	/// <summary>
	/// Fixed at 600 on this platform.
	/// </summary>
	public int EnergyDelay { get { return 600; } }

	public int Count { get; private set; }
	public long LastIncrementTime { get; set; }
	public int MaxPoolEnergy { get; set; }

	/// <summary>
	/// No bounds check: a negative n lowers the count, and nothing caps it at MaxPoolEnergy.
	/// </summary>
	public void Add(int n) {
		Count += n;
	}
	
	public void Load() {
		using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject app = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
		using (AndroidJavaClass cls_UnityEnergyApp = new AndroidJavaClass("com.belralin.UnityEnergyApp")) {
			// loadEnergy is called first and the three getters are read afterwards; the using
			// blocks release each JNI reference.
			cls_UnityEnergyApp.CallStatic("loadEnergy", app);
			Count = cls_UnityEnergyApp.CallStatic<int>("getEnergy");
			LastIncrementTime = cls_UnityEnergyApp.CallStatic<long>("getLastIncrementTime");
			MaxPoolEnergy = cls_UnityEnergyApp.CallStatic<int>("getMaxPoolEnergy");
		}
	}
	
	public void Save() {
		using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject app = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
		using (AndroidJavaClass cls_UnityEnergyApp = new AndroidJavaClass("com.belralin.UnityEnergyApp")) {
			cls_UnityEnergyApp.CallStatic("saveEnergy", app, Count, LastIncrementTime, MaxPoolEnergy);
		}
	}
}
