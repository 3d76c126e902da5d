/*
 * Keeps a spawned particle effect following root horizontally at its own height. The effect is
 * retired once root is gone or has left a height band around it. Emission runs at full rate on
 * frames where root has moved over 5 units since the last full-rate frame, and at a tenth
 * otherwise. A dying effect stops looping and destroys its object once its particles finish.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class WaterWave : MonoBehaviour
{
    public Transform root;
    /// <summary>
    /// Once set, this is never cleared, so the effect can only wind down.
    /// </summary>
    bool die;
    public float thresholdUpper = 10f; // threshold to make it alive
    public float thresholdLower = 20f; // threshold to make it alive    
    Vector3 rootLastPos;
    float emissionRate;

    void Start()
    {
        if (root)
        {
            rootLastPos = root.position;
        }                
        else
        {
            // This removes only this component, so the particle object itself stays.
            Destroy(this);
        }

        emissionRate = GetComponent<ParticleSystem>().emissionRate;
    }

    void Update()
    {
        if (!root)
        {
            die = true;
        }

        if (root)
        {
            // For example, with thresholdUpper 10 and a root collider top at y 2, the effect dies
            // once its y exceeds 12.
            if ((transform.position.y < root.GetComponent<Collider>().bounds.min.y - thresholdLower || transform.position.y > root.GetComponent<Collider>().bounds.max.y + thresholdUpper))
            {
                die = true;
            }
        }

        if (!die)
        {
            // The effect keeps its own y so it stays on the surface while tracking root in x and
            // z.
            Vector3 position = new Vector3(root.position.x, transform.position.y, root.position.z);

            // rootLastPos moves only on full-rate frames, so slow drift builds up until it passes
            // 5 units.
            if(Vector3.Distance(root.position, rootLastPos) > 5f)
            {
                GetComponent<ParticleSystem>().emissionRate = emissionRate;
                rootLastPos = root.position;
            }
            else
            {
                GetComponent<ParticleSystem>().emissionRate = emissionRate / 10.0f;
            }


            transform.position = position;
        }
        else
        {            
            GetComponent<ParticleSystem>().loop = false;
            if (!GetComponent<ParticleSystem>().isPlaying)
            {
                Destroy(gameObject);
            }
        }
    }
}
