// A plain stand-in for the Unity engine: colliders, the character controller, sphere casts, renderers,
// cameras and the animator. Not a physics engine: colliders are axis-aligned boxes, a character controller
// moves axis by axis and stops at the boxes in its way, and each physics step sends the trigger messages.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) => System.Array.IndexOf(builtIn, layerName) is int i && layerName != "" ? i : -1;
    }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract class Collider : Component
    {
        internal const float Skin = 1e-4f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static Collider()
        {
            Engine.PhysicsStep += SendTriggerMessages;
            Engine.ResetHooks += () => touching.Clear();
        }

        public bool enabled = true;
        public bool isTrigger;
        public abstract Bounds bounds { get; }
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        internal static Collider[] Active() =>
            Resources.FindObjectsOfTypeAll<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToArray();

        /// <summary>Whether the collider belongs to this transform or one of its children.</summary>
        internal bool IsPartOf(Transform root)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t == root) return true;
            return false;
        }

        internal static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        /// <summary>Whether two boxes overlap by more than a touch along the given axes.</summary>
        internal static bool Overlap(Bounds a, Bounds b, params int[] axes) =>
            axes.All(i => Axis(a.min, i) < Axis(b.max, i) - Skin && Axis(a.max, i) > Axis(b.min, i) + Skin);

        /// <summary>
        /// The physics step: each character controller overlapping a trigger (or, being a trigger, another
        /// collider) sends OnTriggerEnter on the first step, OnTriggerStay on the following ones, to the
        /// scripts on both objects.
        /// </summary>
        static void SendTriggerMessages()
        {
            var now = new List<(Collider, Collider)>();
            Collider[] all = Active();
            foreach (Collider mover in all.OfType<CharacterController>())
                foreach (Collider other in all)
                    if ((mover.isTrigger || other.isTrigger) && !other.IsPartOf(mover.transform) && !now.Contains((other, mover))
                        && Overlap(mover.bounds, other.bounds, 0, 1, 2)) now.Add((mover, other));
            foreach ((Collider a, Collider b) in now)
            {
                string message = touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
                SendTo(a, message, b);
                SendTo(b, message, a);
            }
            touching = new HashSet<(Collider, Collider)>(now);
        }

        // As in the engine, trigger messages reach disabled scripts too.
        static void SendTo(Collider target, string message, Collider other)
        {
            if (!target.gameObject.activeInHierarchy || !other.gameObject.activeInHierarchy) return;
            foreach (MonoBehaviour mb in target.gameObject.components.OfType<MonoBehaviour>().ToArray())
                if (mb.awoken && !mb.destroyed) Engine.Send(mb, message, other);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size));
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float height = 2f;
        public float radius = 0.5f;
        public bool isGrounded { get; private set; }
        public override Bounds bounds => new Bounds(transform.position + center, new Vector3(radius * 2, height, radius * 2));

        /// <summary>
        /// Moves along x, then y, then z, each part stopping at the first non-trigger collider ahead that
        /// the box overlaps on the other two axes. Grounded when the downward part was stopped.
        /// </summary>
        public void Move(Vector3 motion)
        {
            Collider[] solids = Active().Where(c => !c.isTrigger && !c.IsPartOf(transform)).ToArray();
            bool stoppedBelow = false;
            for (int axis = 0; axis < 3; axis++)
            {
                float d = Axis(motion, axis);
                if (d == 0f) continue;
                Bounds box = bounds;
                int[] others = { (axis + 1) % 3, (axis + 2) % 3 };
                foreach (Collider c in solids)
                {
                    Bounds b = c.bounds;
                    if (!Overlap(box, b, others)) continue;
                    float gap = d > 0f ? Axis(b.min, axis) - Axis(box.max, axis) : Axis(b.max, axis) - Axis(box.min, axis);
                    bool inTheWay = d > 0f ? gap > -Skin && gap < d : gap < Skin && gap > d;
                    if (!inTheWay) continue;
                    d = d > 0f ? Mathf.Max(gap, 0f) : Mathf.Min(gap, 0f);
                    if (axis == 1 && motion.y < 0f) stoppedBelow = true;
                }
                transform.position += axis == 0 ? new Vector3(d, 0f, 0f) : axis == 1 ? new Vector3(0f, d, 0f) : new Vector3(0f, 0f, d);
            }
            isGrounded = stoppedBelow;
        }
    }

    public static class Physics
    {
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] hits = SphereCastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>
        /// Sweeps the sphere against each collider's box on the layers in the mask. A collider the sphere
        /// already overlaps at its start is not hit; triggers are skipped with Ignore.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            direction = direction.normalized;
            foreach (Collider c in Collider.Active())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Bounds box = c.bounds;
                float Gap(float t) => Vector3.Distance(box.ClosestPoint(origin + direction * t), origin + direction * t) - radius;
                if (Gap(0f) <= 0f) continue;

                // The gap along the path is convex: find its lowest point, then where it first reaches 0.
                float lo = 0f, hi = maxDistance;
                for (int i = 0; i < 60; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (Gap(m1) < Gap(m2)) hi = m2; else lo = m1;
                }
                if (Gap(lo) > 0f) continue;
                float clear = 0f, touch = lo;
                for (int i = 0; i < 40; i++)
                {
                    float mid = (clear + touch) / 2f;
                    if (Gap(mid) > 0f) clear = mid; else touch = mid;
                }
                hits.Add(new RaycastHit { distance = touch, point = box.ClosestPoint(origin + direction * touch), collider = c });
            }
            return hits.ToArray();
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Resources.FindObjectsOfTypeAll<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
    }

    /// <summary>Animates nothing: it keeps its parameters so that a run can read them back.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public readonly HashSet<string> triggers = new HashSet<string>();
        public int rebindCount;

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        public void Rebind() { rebindCount++; triggers.Clear(); }
        public void Update(float deltaTime) { }
    }
}
