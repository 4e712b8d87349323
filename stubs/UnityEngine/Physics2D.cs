// Stand-in for UnityEngine 2D physics: circle trigger colliders, the layer ignore matrix and OnTriggerEnter2D dispatch.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Each fixed step, every enabled circle collider on an active object is bucketed by layer.
    /// Overlapping pairs on layers that are not ignored are found, and each newly overlapping pair
    /// gets OnTriggerEnter2D sent both ways.
    /// </summary>
    public class Collider2D : Behaviour { }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    public static class Physics2D
    {
        const int Layers = 32;
        static readonly bool[,] ignored = new bool[Layers, Layers];
        static HashSet<Pair> touching = new();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { ignored[layer1, layer2] = ignore; ignored[layer2, layer1] = ignore; }

        // host
        internal static void Reset() { Array.Clear(ignored); touching.Clear(); }

        // host: the core calls this once per fixed step
        internal static void Simulate()
        {
            var byLayer = new List<(Vector3 p, float r, CircleCollider2D c)>[Layers];
            foreach (CircleCollider2D c in (CircleCollider2D[])Object.FindObjectsOfType(typeof(CircleCollider2D)))
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                Vector3 s = c.transform.lossyScale;
                int l = c.gameObject.layer;
                (byLayer[l] ??= new()).Add((c.transform.position, c.radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)), c));
            }
            var now = new HashSet<Pair>();
            var entered = new List<Pair>();
            for (int la = 0; la < Layers; la++)
            {
                if (byLayer[la] is not { } A) continue;
                for (int lb = la; lb < Layers; lb++)
                {
                    if (byLayer[lb] is not { } B || ignored[la, lb]) continue;
                    for (int i = 0; i < A.Count; i++)
                        for (int j = la == lb ? i + 1 : 0; j < B.Count; j++)
                        {
                            var (pa, ra, ca) = A[i];
                            var (pb, rb, cb) = B[j];
                            if (ReferenceEquals(ca.gameObject, cb.gameObject)) continue; // one body never touches itself
                            float dx = pa.x - pb.x, dy = pa.y - pb.y, rr = ra + rb;
                            if (dx * dx + dy * dy >= rr * rr) continue;
                            var pair = new Pair(ca, cb);
                            now.Add(pair);
                            if (!touching.Contains(pair)) entered.Add(pair);
                        }
                }
            }
            touching = now;
            foreach (Pair p in entered)
            {
                if (p.a == null || p.b == null) continue;
                Notify(p.a, p.b);
                if (p.a == null || p.b == null) continue;
                Notify(p.b, p.a);
            }
        }

        static void Notify(Collider2D self, Collider2D other)
        {
            var chain = new List<GameObject>();
            for (Transform t = self.transform; t != null; t = t.parent) chain.Add(t.gameObject);
            // Unlike Unity, the message goes to the collider's object and every ancestor, no
            // Rigidbody2D is needed, and no OnTriggerStay2D or OnTriggerExit2D is ever sent.
            foreach (GameObject go in chain) Engine.Send(go, "OnTriggerEnter2D", other);
        }

        readonly struct Pair : IEquatable<Pair>
        {
            public readonly Collider2D a, b;
            public Pair(Collider2D a, Collider2D b) { this.a = a; this.b = b; }
            public bool Equals(Pair o) => ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b) || ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a);
            public override bool Equals(object o) => o is Pair p && Equals(p);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
        }
    }
}
