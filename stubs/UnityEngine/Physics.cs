// Engine stand-in: the physics types that scripts (and UniRx's triggers) name. There is no simulation: colliders hold
// their shape, and Physics2D.Linecast tests a segment against the live 2D colliders' bounds.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component { }
    public class Collision { }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position + (Vector3)offset, Vector3.Scale(Vector3.one, transform.lossyScale)); } }
    }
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
    public class Collision2D { }
    public class Joint2D : Behaviour { }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Collider2D collider { get; set; }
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
                best = new RaycastHit2D { collider = c, point = Vector2.Lerp(start, end, t) };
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
