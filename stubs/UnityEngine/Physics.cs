// Stand-in for the Unity engine (UnityEngine): meshes, colliders, raycasts and rigidbodies.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform
        {
            // Always the collider's own transform here, whereas Unity gives the transform of the
            // attached rigidbody when the hit collider has one.
            get { return collider != null ? collider.transform : null; }
        }
    }

    public class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        int[] triangleArray = new int[0];
        Vector2[] uvArray = new Vector2[0];
        Vector3[] normalArray = new Vector3[0];
        internal Vector3 min;
        internal Vector3 max;

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set
            {
                vertexArray = (Vector3[])value.Clone();
                min = max = vertexArray.Length > 0 ? vertexArray[0] : Vector3.zero;
                foreach (Vector3 v in vertexArray)
                {
                    min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                    max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
                }
            }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            // Indices are stored without checking them against the vertex count, whereas Unity
            // rejects triangles that reference out-of-range vertices and logs an error.
            set { triangleArray = (int[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set { uvArray = (Vector2[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalArray.Clone(); }
            set { normalArray = (Vector3[])value.Clone(); }
        }

        public void SetNormals(List<Vector3> inNormals)
        {
            normalArray = inNormals.ToArray();
        }

        // Each vertex normal is the sum of its triangles' area-weighted face normals, normalised.
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[vertexArray.Length];
            for (int i = 0; i + 2 < triangleArray.Length; i += 3)
            {
                int a = triangleArray[i], b = triangleArray[i + 1], c = triangleArray[i + 2];
                Vector3 face = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
                sums[a] += face;
                sums[b] += face;
                sums[c] += face;
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            normalArray = sums;
        }

        // Nearest triangle hit (either side) along origin + t * direction, in the mesh's own space.
        internal bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = float.MaxValue;
            normal = Vector3.zero;
            if (!RayHitsBox(origin, direction, min, max, out float enter, out Vector3 side, true))
            {
                return false;
            }
            for (int i = 0; i + 2 < triangleArray.Length; i += 3)
            {
                Vector3 a = vertexArray[triangleArray[i]];
                Vector3 e1 = vertexArray[triangleArray[i + 1]] - a;
                Vector3 e2 = vertexArray[triangleArray[i + 2]] - a;
                Vector3 p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-9f)
                {
                    continue;
                }
                Vector3 s = origin - a;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(direction, q) / det;
                float t = Vector3.Dot(e2, q) / det;
                if (u >= 0 && v >= 0 && u + v <= 1 && t >= 0 && t < distance)
                {
                    distance = t;
                    normal = Vector3.Cross(e1, e2).normalized;
                }
            }
            if (Vector3.Dot(normal, direction) > 0)
            {
                normal = -normal;
            }
            return distance < float.MaxValue;
        }

        // Slab test; a ray that starts inside the box misses it unless insideCounts.
        internal static bool RayHitsBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float enter, out Vector3 normal, bool insideCounts)
        {
            enter = float.MinValue;
            float exit = float.MaxValue;
            normal = Vector3.zero;
            return Slab(origin.x, direction.x, min.x, max.x, new Vector3(1, 0, 0), ref enter, ref exit, ref normal)
                && Slab(origin.y, direction.y, min.y, max.y, new Vector3(0, 1, 0), ref enter, ref exit, ref normal)
                && Slab(origin.z, direction.z, min.z, max.z, new Vector3(0, 0, 1), ref enter, ref exit, ref normal)
                && enter <= exit && exit >= 0 && (insideCounts || enter >= 0);
        }

        static bool Slab(float o, float d, float lo, float hi, Vector3 axis, ref float enter, ref float exit, ref Vector3 normal)
        {
            if (Mathf.Abs(d) < 1e-9f)
            {
                return o >= lo - 1e-4f && o <= hi + 1e-4f;
            }
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            if (Mathf.Min(t1, t2) > enter)
            {
                enter = Mathf.Min(t1, t2);
                normal = axis * -Mathf.Sign(d);
            }
            exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            return true;
        }
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// A plain field: reading it gives the assigned mesh itself, whereas Unity's
        /// MeshFilter.mesh duplicates the shared mesh on first access and returns that copy.
        /// </summary>
        public Mesh mesh;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 origin = transform.InverseTransformPoint(ray.origin);
            Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            if (!enabled || !LocalRaycast(origin, direction, out float distance, out Vector3 normal) || distance > maxDistance)
            {
                return false;
            }
            Vector3 scale = transform.lossyScale;
            hitInfo.point = ray.origin + ray.direction * distance;
            hitInfo.normal = (transform.rotation * new Vector3(normal.x / scale.x, normal.y / scale.y, normal.z / scale.z)).normalized;
            hitInfo.distance = distance;
            hitInfo.collider = this;
            return true;
        }

        internal abstract bool LocalRaycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal);

        // How far the collider reaches below its object's origin, for resting on the ground.
        internal abstract float Bottom();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            return Mesh.RayHitsBox(origin, direction, center - size * 0.5f, center + size * 0.5f, out distance, out normal, false);
        }

        internal override float Bottom()
        {
            return (size.y / 2 - center.y) * transform.lossyScale.y;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0;
            normal = Vector3.zero;
            // Triangles count from both faces here, unlike Unity, where raycasts against mesh
            // colliders skip back faces unless Physics.queriesHitBackfaces is set.
            return sharedMesh != null && sharedMesh.Raycast(origin, direction, out distance, out normal);
        }

        internal override float Bottom()
        {
            return 0;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        /// <summary>
        /// maxDistance has no default here, unlike Unity, where it defaults to Mathf.Infinity.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, out hitInfo, maxDistance, layerMask, false);
        }

        static bool Cast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, bool staticOnly)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Component c in Engine.components)
            {
                if (c is Collider collider && collider.enabled && !c.destroyed && (layerMask & (1 << c.gameObject.layer)) != 0
                    && c.gameObject.activeInHierarchy && (!staticOnly || c.GetComponent<Rigidbody>() == null)
                    && collider.Raycast(ray, out RaycastHit hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        // Moves each body by its velocity, with gravity, and rests it on the colliders without a body below it.
        internal static void Step(float dt)
        {
            foreach (Component c in Engine.components)
            {
                if (!(c is Rigidbody body) || body.isKinematic || c.destroyed || !c.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Vector3 velocity = body.velocity + (body.useGravity ? gravity * dt : Vector3.zero);
                Vector3 from = body.transform.position;
                Vector3 to = from + velocity * dt;
                Collider own = body.GetComponent<Collider>();
                float bottom = own != null ? own.Bottom() : 0;
                float top = Mathf.Max(from.y, to.y) + bottom;
                // This downward ray against colliders without a Rigidbody is the only contact
                // handled. Unlike Unity's simulation, bodies are not blocked sideways and do not
                // collide with other bodies.
                if (Cast(new Ray(new Vector3(to.x, top, to.z), Vector3.down), out RaycastHit ground, top - to.y + bottom, DefaultRaycastLayers, true))
                {
                    to.y = ground.point.y + bottom;
                    velocity.y = Mathf.Max(velocity.y, 0);
                }
                body.transform.position = to;
                body.velocity = velocity;
            }
        }
    }
}
