using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: the engine starts afresh for each test, with PlayerPrefs in a new folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string prefsFolder = Path.Combine(Path.GetTempPath(), "obvoto-tests", Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Environment.SetEnvironmentVariable("OBVOTO_PREFS", prefsFolder);
        EngineLoop.Reset();
    }

    /// <summary>Restarts the app: what was saved stays, everything else is gone.</summary>
    protected static void Restart() { EngineLoop.Reset(); }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(prefsFolder)) Directory.Delete(prefsFolder, true);
    }
}
