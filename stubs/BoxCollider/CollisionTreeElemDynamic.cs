// Replacement for the BoxCollider collision library's CollisionTreeElemDynamic.

namespace BoxCollider
{
    /// <summary>
    /// A moving object of the collision scene; it carries the box it collides with.
    /// </summary>
    public class CollisionTreeElemDynamic
    {
        public CollisionBox box;
    }
}
