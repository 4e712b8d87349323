/*
 * Extension helpers for Unity and PathologicalGames types. They cover getting or adding
 * components, setting layers across a hierarchy, typed find calls, and rectangle corners,
 * interpolation and clamping. They also cover typed spawn and despawn on a SpawnPool and swizzles
 * from Vector3 to Vector2. Every method is static and none of them share state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;

public static class ComponentExtensions
{
    /// <summary>
    /// Returns the existing T if there is one, otherwise adds one, so a second call finds it and
    /// does not add a duplicate.
    /// </summary>
    public static T GetOrAddComponent<T>(this Component child) where T : Component
    {
        T result = child.GetComponent<T>();
        if (result == null)
        {
            result = child.gameObject.AddComponent<T>();
        }

        return result;
    }
}

public static class DebugLog
{
    public static void Format(string format, params Object[] args)
    {
        Debug.Log(string.Format(format, args));
    }
}

public static class GameObjectExtensions
{
    /// <summary>
    /// Sets the layer on obj, then recurses depth-first into each child, so every descendant ends
    /// on the same layer.
    /// </summary>
    public static void SetLayerRecursively(this GameObject obj, int layer)
    {
        obj.layer = layer;

        for (int i = 0; i < obj.transform.childCount; i++)
        {
            SetLayerRecursively(obj.transform.GetChild(i).gameObject, layer);
        }
    }
}

public static class ObjectExtensions
{
    public static T FindObjectOfType<T>(this Object o) where T : Object
    {
        // Casts the untyped result of the Object lookup to T.
        return (T)Object.FindObjectOfType(typeof(T));
    }

    public static T[] FindObjectsOfType<T>(this Object o) where T : Object
    {
        return (T[])Object.FindObjectsOfType(typeof(T));
    }
}

public static class RectExtensions
{
    public static Vector2 Vertex(this Rect r, int corner)
    {
        // C# % keeps the dividend's sign, so -1 % 4 is -1, and adding 4 makes it 3; 5 becomes 1.
        // With y up, corners run counter-clockwise from (xMin, yMin).
        corner %= 4;
        if (corner < 0) corner += 4;

        switch (corner) {
        case 0:
            return new Vector2(r.xMin, r.yMin);
        case 1:
            return new Vector2(r.xMax, r.yMin);
        case 2:
            return new Vector2(r.xMax, r.yMax);
        case 3:
            return new Vector2(r.xMin, r.yMax);
        default:
            throw new System.InvalidOperationException();
        }
    }

    /// <summary>
    /// x and y are fractions of the width and height, so (0.5, 0.5) gives the centre; Mathf.Lerp
    /// clamps them to 0..1.
    /// </summary>
    public static Vector2 Lerp(this Rect r, float x, float y)
    {
        x = Mathf.Lerp(r.xMin, r.xMax, x);
        y = Mathf.Lerp(r.yMin, r.yMax, y);
        return new Vector2(x, y);
    }

    /// <summary>
    /// Each axis is clamped separately, so a point outside a corner snaps to that corner.
    /// </summary>
    public static Vector2 Clamp(this Rect r, Vector2 v)
    {
        float x = Mathf.Clamp(v.x, r.xMin, r.xMax);
        float y = Mathf.Clamp(v.y, r.yMin, r.yMax);
        return new Vector2(x, y);
    }
}

public static class SpawnPoolExtensions
{
    public static T Spawn<T>(this SpawnPool pool, T prefab) where T : Component
    {
        // Spawns via the prefab's GameObject, then returns the same component type from the
        // spawned instance.
        Transform tr = pool.Spawn(prefab.gameObject);
        return tr.GetComponent<T>();
    }

    public static T Spawn<T>(this SpawnPool pool, T prefab, Vector3 position, Quaternion rotation) where T : Component
    {
        Transform tr = pool.Spawn(prefab.gameObject);
        // Position and rotation are set after spawning and replace whatever the pool gave the
        // instance.
        tr.position = position;
        tr.rotation = rotation;
        return tr.GetComponent<T>();
    }

    public static void Despawn<T>(this SpawnPool pool, T obj) where T : Component
    {
        pool.Despawn(obj.transform);
    }

    public static void DespawnAll<T>(this SpawnPool pool, IList<T> objs) where T : Component
    {
        // Despawns each element in list order; the list itself is left unchanged.
        for (int i = 0; i < objs.Count; i++)
        {
            pool.Despawn(objs[i].transform);
        }
    }
}

public static class Vector3Extensions
{
    public static Vector2 xy(this Vector3 v)
    {
        // The conversion drops z.
        return (Vector2)(v);
    }

    public static Vector2 xz(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    public static Vector2 yz(this Vector3 v)
    {
        return new Vector2(v.y, v.z);
    }

    public static Vector2 yx(this Vector3 v)
    {
        return new Vector2(v.y, v.x);
    }

    public static Vector2 zx(this Vector3 v)
    {
        // Letters give the output order, e.g. zx of (1, 2, 3) is (3, 1).
        return new Vector2(v.z, v.x);
    }

    public static Vector2 zy(this Vector3 v)
    {
        return new Vector2(v.z, v.y);
    }
}
