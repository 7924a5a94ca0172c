// Stand-in for Unity's physics types, with no simulation: nothing moves by forces or wheels, and the
// host reports contacts by sending OnCollision* and OnTrigger* messages. Raycast tests each collider
// as a sphere of half its largest scale.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1;

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void AddForce(Vector3 force)
        {
            velocity += force / mass * Time.fixedDeltaTime;
        }
    }

    public class Collider : Component
    {
    }

    public class WheelCollider : Collider
    {
        public float steerAngle;
        public float motorTorque;
        public float brakeTorque;

        public float rpm => 0;

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation;
        }
    }

    public class Collision
    {
        public Collision(GameObject other)
        {
            gameObject = other;
        }

        public GameObject gameObject { get; }
        public Transform transform => gameObject.transform;
    }

    public struct RaycastHit
    {
        public Transform transform;
        public float distance;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        // The nearest collider on a layer in the mask that the ray meets within maxDistance; a
        // collider around the origin is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            bool found = false;
            foreach (GameObject go in Engine.Objects)
            {
                if (go.GetComponent<Collider>() == null || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                Vector3 scale = go.transform.localScale;
                float radius = Math.Max(scale.x, Math.Max(scale.y, scale.z)) / 2;
                Vector3 toCentre = go.transform.position - origin;
                float along = Vector3.Dot(toCentre, d);
                float missSquared = Vector3.Dot(toCentre, toCentre) - along * along;
                if (toCentre.magnitude <= radius || along < 0 || missSquared > radius * radius)
                {
                    continue;
                }
                float distance = along - (float)Math.Sqrt(radius * radius - missSquared);
                if (distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { transform = go.transform, distance = distance };
                }
            }
            return found;
        }
    }
}
