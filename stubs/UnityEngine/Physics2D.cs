// Stand-in for Unity's 2D physics (colliders, rigidbodies, contacts, queries), for running the game's scripts without the engine.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // An axis-aligned world box, the only shape this stand-in knows.
    internal struct Box2DInternal
    {
        internal float minX;
        internal float minY;
        internal float maxX;
        internal float maxY;

        internal Box2DInternal(float minX, float minY, float maxX, float maxY)
        {
            this.minX = minX;
            this.minY = minY;
            this.maxX = maxX;
            this.maxY = maxY;
        }

        internal Box2DInternal Moved(float dx, float dy)
        {
            return new Box2DInternal(minX + dx, minY + dy, maxX + dx, maxY + dy);
        }

        // True when the boxes share an area deeper than eps on both axes.
        internal bool Penetrates(Box2DInternal o, float eps)
        {
            return minX < o.maxX - eps && o.minX < maxX - eps && minY < o.maxY - eps && o.minY < maxY - eps;
        }

        // True when the boxes overlap or lie within eps of each other on both axes.
        internal bool Touches(Box2DInternal o, float eps)
        {
            return minX <= o.maxX + eps && o.minX <= maxX + eps && minY <= o.maxY + eps && o.minY <= maxY + eps;
        }

        internal bool Contains(float x, float y)
        {
            return x >= minX && x <= maxX && y >= minY && y <= maxY;
        }
    }

    public class Collider2D : Behaviour
    {
        // Set by a scene; queries still hit triggers, contacts with a trigger send OnTrigger* messages.
        public bool isTrigger;

        /// <summary>
        /// A collider type that overrides neither this nor the size below counts as a 1 by 1 box at
        /// its position, whatever its shape.
        /// </summary>
        internal virtual Vector2 LocalOffsetInternal
        {
            get { return new Vector2(0f, 0f); }
        }

        internal virtual Vector2 LocalSizeInternal
        {
            get { return new Vector2(1f, 1f); }
        }

        // World box: centre = position + offset scaled by the world scale, size scaled by the world scale.
        internal virtual Box2DInternal WorldBoxInternal
        {
            get
            {
                // Rotation is ignored, so every collider stays an axis-aligned box, unlike Unity,
                // whose colliders turn with their transform.
                Vector3 p = transform.position;
                Vector3 s = transform.lossyScaleInternal;
                Vector2 off = LocalOffsetInternal;
                Vector2 size = LocalSizeInternal;
                float cx = p.x + off.x * s.x;
                float cy = p.y + off.y * s.y;
                float hw = Math.Abs(size.x * s.x) * 0.5f;
                float hh = Math.Abs(size.y * s.y) * 0.5f;
                return new Box2DInternal(cx - hw, cy - hh, cx + hw, cy + hh);
            }
        }

        internal bool LiveInternal
        {
            get { return this != null && enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            if (!LiveInternal)
            {
                return 0;
            }
            Box2DInternal mine = WorldBoxInternal;
            foreach (Collider2D other in Physics2D.LiveCollidersInternal())
            {
                if (ReferenceEquals(other, this))
                {
                    continue;
                }
                if (other.isTrigger && !contactFilter.useTriggers)
                {
                    continue;
                }
                if (contactFilter.useLayerMaskInternal && (contactFilter.layerMaskInternal & (1 << other.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (mine.Penetrates(other.WorldBoxInternal, 0f))
                {
                    results.Add(other);
                }
            }
            return results.Count;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        // Set by a scene, in the object's local units.
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 offset = new Vector2(0f, 0f);

        internal override Vector2 LocalOffsetInternal
        {
            get { return offset; }
        }

        internal override Vector2 LocalSizeInternal
        {
            get { return size; }
        }
    }

    public class Collision2D
    {
        internal Collider2D colliderInternal;

        internal Collision2D(Collider2D collider)
        {
            colliderInternal = collider;
        }

        // The other object of the contact.
        public GameObject gameObject
        {
            get { return colliderInternal == null ? null : colliderInternal.gameObject; }
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        internal bool useLayerMaskInternal;
        internal int layerMaskInternal;

        public void SetLayerMask(LayerMask layerMask)
        {
            layerMaskInternal = layerMask;
            useLayerMaskInternal = true;
        }
    }

    public struct RaycastHit2D
    {
        private Collider2D hitCollider;
        internal float distanceInternal;

        internal RaycastHit2D(Collider2D collider, float distance)
        {
            hitCollider = collider;
            distanceInternal = distance;
        }

        public Collider2D collider
        {
            get { return hitCollider; }
        }
    }

    public sealed class Rigidbody2D : Component
    {
        /// <summary>
        /// These getters are internal, so scripts can set velocity, gravityScale and constraints
        /// but cannot read them, unlike Unity, whose getters are public.
        /// </summary>
        public Vector2 velocity { internal get; set; }

        public float gravityScale { internal get; set; } = 1f;

        public RigidbodyConstraints2D constraints { internal get; set; }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Gravity is fixed at 9.81 straight down here, while Unity takes it from the settable
        /// Physics2D.gravity.
        /// </summary>
        internal const float GravityInternal = 9.81f;
        // Unity's Physics2D.DefaultRaycastLayers: every layer but Ignore Raycast (2).
        internal const int DefaultRaycastLayersInternal = ~(1 << 2);
        // How close two solid boxes must be to count as touching, and how deep before a move is blocked.
        private const float ContactEps = 0.005f;
        private const float BlockEps = 0.0001f;

        private sealed class PairKey : IEquatable<PairKey>
        {
            internal readonly Collider2D a;
            internal readonly Collider2D b;

            internal PairKey(Collider2D a, Collider2D b)
            {
                this.a = a;
                this.b = b;
            }

            public bool Equals(PairKey o)
            {
                return o != null && ((ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b))
                    || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a)));
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as PairKey);
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
            }
        }

        // Touching pairs kept between steps; the value is true for a trigger pair.
        private static Dictionary<PairKey, bool> touching = new Dictionary<PairKey, bool>();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayersInternal);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            return Raycast(origin, direction, distance, DefaultRaycastLayersInternal);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = CastInternal(origin, direction, distance, layerMask);
            RaycastHit2D best = new RaycastHit2D();
            bool found = false;
            foreach (RaycastHit2D h in hits)
            {
                // Ties go to the later collider (the topmost, as for a click).
                if (!found || h.distanceInternal <= best.distanceInternal)
                {
                    best = h;
                    found = true;
                }
            }
            return best;
        }

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end)
        {
            float dx = end.x - start.x;
            float dy = end.y - start.y;
            float length = (float)Math.Sqrt(dx * dx + dy * dy);
            List<RaycastHit2D> ordered = CastInternal(start, new Vector2(dx, dy), length, DefaultRaycastLayersInternal);
            // Stable sort by distance.
            for (int i = 1; i < ordered.Count; i++)
            {
                RaycastHit2D h = ordered[i];
                int j = i - 1;
                while (j >= 0 && ordered[j].distanceInternal > h.distanceInternal)
                {
                    ordered[j + 1] = ordered[j];
                    j--;
                }
                ordered[j + 1] = h;
            }
            return ordered.ToArray();
        }

        // Every live collider on the mask that the ray meets within distance (starting inside counts, at 0).
        // A zero direction asks for the colliders containing the origin.
        internal static List<RaycastHit2D> CastInternal(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            float len = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
            float dx = len > 0f ? direction.x / len : 0f;
            float dy = len > 0f ? direction.y / len : 0f;
            foreach (Collider2D c in LiveCollidersInternal())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                Box2DInternal box = c.WorldBoxInternal;
                float t;
                if (len <= 0f)
                {
                    if (!box.Contains(origin.x, origin.y))
                    {
                        continue;
                    }
                    t = 0f;
                }
                else if (!RayBox(origin.x, origin.y, dx, dy, box, out t) || t > distance)
                {
                    continue;
                }
                hits.Add(new RaycastHit2D(c, t));
            }
            return hits;
        }

        private static bool RayBox(float ox, float oy, float dx, float dy, Box2DInternal box, out float t)
        {
            float tMin = 0f;
            float tMax = float.PositiveInfinity;
            t = 0f;
            if (!Slab(ox, dx, box.minX, box.maxX, ref tMin, ref tMax))
            {
                return false;
            }
            if (!Slab(oy, dy, box.minY, box.maxY, ref tMin, ref tMax))
            {
                return false;
            }
            t = tMin;
            return true;
        }

        private static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
        {
            if (d == 0f)
            {
                return o >= min && o <= max;
            }
            float t1 = (min - o) / d;
            float t2 = (max - o) / d;
            if (t1 > t2)
            {
                float tmp = t1;
                t1 = t2;
                t2 = tmp;
            }
            if (t1 > tMin)
            {
                tMin = t1;
            }
            if (t2 < tMax)
            {
                tMax = t2;
            }
            return tMin <= tMax;
        }

        // Enabled colliders on active objects, in the engine's object order.
        internal static List<Collider2D> LiveCollidersInternal()
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c != null && c.LiveInternal)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        private static Rigidbody2D BodyOf(Collider2D c)
        {
            Rigidbody2D body = c.GetComponentInParent<Rigidbody2D>();
            return body == null ? null : body;
        }

        internal static void StepInternal(float dt)
        {
            List<Collider2D> colliders = LiveCollidersInternal();
            Dictionary<Collider2D, Rigidbody2D> bodyOf = new Dictionary<Collider2D, Rigidbody2D>(ReferenceEqualityComparer.Instance);
            foreach (Collider2D c in colliders)
            {
                bodyOf[c] = BodyOf(c);
            }

            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (body == null || body.gameObject == null || !body.gameObject.activeInHierarchy)
                {
                    continue;
                }
                MoveBody(body, dt, colliders, bodyOf);
            }

            UpdateContacts(colliders, bodyOf);
        }

        private static void MoveBody(Rigidbody2D body, float dt, List<Collider2D> colliders, Dictionary<Collider2D, Rigidbody2D> bodyOf)
        {
            // Each body moves on its own, X before Y, stopping flush against any other solid box
            // and losing that axis's velocity. Other bodies are never pushed, and there is no
            // mass, drag, friction, bounce or rotation as in Unity's solver. Every body here falls
            // as a dynamic one would, since there is no bodyType to make it kinematic or static.
            bool freezeX = (body.constraints & RigidbodyConstraints2D.FreezePositionX) != 0;
            bool freezeY = (body.constraints & RigidbodyConstraints2D.FreezePositionY) != 0;
            Vector2 v = body.velocity;
            float vx = v.x;
            float vy = v.y - GravityInternal * body.gravityScale * dt;
            if (freezeX)
            {
                vx = 0f;
            }
            if (freezeY)
            {
                vy = 0f;
            }
            float dx = vx * dt;
            float dy = vy * dt;

            // The body's own solid boxes and the solid boxes it can run into.
            List<Box2DInternal> own = new List<Box2DInternal>();
            List<Box2DInternal> others = new List<Box2DInternal>();
            foreach (Collider2D c in colliders)
            {
                if (c.isTrigger)
                {
                    continue;
                }
                Rigidbody2D b;
                bodyOf.TryGetValue(c, out b);
                if (ReferenceEquals(b, body))
                {
                    own.Add(c.WorldBoxInternal);
                }
                else
                {
                    others.Add(c.WorldBoxInternal);
                }
            }

            if (own.Count > 0 && others.Count > 0)
            {
                if (dx != 0f && Blocked(own, others, 0f, 0f, dx, true, out float allowedX))
                {
                    dx = allowedX;
                    vx = 0f;
                }
                if (dy != 0f && Blocked(own, others, dx, 0f, dy, false, out float allowedY))
                {
                    dy = allowedY;
                    vy = 0f;
                }
            }

            body.velocity = new Vector2(vx, vy);
            if (dx != 0f || dy != 0f)
            {
                body.transform.position = body.transform.position + new Vector3(dx, dy, 0f);
            }
        }

        // Whether moving the own boxes (already shifted by baseX, baseY) by move on one axis runs into a box
        // it was not already inside; allowed is the move that stops at the first such box's face.
        private static bool Blocked(List<Box2DInternal> own, List<Box2DInternal> others, float baseX, float baseY, float move, bool xAxis, out float allowed)
        {
            allowed = move;
            bool blocked = false;
            foreach (Box2DInternal start in own)
            {
                Box2DInternal before = start.Moved(baseX, baseY);
                Box2DInternal after = xAxis ? before.Moved(move, 0f) : before.Moved(0f, move);
                foreach (Box2DInternal o in others)
                {
                    if (before.Penetrates(o, BlockEps) || !after.Penetrates(o, BlockEps))
                    {
                        continue;
                    }
                    blocked = true;
                    float gap;
                    if (xAxis)
                    {
                        gap = move > 0f ? o.minX - before.maxX : o.maxX - before.minX;
                    }
                    else
                    {
                        gap = move > 0f ? o.minY - before.maxY : o.maxY - before.minY;
                    }
                    if (move > 0f)
                    {
                        gap = Math.Max(0f, gap);
                        if (gap < allowed)
                        {
                            allowed = gap;
                        }
                    }
                    else
                    {
                        gap = Math.Min(0f, gap);
                        if (gap > allowed)
                        {
                            allowed = gap;
                        }
                    }
                }
            }
            return blocked;
        }

        private static void UpdateContacts(List<Collider2D> colliders, Dictionary<Collider2D, Rigidbody2D> bodyOf)
        {
            // Solid pairs get only Enter and Exit messages; Unity also sends OnCollisionStay2D on
            // each step a contact lasts, which never happens here.
            int n = colliders.Count;
            Box2DInternal[] boxes = new Box2DInternal[n];
            for (int i = 0; i < n; i++)
            {
                boxes[i] = colliders[i].WorldBoxInternal;
            }

            List<PairKey> current = new List<PairKey>();
            Dictionary<PairKey, bool> now = new Dictionary<PairKey, bool>();
            for (int i = 0; i < n; i++)
            {
                Collider2D a = colliders[i];
                Rigidbody2D bodyA = bodyOf[a];
                for (int j = i + 1; j < n; j++)
                {
                    Collider2D b = colliders[j];
                    Rigidbody2D bodyB = bodyOf[b];
                    if (bodyA == null && bodyB == null)
                    {
                        continue;
                    }
                    if (ReferenceEquals(bodyA, bodyB))
                    {
                        continue;
                    }
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool overlap = trigger ? boxes[i].Penetrates(boxes[j], 0f) : boxes[i].Touches(boxes[j], ContactEps);
                    if (!overlap)
                    {
                        continue;
                    }
                    PairKey key = new PairKey(a, b);
                    now[key] = trigger;
                    current.Add(key);
                }
            }

            Dictionary<PairKey, bool> previous = touching;
            touching = now;

            foreach (PairKey key in current)
            {
                bool trigger = now[key];
                bool wasTrigger;
                if (previous.TryGetValue(key, out wasTrigger))
                {
                    if (wasTrigger)
                    {
                        SendTrigger(key, "OnTriggerStay2D");
                    }
                    else
                    {
                        // The kind stays what it was when the contact began.
                        now[key] = wasTrigger;
                    }
                }
                else if (trigger)
                {
                    SendTrigger(key, "OnTriggerEnter2D");
                }
                else
                {
                    SendCollision(key, "OnCollisionEnter2D");
                }
            }

            foreach (KeyValuePair<PairKey, bool> old in previous)
            {
                if (now.ContainsKey(old.Key))
                {
                    continue;
                }
                if (old.Value)
                {
                    SendTrigger(old.Key, "OnTriggerExit2D");
                }
                else
                {
                    SendCollision(old.Key, "OnCollisionExit2D");
                }
            }
        }

        private static bool CanReceive(Collider2D c)
        {
            if (ReferenceEquals(c, null) || c == null)
            {
                return false;
            }
            GameObject go = c.gameObject;
            return go != null && go.activeInHierarchy;
        }

        private static void SendTrigger(PairKey key, string message)
        {
            if (CanReceive(key.a))
            {
                key.a.gameObject.Send(message, key.b);
            }
            if (CanReceive(key.b))
            {
                key.b.gameObject.Send(message, key.a);
            }
        }

        private static void SendCollision(PairKey key, string message)
        {
            if (CanReceive(key.a))
            {
                key.a.gameObject.Send(message, new Collision2D(key.b));
            }
            if (CanReceive(key.b))
            {
                key.b.gameObject.Send(message, new Collision2D(key.a));
            }
        }

        // The left mouse button went down: OnMouseDown goes to the topmost (last found) collider under the mouse.
        internal static void MouseDownInternal()
        {
            // Unity picks the nearest collider along the camera ray, but here the last live
            // collider in object order wins whatever its z. With no main camera, the screen
            // position is used as a world point.
            Vector3 mouse = Input.mousePosition;
            Vector3 world = mouse;
            Camera cam = Camera.main;
            if (cam != null)
            {
                world = cam.ScreenToWorldPoint(mouse);
            }
            Collider2D top = null;
            foreach (Collider2D c in LiveCollidersInternal())
            {
                if (c.gameObject.layer == 2)
                {
                    continue;
                }
                if (c.WorldBoxInternal.Contains(world.x, world.y))
                {
                    top = c;
                }
            }
            if (top != null)
            {
                top.gameObject.Send("OnMouseDown", null);
            }
        }

        internal static void ResetState()
        {
            touching = new Dictionary<PairKey, bool>();
        }
    }
}
