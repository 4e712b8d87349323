/*
 * Runs two checks of the shared helpers outside the game's own tests. The first plays a round with
 * logging on and HOME pointed at a scratch folder, then reads the tab-separated spawn logs written
 * when the host quits. The second builds a small object tree by hand and checks component lookup,
 * recursive layers, object search, formatted logging and a SpawnPool: spawn, reuse and despawn.
 */
using System;
using System.IO;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using Xunit;

public class HelperTests : GameTest
{
    [Fact]
    public void WithLoggingOnARoundWritesTheSpawnLogsUnderTheDocumentsFolder()
    {
        // The old HOME is kept so that the finally block can put it back even if the round fails.
        string home = Path.Combine(Path.GetTempPath(), "game-tests-home"), old = Environment.GetEnvironmentVariable("HOME");
        if (Directory.Exists(home)) Directory.Delete(home, true);
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        try
        {
            Start("logging on", "click Play", "wait 1");
            Host.Quit();
        }
        finally { Environment.SetEnvironmentVariable("HOME", old); }

        // The logs are expected under Documents/Documents/Logs beneath HOME.
        string logs = Path.Combine(home, "Documents", "Documents", "Logs");
        string[] asteroids = File.ReadAllLines(Directory.GetFiles(logs, "asteroids-*.txt").Single());
        string[] minerals = File.ReadAllLines(Directory.GetFiles(logs, "minerals-*.txt").Single());
        Assert.Equal("index\tkind\tentryTime\tx\tvx\tvy", asteroids[0]);
        // One header line plus 32 asteroid rows, each with six fields.
        Assert.Equal(1 + 32, asteroids.Length);
        Assert.All(asteroids.Skip(1), row => Assert.Equal(6, row.Split('\t').Length));
        Assert.Equal("index\tentryTime\tx\tvx\tvy", minerals[0]);
        Assert.Equal(1 + 10, minerals.Length);
        // The last of the 10 mineral rows has index 9, so indices count from 0.
        Assert.StartsWith("9\t", minerals[10]);
    }

    [Fact]
    public void ScriptHelpersReachComponentsLayersObjectsAndThePool()
    {
        var root = new GameObject("root");
        var child = new GameObject("child");
        child.transform.SetParent(root.transform);
        new GameObject("grandchild").transform.SetParent(child.transform);
        var hidden = new GameObject("hidden");
        hidden.AddComponent<Animator>();
        hidden.SetActive(false);

        var renderer = root.AddComponent<SpriteRenderer>();
        // An existing component is returned rather than a second one added.
        Assert.Same(renderer, root.transform.GetOrAddComponent<SpriteRenderer>());
        Animator added = root.transform.GetOrAddComponent<Animator>();
        Assert.Same(root, added.gameObject);
        Assert.Null(child.GetComponent<Animator>());

        root.SetLayerRecursively(9);
        // The layer reaches the grandchild, two levels down.
        Assert.Equal(9, child.transform.GetChild(0).gameObject.layer);

        Assert.Same(added, root.FindObjectOfType<Animator>());
        // The Animator on the inactive "hidden" object is not found; only root's is.
        Assert.Equal(new[] { added }, root.FindObjectsOfType<Animator>());

        DebugLog.Format("{0} meets {1}", root, child);
        Assert.Contains("root meets child", Output);

        SpawnPool pool = PoolManager.Pools.Create("helpers", root);
        SpriteRenderer a = pool.Spawn(renderer), b = pool.Spawn(renderer, new Vector3(1, 2, 0), Quaternion.identity);
        Assert.NotSame(renderer, a);
        // Spawned copies are parented under the pool's root.
        Assert.Same(root.transform, a.transform.parent);
        Assert.Equal(new Vector3(1, 2, 0), b.transform.position);
        pool.Despawn(a);
        Assert.False(a.gameObject.activeSelf);
        // A despawned instance is reused by the next Spawn.
        Assert.Same(a, pool.Spawn(renderer));
        pool.DespawnAll(new[] { a, b });
        Assert.Empty(pool);
    }
}
