/*
 * Passes wind from WindZone components to registered receivers: each enabled WindReceiver adds
 * itself to a static list, and each WindSender walks that list on every update and calls OnWind.
 * ClothWindReceiver adds up the forces it receives and gives the total to its Cloth once per
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarlaTo.WindPhysics
{
    [RequireComponent(typeof(Cloth))]
    public class ClothWindReceiver : WindReceiver
    {
        Cloth cloth;
        Vector3 wind = new Vector3();

        public override void OnWind(WindSender sender, Vector3 windForce)
        {
            base.OnWind(sender, windForce);
            // Several senders can reach the same receiver, so their forces are added together
            // rather than overwritten.
            wind += windForce;
        }

        /// <summary>
        /// This runs after every Update, so it sees all forces from Update-driven senders in this
        /// frame. The sum is cleared afterwards so it does not carry into the next frame.
        /// </summary>
        void LateUpdate()
        {
            if (!cloth)
            {
                cloth = GetComponent<Cloth>();
            }

            if (cloth)
            {
                cloth.randomAcceleration = wind;
            }

            wind.Set(0, 0, 0);
        }
    }

    public class WindReceiver : MonoBehaviour
    {
        public static List<WindReceiver> listReceivers = new List<WindReceiver>();

        protected virtual void OnEnable()
        {
            if (!listReceivers.Contains(this))
            {
                listReceivers.Add(this);
            }
        }

        protected virtual void OnDisable()
        {
            listReceivers.Remove(this);
        }

        public virtual void OnWind(WindSender sender, Vector3 windForce)
        {

        }
    }

    [RequireComponent(typeof(WindZone))]
    public class WindSender : MonoBehaviour
    {
        WindZone thisWind;
        public bool useFixedUpdate = false;
        public float modifier = 1.0f;

        void OnEnable()
        {
            thisWind = GetComponent<WindZone>();
        }

        void UpdateWind()
        {
            if (thisWind)
            {
                switch (thisWind.mode)
                {
                    case WindZoneMode.Directional:
                        // Count is read once, before the loop starts. Example: windMain 2 with
                        // modifier 0.5 gives a force of length 1 along the sender's forward axis.
                        for (int i = 0, i_max = WindReceiver.listReceivers.Count; i < i_max; i++)
                        {
                            WindReceiver.listReceivers[i].OnWind(this, transform.forward * thisWind.windMain * modifier);
                        }
                        break;
                    // Spherical zones send no force.
                    case WindZoneMode.Spherical:
                        break;
                }
            }
        }

        void Update()
        {
            if (!useFixedUpdate)
            {
                UpdateWind();
            }
        }

        void FixedUpdate()
        {
            if (useFixedUpdate)
            {
                UpdateWind();
            }
        }
    }
}
