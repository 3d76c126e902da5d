/*
 * Spawns a wave effect wherever a body with a Rigidbody enters this water, placing each copy on
 * the top of this object's collider and telling it which object to follow. Solid collisions spawn
 * one copy per contact point. Trigger entries spawn one copy at the entering object's position.
 */
using UnityEngine;

namespace GarlaTo
{
    public class WaterBehavior : Environment
    {
        public WaterWave wave;

        void Start()
        {

        }

        protected void OnCollisionEnter(Collision colliInfo)
        {
            foreach (ContactPoint contact in colliInfo.contacts)
            {
                if (wave && contact.otherCollider.GetComponent<Rigidbody>())
                {
                    Transform clone = Instantiate(wave.gameObject).transform;
                    // Height comes from this water's collider top rather than the contact point,
                    // so the wave sits on the surface.
                    clone.position = new Vector3(contact.point.x, GetComponent<Collider>().bounds.max.y, contact.point.z);
                    clone.GetComponent<WaterWave>().root = contact.otherCollider.gameObject.transform;
                }                    
            }
        }

        protected void OnTriggerEnter(Collider other)
        {
            if (wave && other.GetComponent<Rigidbody>())
            {
                Transform clone = Instantiate(wave.gameObject).transform;
                clone.position = new Vector3(other.transform.position.x, GetComponent<Collider>().bounds.max.y, other.transform.position.z);
                clone.GetComponent<WaterWave>().root = other.gameObject.transform;
            }
        }

        void Update()
        {

        }
    }
}
