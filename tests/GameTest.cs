using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Before each test: a fresh stand-in host, static handlers of destroyed objects dropped, empty
// PlayerPrefs, a seeded Random; the console is captured so that tests read what the game printed.
public abstract class GameTest : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "game-tests-playerprefs.txt"));
        Reset();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(1);
        Console.SetOut(output);
    }

    static void Reset()
    {
        Engine.Reset();
        foreach (Type type in typeof(Game).Assembly.GetTypes())
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !type.ContainsGenericParameters)
                    field.SetValue(null, Live((Delegate)field.GetValue(null)));
    }

    // As after quitting and starting the program again: only what PlayerPrefs saved is kept.
    protected static void Relaunch(params string[] commands)
    {
        Reset();
        PlayerPrefs.Reload();
        Start(commands);
    }

    static Delegate Live(Delegate handlers)
    {
        if (handlers == null) return null;
        Delegate live = null;
        foreach (Delegate d in handlers.GetInvocationList())
            if (!(d.Target is UnityEngine.Object o) || o) live = Delegate.Combine(live, d);
        return live;
    }

    public void Dispose() => Console.SetOut(console);

    // The program's start, then the typed commands, each as the example reads them.
    protected static void Start(params string[] commands)
    {
        Host.Start();
        Run(commands);
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands) Host.Run(command);
    }

    protected string Output => output.ToString();

    protected string Screen()
    {
        int from = output.GetStringBuilder().Length;
        Host.PrintScreen();
        return output.ToString().Substring(from);
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    protected static T[] All<T>() where T : UnityEngine.Object => (T[])UnityEngine.Object.FindObjectsOfType(typeof(T));

    // The music track that is playing at full volume once a cross-fade is over.
    protected static AudioClip PlayingTrack() => System.Array.Find(All<AudioSource>(), a => a.isPlaying && a.volume > 0.5f).clip;
}
