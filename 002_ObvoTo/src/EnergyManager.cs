using System;
using UnityEngine;

/// <summary>
/// Energy regeneration: one energy every EnergyDelay seconds while the pool is below MaxPoolEnergy. The
/// platform's energy app keeps the count and the last increment time, also while the game is closed;
/// every change is mirrored into PersonalManager.Energy, which the menus show and the levels spend.
/// </summary>
public static class EnergyManager {
    public static event Action OnCountChanged;
    public static event Action<int> OnTimerChanged;

    private static IEnergyApp app;
    private static Ticker ticker;
    private static long startMillis;
    private static int seconds;

    /// <summary>
    /// Seconds until the next energy, 0 while the pool is full.
    /// </summary>
    public static int Seconds {
        get {
            Init();
            return seconds;
        }
    }

    /// <summary>
    /// Milliseconds since 1970 by the device's clock, running on with the engine's real time.
    /// </summary>
    private static long Now {
        get { return startMillis + (long)(Time.realtimeSinceStartup * 1000); }
    }

    /// <summary>
    /// Loads the pool on first use, and again once the engine has restarted, then adds what regenerated
    /// meanwhile. PersonalManager calls it as it loads the profile, before any screen reads its Energy.
    /// </summary>
    public static void Init() {
        if (ticker != null) return;
        startMillis = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - (long)(Time.realtimeSinceStartup * 1000);
        app = new AndroidEnergyApp();
        app.Load();
        ticker = new GameObject("EnergyManager").AddComponent<Ticker>();
        Regenerate();
    }

    private static void Regenerate() {
        long delay = app.EnergyDelay * 1000L;
        if (app.Count < app.MaxPoolEnergy) {
            int n = (int)Math.Min((Now - app.LastIncrementTime) / delay, app.MaxPoolEnergy - app.Count);
            if (n > 0) {
                app.LastIncrementTime += n * delay;
                app.Add(n);
                app.Save();
                PersonalManager.Instance.AddEnergy(n);
                if (OnCountChanged != null) OnCountChanged();
            }
        }
        int s = app.Count < app.MaxPoolEnergy ? (int)((app.LastIncrementTime + delay - Now + 999) / 1000) : 0;
        if (s != seconds) {
            seconds = s;
            if (OnTimerChanged != null) OnTimerChanged(s);
        }
    }

    /// <summary>
    /// Adds to the pool, past its size too (rewards and purchases); the caller adds to PersonalManager.
    /// </summary>
    public static void IncrementEnergy(int amount) {
        Init();
        app.Add(amount);
        Changed();
    }

    /// <summary>
    /// Takes one from the pool; a full pool starts counting from now. The caller takes it from PersonalManager.
    /// </summary>
    public static void UseEnergy() {
        Init();
        if (app.Count >= app.MaxPoolEnergy) app.LastIncrementTime = Now;
        app.Add(-1);
        Changed();
    }

    private static void Changed() {
        app.Save();
        if (OnCountChanged != null) OnCountChanged();
        Regenerate();
    }

    /// <summary>
    /// Whether the phone tells the player when the pool is full.
    /// </summary>
    public static void SetNotification(bool on) {
        Init();
        app.Notification = on;
    }

    /// <summary>
    /// Runs the regeneration every frame, on an object kept across scenes.
    /// </summary>
    private class Ticker : MonoBehaviour {
        private void Awake() {
            DontDestroyOnLoad(gameObject);
        }

        private void Update() {
            Regenerate();
        }
    }
}
