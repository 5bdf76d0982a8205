// A plain stand-in for the Unity engine: 2D physics with axis-aligned boxes, trigger messages,
// queries and layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static
    }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public class Rigidbody2D : Component
    {
        private RigidbodyType2D type;
        private Vector2 velocityValue;
        internal Vector2 force;

        public float gravityScale { get; set; } = 1;
        public float mass { get; set; } = 1;

        public RigidbodyType2D bodyType
        {
            get => type;
            set
            {
                type = value;
                if (value == RigidbodyType2D.Static)
                {
                    velocityValue = Vector2.zero;
                }
            }
        }

        // A static body never moves, so its velocity stays zero.
        public Vector2 velocity
        {
            get => velocityValue;
            set => velocityValue = type == RigidbodyType2D.Static ? Vector2.zero : value;
        }

        /// <summary>
        /// An impulse also changes a kinematic body's velocity here, whereas Unity applies forces
        /// only to dynamic bodies.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                velocity += force / mass;
            }
            else
            {
                this.force += force;
            }
        }
    }

    internal struct Box
    {
        public float minX;
        public float minY;
        public float maxX;
        public float maxY;

        public Box(float minX, float minY, float maxX, float maxY)
        {
            this.minX = minX;
            this.minY = minY;
            this.maxX = maxX;
            this.maxY = maxY;
        }

        public bool Overlaps(Box other) => minX < other.maxX && maxX > other.minX && minY < other.maxY && maxY > other.minY;
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                List<Box> boxes = Boxes().ToList();
                if (boxes.Count == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Box all = new Box(boxes.Min(b => b.minX), boxes.Min(b => b.minY), boxes.Max(b => b.maxX), boxes.Max(b => b.maxY));
                return new Bounds(new Vector3((all.minX + all.maxX) / 2, (all.minY + all.maxY) / 2, 0), new Vector3(all.maxX - all.minX, all.maxY - all.minY, 0));
            }
        }

        // The collider's boxes in world space.
        internal abstract IEnumerable<Box> Boxes();

        /// <summary>
        /// Rotation is ignored here, so every box stays axis-aligned, unlike Unity, which rotates
        /// collider shapes with the transform.
        /// </summary>
        internal Box SizedBox(Vector2 size)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 position = transform.position;
            float centerX = position.x + offset.x * scale.x;
            float centerY = position.y + offset.y * scale.y;
            float halfX = Math.Abs(size.x * scale.x) / 2;
            float halfY = Math.Abs(size.y * scale.y) / 2;
            return new Box(centerX - halfX, centerY - halfY, centerX + halfX, centerY + halfY);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);

        internal override IEnumerable<Box> Boxes()
        {
            yield return SizedBox(size);
        }
    }

    // Treated as the box around the circle.
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        /// <summary>
        /// The radius scales by each axis separately here, whereas Unity scales a circle by the
        /// larger of the x and y scales.
        /// </summary>
        internal override IEnumerable<Box> Boxes()
        {
            yield return SizedBox(new Vector2(radius * 2, radius * 2));
        }
    }

    // Treated as the box around the capsule.
    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(0.5f, 1);

        internal override IEnumerable<Box> Boxes()
        {
            yield return SizedBox(size);
        }
    }

    // A 3D collider, as a primitive carries; the 2D physics ignores it.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Collision2D
    {
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct LayerMask
    {
        private static string[] names = new string[32];

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        internal static void Define(int layer, string layerName) => names[layer] = layerName;

        // Unity's built-in layers.
        internal static void Clear()
        {
            names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }
    }

    public static class Physics2D
    {
        private const float Skin = 1e-4f;
        private static readonly float Gravity = -9.81f;
        private static List<(Collider2D a, Collider2D b)> contacts = new List<(Collider2D, Collider2D)>();

        internal static void Clear()
        {
            contacts = new List<(Collider2D, Collider2D)>();
        }

        private static List<Collider2D> Colliders(int layerMask = -1)
        {
            return Engine.objects.Where(o => o.activeInHierarchy && (layerMask & (1 << o.layer)) != 0)
                .SelectMany(o => o.components.OfType<Collider2D>())
                .Where(c => c.enabled && !c.destroyed).ToList();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1)
        {
            return Colliders(layerMask).Where(c => c.Boxes().Any(b => DistanceToBox(point, b) <= radius)).ToArray();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = -1)
        {
            return OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        }

        /// <summary>
        /// A mask of -1 includes the Ignore Raycast layer here, and in OverlapCircle too, whereas
        /// Unity's default query mask leaves that layer out.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -1)
        {
            return BoxCast(origin, Vector2.zero, 0, direction, distance, layerMask);
        }

        // Sweeps a box along direction and returns the first collider that it meets, one that it
        // starts inside at distance 0.
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -1)
        {
            // The angle is ignored here, so the swept box stays axis-aligned, unlike Unity, which
            // rotates it.
            Vector2 d = direction.normalized;
            RaycastHit2D nearest = new RaycastHit2D { distance = float.PositiveInfinity };
            foreach (Collider2D collider in Colliders(layerMask))
            {
                foreach (Box box in collider.Boxes())
                {
                    Box grown = new Box(box.minX - size.x / 2, box.minY - size.y / 2, box.maxX + size.x / 2, box.maxY + size.y / 2);
                    float? t = Entry(origin, d, distance, grown);
                    if (t.HasValue && t.Value < nearest.distance)
                    {
                        nearest = new RaycastHit2D { collider = collider, distance = t.Value, point = origin + d * t.Value };
                    }
                }
            }
            return nearest.collider == null ? new RaycastHit2D() : nearest;
        }

        private static float? Entry(Vector2 origin, Vector2 d, float distance, Box box)
        {
            float enter = 0;
            float exit = distance;
            float[] o = { origin.x, origin.y };
            float[] dir = { d.x, d.y };
            float[] min = { box.minX, box.minY };
            float[] max = { box.maxX, box.maxY };
            for (int axis = 0; axis < 2; axis++)
            {
                if (Math.Abs(dir[axis]) < 1e-9f)
                {
                    // Across the direction of travel, merely touching is no hit.
                    if (o[axis] <= min[axis] + Skin || o[axis] >= max[axis] - Skin)
                    {
                        return null;
                    }
                    continue;
                }
                float t1 = (min[axis] - o[axis]) / dir[axis];
                float t2 = (max[axis] - o[axis]) / dir[axis];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            return enter <= exit ? enter : (float?)null;
        }

        private static float DistanceToBox(Vector2 point, Box box)
        {
            float dx = Math.Max(Math.Max(box.minX - point.x, 0), point.x - box.maxX);
            float dy = Math.Max(Math.Max(box.minY - point.y, 0), point.y - box.maxY);
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        // One physics step: gravity and forces, movement stopped by solid colliders one axis at a
        // time, then OnTriggerEnter2D for each pair of colliders that began to overlap.
        internal static void Step(float dt)
        {
            List<Collider2D> colliders = Colliders();
            List<Rigidbody2D> bodies = Engine.objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<Rigidbody2D>()).Where(b => !b.destroyed).ToList();
            foreach (Rigidbody2D body in bodies)
            {
                if (body.bodyType == RigidbodyType2D.Dynamic)
                {
                    body.velocity += new Vector2(0, Gravity * body.gravityScale * dt) + body.force / body.mass * dt;
                    body.force = Vector2.zero;
                    Move(body, body.velocity * dt, colliders);
                }
                else if (body.bodyType == RigidbodyType2D.Kinematic)
                {
                    body.transform.position += (Vector3)(body.velocity * dt);
                }
            }
            // Only trigger enter messages are sent; Unity also sends OnTriggerStay2D,
            // OnTriggerExit2D and the collision messages.
            SendTriggers(colliders);
        }

        private static void Move(Rigidbody2D body, Vector2 delta, List<Collider2D> colliders)
        {
            // Only colliders on the body's own object shape it here, and colliders on its child
            // objects count as obstacles to it, whereas Unity treats child colliders as part of
            // the body.
            List<Collider2D> own = colliders.Where(c => c.gameObject == body.gameObject && !c.isTrigger).ToList();
            if (own.Count == 0)
            {
                body.transform.position += (Vector3)delta;
                return;
            }
            // Other bodies act as fixed walls here: nothing is pushed, bounced or slowed by
            // friction, unlike Unity's solver, which moves both bodies by mass.
            List<Box> obstacles = colliders.Where(c => !c.isTrigger && c.gameObject != body.gameObject).SelectMany(c => c.Boxes()).ToList();
            for (int axis = 0; axis < 2; axis++)
            {
                float step = axis == 0 ? delta.x : delta.y;
                if (step == 0)
                {
                    continue;
                }
                Box me = own.SelectMany(c => c.Boxes()).Aggregate((a, b) => new Box(Math.Min(a.minX, b.minX), Math.Min(a.minY, b.minY), Math.Max(a.maxX, b.maxX), Math.Max(a.maxY, b.maxY)));
                float allowed = step;
                foreach (Box box in obstacles)
                {
                    float gap;
                    if (axis == 0)
                    {
                        if (box.minY >= me.maxY - Skin || box.maxY <= me.minY + Skin)
                        {
                            continue;
                        }
                        gap = step > 0 ? (box.minX >= me.maxX - Skin ? box.minX - me.maxX : float.NaN) : (box.maxX <= me.minX + Skin ? box.maxX - me.minX : float.NaN);
                    }
                    else
                    {
                        if (box.minX >= me.maxX - Skin || box.maxX <= me.minX + Skin)
                        {
                            continue;
                        }
                        gap = step > 0 ? (box.minY >= me.maxY - Skin ? box.minY - me.maxY : float.NaN) : (box.maxY <= me.minY + Skin ? box.maxY - me.minY : float.NaN);
                    }
                    if (!float.IsNaN(gap) && Math.Abs(gap) < Math.Abs(allowed))
                    {
                        allowed = gap;
                    }
                }
                Vector3 position = body.transform.position;
                Vector2 velocity = body.velocity;
                if (axis == 0)
                {
                    position.x += allowed;
                    velocity.x = allowed != step ? 0 : velocity.x;
                }
                else
                {
                    position.y += allowed;
                    velocity.y = allowed != step ? 0 : velocity.y;
                }
                body.transform.position = position;
                body.velocity = velocity;
            }
        }

        private static void SendTriggers(List<Collider2D> colliders)
        {
            List<(Collider2D a, Collider2D b)> now = new List<(Collider2D, Collider2D)>();
            HashSet<(Collider2D, Collider2D)> seen = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D a in colliders)
            {
                Rigidbody2D body = a.attachedRigidbody;
                if (body == null || body.bodyType == RigidbodyType2D.Static)
                {
                    continue;
                }
                foreach (Collider2D b in colliders)
                {
                    if (a == b || !(a.isTrigger || b.isTrigger) || b.attachedRigidbody == body)
                    {
                        continue;
                    }
                    var pair = a.id < b.id ? (a, b) : (b, a);
                    if (!seen.Contains(pair) && a.Boxes().Any(x => b.Boxes().Any(y => x.Overlaps(y))))
                    {
                        seen.Add(pair);
                        now.Add(pair);
                    }
                }
            }
            HashSet<(Collider2D, Collider2D)> before = new HashSet<(Collider2D, Collider2D)>(contacts);
            contacts = now;
            foreach (var (a, b) in now.Where(p => !before.Contains(p)))
            {
                Notify(a, b);
                Notify(b, a);
            }
        }

        private static void Notify(Collider2D self, Collider2D other)
        {
            foreach (MonoBehaviour behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour.destroyed)
                {
                    behaviour.Send("OnTriggerEnter2D", other);
                }
            }
        }
    }
}
