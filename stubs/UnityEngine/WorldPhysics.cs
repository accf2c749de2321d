// Stand-in for UnityEngine (the Unity engine): physics bodies, colliders, joints and ray casts (no simulation).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Bodies here only collect what is applied to them: impulse and velocity-change modes alter
    /// velocities at once, forces and torques add up to be read back, and nothing ever moves a
    /// body. Ray casts walk the live objects and test only box colliders, where Unity tests every
    /// collider shape.
    /// </summary>
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotation = 112
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public float maxAngularVelocity = 7f;
        private Vector3 m_Force;
        private Vector3 m_Torque;

        public Rigidbody() { }

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // The kinematic flag is not checked: Unity ignores forces on a kinematic body, while
            // here they still change the velocity or the stored force.
            apply(ref velocity, ref m_Force, force, mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            // The position argument is ignored, so an off-centre push adds no torque, as it would
            // in Unity.
            AddForce(force, mode);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            // Torque reuses the linear rule, so an angular impulse is divided by the mass rather
            // than by the inertia tensor that Unity uses.
            apply(ref angularVelocity, ref m_Torque, transform.TransformDirection(torque), mode);
        }

        /// Impulse and VelocityChange change the velocity at once (an impulse divided by the mass); Force and Acceleration are stored.
        private void apply(ref Vector3 rate, ref Vector3 accumulated, Vector3 amount, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: rate += amount / mass; break;
                case ForceMode.VelocityChange: rate += amount; break;
                case ForceMode.Acceleration: accumulated += amount * mass; break;
                default: accumulated += amount; break;
            }
        }

        /// <summary>
        /// The sum is never reset here because no simulation step runs; Unity clears it after each
        /// step.
        /// </summary>
        public Vector3 GetAccumulatedForce() { return m_Force; }

        public Vector3 GetAccumulatedTorque() { return m_Torque; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Collider() { }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public BoxCollider() { }

        public Bounds bounds
        {
            get { return transform.boundsToWorld(center - size * 0.5f, center + size * 0.5f); }
        }
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        public bool enablePreprocessing = true;

        public Joint() { }
    }

    public class CharacterJoint : Joint
    {
        public SoftJointLimit lowTwistLimit;
        public SoftJointLimit highTwistLimit;
        public SoftJointLimit swing1Limit;
        public SoftJointLimit swing2Limit;
        public bool enableProjection;

        public CharacterJoint() { }
    }

    public class FixedJoint : Joint
    {
        public FixedJoint() { }
    }

    public class SpringJoint : Joint
    {
        public float spring = 10f;

        public SpringJoint() { }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;

        public ContactPoint(Vector3 point, Vector3 normal)
        {
            this.point = point;
            this.normal = normal;
        }
    }

    /// A contact report; the physics engine does not make these here, a test builds one and sends it.
    public class Collision
    {
        public Collider collider;
        public Rigidbody rigidbody;
        public ContactPoint[] contacts = new ContactPoint[0];

        public Collision() { }

        public GameObject gameObject { get { return collider != null ? collider.gameObject : rigidbody != null ? rigidbody.gameObject : null; } }

        public ContactPoint GetContact(int index) { return contacts[index]; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        private static readonly HashSet<KeyValuePair<Collider, Collider>> ignoredPairs = new HashSet<KeyValuePair<Collider, Collider>>();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredPairs.Add(new KeyValuePair<Collider, Collider>(collider1, collider2));
                ignoredPairs.Add(new KeyValuePair<Collider, Collider>(collider2, collider1));
            }
            else
            {
                ignoredPairs.Remove(new KeyValuePair<Collider, Collider>(collider1, collider2));
                ignoredPairs.Remove(new KeyValuePair<Collider, Collider>(collider2, collider1));
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return ignoredPairs.Contains(new KeyValuePair<Collider, Collider>(collider1, collider2));
        }

        /// Tests the ray against every enabled BoxCollider of an active GameObject on a layer in the mask; the nearest hit wins.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            Vector3 direction = ray.direction.normalized;
            foreach (GameObject go in GameObject.liveObjects())
            {
                if (go == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (BoxCollider box in go.GetComponents<BoxCollider>())
                {
                    RaycastHit hit;
                    if (box.enabled && raycastBox(box, ray.origin, direction, out hit) && hit.distance <= maxDistance && (!found || hit.distance < hitInfo.distance))
                    {
                        hitInfo = hit;
                        found = true;
                    }
                }
            }
            return found;
        }

        private static bool raycastBox(BoxCollider box, Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Matrix4x4 toLocal = box.transform.worldToLocalMatrix;
            Vector3 localOrigin = toLocal.MultiplyPoint3x4(origin);
            Vector3 localDirection = toLocal.MultiplyVector(direction);
            Vector3 min = box.center - box.size * 0.5f;
            Vector3 max = box.center + box.size * 0.5f;
            float tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            int nearAxis = -1;
            float nearSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(localDirection[axis]) < 1e-12f)
                {
                    if (localOrigin[axis] < min[axis] || localOrigin[axis] > max[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - localOrigin[axis]) / localDirection[axis];
                float t2 = (max[axis] - localOrigin[axis]) / localDirection[axis];
                float sign = -1f;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                    sign = 1f;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    nearAxis = axis;
                    nearSign = sign;
                }
                tFar = Mathf.Min(tFar, t2);
                if (tNear > tFar || tFar < 0f)
                {
                    return false;
                }
            }
            if (nearAxis < 0 || tNear < 0f)
            {
                return false;
            }
            Vector3 localNormal = Vector3.zero;
            localNormal[nearAxis] = nearSign;
            // Normals transform with the inverse transpose of the local-to-world matrix, i.e. the transpose of world-to-local.
            Vector3 worldNormal = new Vector3(
                toLocal.m00 * localNormal.x + toLocal.m10 * localNormal.y + toLocal.m20 * localNormal.z,
                toLocal.m01 * localNormal.x + toLocal.m11 * localNormal.y + toLocal.m21 * localNormal.z,
                toLocal.m02 * localNormal.x + toLocal.m12 * localNormal.y + toLocal.m22 * localNormal.z);
            hit.distance = tNear;
            hit.point = origin + direction * tNear;
            hit.normal = worldNormal.normalized;
            hit.collider = box;
            return true;
        }
    }
}
