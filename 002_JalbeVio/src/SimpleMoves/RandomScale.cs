/*
 * Sets this object's local scale once at Start, drawing each axis at random between the matching
 * MinScale and MaxScale components.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    [AddComponentMenu("FenmetraTools/SimpleMoves/RandomScale")]
    public sealed class RandomScale : IxteFen
    {
        public Vector3 MinScale = Vector3.zero;
        public Vector3 MaxScale = Vector3.zero;

        protected override void Start()
        {
            base.Start();

            Vector3 scale = Vector3.zero;

            // The bounds are ordered so that setting min above max still works. When they are
            // equal, the else branch returns that exact value.
            if (MaxScale.x > MinScale.x)
            {
                scale.x = Random.Range(MinScale.x, MaxScale.x);
            }
            else
            {
                scale.x = Random.Range(MaxScale.x, MinScale.x);
            }

            if (MaxScale.y > MinScale.y)
            {
                scale.y = Random.Range(MinScale.y, MaxScale.y);
            }
            else
            {
                scale.y = Random.Range(MaxScale.y, MinScale.y);
            }

            if (MaxScale.z > MinScale.z)
            {
                scale.z = Random.Range(MinScale.z, MaxScale.z);
            }
            else
            {
                scale.z = Random.Range(MaxScale.z, MinScale.z);
            }

            // With the default zero bounds, the object ends up scaled to zero.
            transform.localScale = scale;
        }
    }
}
