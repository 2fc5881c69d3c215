// Engine stand-in: the physics types that scripts (and UniRx's triggers) name. There is no simulation: colliders hold
// their shape, and Physics2D.Linecast tests a segment against the live 2D colliders' bounds.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component { public bool enabled { get; set; } = true; public bool isTrigger { get; set; } }
    public class Collision { public GameObject gameObject { get; internal set; } public Collider collider { get; internal set; } }
    public class Rigidbody : Component { public Vector3 velocity { get; set; } public bool isKinematic { get; set; } }
    public class Joint : Component { }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position + (Vector3)offset, Vector3.Scale(Vector3.one, transform.lossyScale)); } }
        public bool OverlapPoint(Vector2 point) { Bounds b = bounds; return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y; }
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds { get { return new Bounds(transform.position + (Vector3)offset, Vector3.Scale(size, transform.lossyScale)); } }
    }
    public class CircleCollider2D : Collider2D { public float radius { get; set; } = 0.5f; }
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        public override Bounds bounds
        {
            get
            {
                Vector3[] w = points.Select(p => transform.TransformPoint(p + offset)).ToArray();
                Vector3 min = new Vector3(w.Min(p => p.x), w.Min(p => p.y)), max = new Vector3(w.Max(p => p.x), w.Max(p => p.y));
                return new Bounds((min + max) / 2f, max - min);
            }
        }
    }
    public class Collision2D { public GameObject gameObject { get; internal set; } public Collider2D collider { get; internal set; } }
    public class Rigidbody2D : Component { public Vector2 velocity { get; set; } public bool isKinematic { get; set; } public float gravityScale { get; set; } = 1f; }
    public class Joint2D : Behaviour { }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        /// <summary>The first live 2D collider whose bounds the segment enters, and where it enters.</summary>
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end)
        {
            RaycastHit2D best = new RaycastHit2D();
            float bestT = float.MaxValue;
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.isActiveAndEnabled) continue;
                float t;
                if (!Enter(start, end, c.bounds, out t) || t >= bestT) continue;
                bestT = t;
                best = new RaycastHit2D { collider = c, point = Vector2.Lerp(start, end, t), fraction = t, distance = Vector2.Distance(start, end) * t };
            }
            return best;
        }
        static bool Enter(Vector2 a, Vector2 b, Bounds box, out float t)
        {
            float t0 = 0f, t1 = 1f;
            for (int i = 0; i < 2; i++)
            {
                float d = b[i] - a[i], lo = box.min[i], hi = box.max[i];
                if (Math.Abs(d) < 1e-9f) { if (a[i] < lo || a[i] > hi) { t = 0; return false; } continue; }
                float ta = (lo - a[i]) / d, tb = (hi - a[i]) / d;
                if (ta > tb) { float s = ta; ta = tb; tb = s; }
                t0 = Math.Max(t0, ta); t1 = Math.Min(t1, tb);
                if (t0 > t1) { t = 0; return false; }
            }
            t = t0;
            return true;
        }
    }
}
