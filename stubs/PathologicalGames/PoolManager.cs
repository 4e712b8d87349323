// Stand-in for the spawn-pool plug-in (PathologicalGames): pools that reuse despawned instances.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPools Pools = new SpawnPools();
    }

    public class SpawnPools
    {
        readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        public SpawnPool this[string poolName] => pools[poolName];

        public SpawnPool Create(string poolName, GameObject owner) => pools[poolName] = new SpawnPool(owner.transform);

        internal void Reset() => pools.Clear(); // host
    }

    public class SpawnPool : IEnumerable<Transform>
    {
        public readonly Transform group;
        readonly List<Transform> spawned = new List<Transform>();
        readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();
        readonly Dictionary<Transform, List<Transform>> despawned = new Dictionary<Transform, List<Transform>>();

        public SpawnPool(Transform group)
        {
            this.group = group;
        }

        public Transform Spawn(GameObject prefab) => Spawn(prefab.transform);

        public Transform Spawn(Transform prefab)
        {
            Transform instance;
            if (despawned.TryGetValue(prefab, out List<Transform> free) && free.Count > 0)
            {
                instance = free[0];
                free.RemoveAt(0);
                instance.SetParent(group);
                instance.gameObject.SetActive(true);
            }
            else
            {
                instance = Object.Instantiate(prefab);
                prefabOf[instance] = prefab;
                instance.SetParent(group);
            }
            spawned.Add(instance);
            var tree = new List<Transform> { instance };
            for (int i = 0; i < tree.Count; i++)
            {
                if (!tree[i].gameObject.activeInHierarchy) continue;
                Engine.Send(tree[i].gameObject, "OnSpawned", this);
                for (int j = 0; j < tree[i].childCount; j++) tree.Add(tree[i].GetChild(j));
            }
            return instance;
        }

        public void Despawn(Transform instance) => Despawn(instance, group);

        public void Despawn(Transform instance, Transform parent)
        {
            if (!spawned.Remove(instance))
            {
                Debug.LogWarning("SpawnPool: " + instance.name + " is not spawned, so it can't be despawned.");
                return;
            }
            instance.gameObject.SetActive(false);
            instance.SetParent(parent);
            Transform prefab = prefabOf[instance];
            if (!despawned.ContainsKey(prefab)) despawned[prefab] = new List<Transform>();
            despawned[prefab].Add(instance);
        }

        public IEnumerator<Transform> GetEnumerator() => spawned.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
