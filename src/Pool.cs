/*
 * Singleton that creates a named SpawnPool on this GameObject in Awake and routes spawn and
 * despawn calls to it by name. Spawn calls depend on Awake having created the pool. CleanUp
 * returns every live instance to the pool.
 */
using UnityEngine;
using PathologicalGames;
using System.Collections.Generic;

public class Pool : Singleton<Pool>
{
    [Header("Debugging")]
    [SerializeField]
    bool isDebugging;

    public string poolName = "pool";

    public void Awake() {
        if (isDebugging) Debug.Log("[Pool] Creating pool");

        PoolManager.Pools.Create(poolName, gameObject);
    }

    public void CleanUp() {
        if (isDebugging) Debug.Log("[Pool] CleanUp Pool");

        DespawnAll(PoolManager.Pools[poolName]);
    }

    public Transform Spawn(Transform t) { return PoolManager.Pools[poolName].Spawn(t); }
    public Transform Spawn(GameObject g) { return PoolManager.Pools[poolName].Spawn(g.transform); }

    public T Spawn<T>(T prefab) where T : Component
    {
        Transform tr = Spawn(prefab.gameObject);
        return tr.GetComponent<T>();
    }

    public T Spawn<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component
    {
        // Position and rotation are set after spawning and replace the pool's placement.
        Transform tr = Spawn(prefab.gameObject);
        tr.position = position;
        tr.rotation = rotation;
        return tr.GetComponent<T>();
    }

    public void Despawn(Component component)
    {
        PoolManager.Pools[poolName].Despawn(component.transform, this.transform);
    }

    public void DespawnAll(SpawnPool pool)
    {
        // Copies the instances first, so despawning does not change the sequence being looped
        // over.
        List<Transform> toDespawn = new List<Transform>(pool);

        for (int i = 0; i < toDespawn.Count; i++)
        {
            pool.Despawn(toDespawn[i], this.transform);
        }
    }
}
