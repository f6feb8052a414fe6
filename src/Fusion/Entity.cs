/*
 * Base state for scene objects: position, heading, scale, Z angle, collision radius, age and
 * active/visible flags. It also has virtual hooks that subclasses such as Mesh override, and
 * simple overlap tests on the origin.
 */
using Microsoft.Xna.Framework;
namespace Fusion
{
    public class Entity
    {
        public float lifetime;
        public bool active;
        public bool visible;
        public Vector3 origin;
        public Vector3 heading;
        public Vector3 scale;
        public float angle;
        public float radius;
        public Entity()
        {
            // Scale starts at one so Mesh.Draw's scale matrix does not collapse the object to a
            // point.
            this.scale = new Vector3(1f, 1f, 1f);
        }
        public virtual void Initialize()
        {
            this.heading = Vector3.Backward;
        }
        public virtual void Update(float period)
        {
            this.lifetime += period;
        }
        public virtual void Draw(GameTime time)
        {
        }
        public virtual void Destroy()
        {
            this.active = false;
            this.visible = false;
        }
        /// <summary>
        /// Inclusive box test where X and Z rise from tl to br but Y falls; e.g. tl (0,10,0) and br
        /// (10,0,5) contain (5,5,2) but not (5,11,2).
        /// </summary>
        public virtual bool WithinArea(Vector3 tl, Vector3 br)
        {
            bool result;
            if (this.origin.X >= tl.X && this.origin.X <= br.X && this.origin.Y <= tl.Y && this.origin.Y >= br.Y && this.origin.Z >= tl.Z && this.origin.Z <= br.Z)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }
        public virtual bool RadiusIntersect(Vector3 otherOrigin, float otherRadius)
        {
            // Spheres that exactly touch count as intersecting; radius is zero unless set.
            return Vector3.Distance(this.origin, otherOrigin) <= this.radius + otherRadius;
        }
        public virtual Vector3 PointOfIntersection(Entity other)
        {
            Vector3 a = Common.VectorMin(this.origin, other.origin);
            Vector3 b = Common.VectorMax(this.origin, other.origin);
            return a + (b - a) * 0.5f;
        }
    }
}
