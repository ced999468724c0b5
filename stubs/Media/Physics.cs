// Stand-in for UnityEngine physics holders (Rigidbody2D, colliders, Physics/Physics2D casts, RaycastHit(2D)) (Unity engine): no simulation, casts hit nothing.
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public partial class Collider : Component { }

    public partial class Collider2D : Behaviour { }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    /// <summary>
    /// No simulation: MovePosition/MoveRotation place the transform at once (as the next physics step would),
    /// except on a Static body; rotation is the transform's z angle.
    /// </summary>
    public partial class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public float angularVelocity { get; set; }

        public float rotation => transform.eulerAngles.z;

        public void MovePosition(Vector2 position)
        {
            if (bodyType == RigidbodyType2D.Static) return;
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }

        public void MoveRotation(float angle)
        {
            if (bodyType == RigidbodyType2D.Static) return;
            var e = transform.eulerAngles;
            transform.rotation = Quaternion.Euler(e.x, e.y, angle);
        }

        /// <summary>The Collider2D components on this body's object.</summary>
        public int attachedColliderCount => GetComponents<Collider2D>().Length;

        public int GetAttachedColliders(Collider2D[] results)
        {
            var cols = GetComponents<Collider2D>();
            int n = Math.Min(cols.Length, results.Length);
            Array.Copy(cols, results, n);
            return n;
        }
    }

    public partial struct RaycastHit
    {
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public partial struct RaycastHit2D
    {
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
    }

    public static partial class Physics
    {
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction) => Array.Empty<RaycastHit>();
    }

    public static partial class Physics2D
    {
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction) => Array.Empty<RaycastHit2D>();
    }
}
