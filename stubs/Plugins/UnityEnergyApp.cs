// Stand-in for the Java plugin class com.belralin.UnityEnergyApp, which AndroidEnergyApp calls: it keeps the energy
// count, the last increment time and the pool's size, saved through PlayerPrefs as the plugin saves them on the phone.
using UnityEngine;

namespace Stubs.Android
{
    public class UnityEnergyApp : IJavaStandIn
    {
        public static readonly UnityEnergyApp Instance = new UnityEnergyApp();
        const string KEY = "UnityEnergyApp.";
        /// <summary>A fresh install starts with a full pool of 5.</summary>
        const int POOL = 5;

        int energy, maxPoolEnergy;
        long lastIncrementTime;

        /// <summary>The static methods: loadEnergy(activity), getEnergy, getLastIncrementTime, getMaxPoolEnergy and
        /// saveEnergy(activity, energy, lastIncrementTime, maxPoolEnergy).</summary>
        public object Call(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "loadEnergy":
                    energy = PlayerPrefs.GetInt(KEY + "energy", POOL);
                    maxPoolEnergy = PlayerPrefs.GetInt(KEY + "maxPoolEnergy", POOL);
                    lastIncrementTime = long.Parse(PlayerPrefs.GetString(KEY + "lastIncrementTime", "0"));
                    return null;
                case "getEnergy": return energy;
                case "getLastIncrementTime": return lastIncrementTime;
                case "getMaxPoolEnergy": return maxPoolEnergy;
                case "saveEnergy":
                    energy = (int)args[1];
                    lastIncrementTime = (long)args[2];
                    maxPoolEnergy = (int)args[3];
                    PlayerPrefs.SetInt(KEY + "energy", energy);
                    PlayerPrefs.SetString(KEY + "lastIncrementTime", lastIncrementTime.ToString());
                    PlayerPrefs.SetInt(KEY + "maxPoolEnergy", maxPoolEnergy);
                    PlayerPrefs.Save();
                    return null;
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
        }
    }
}
