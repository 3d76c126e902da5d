/*
 * While isEnable is set, moves the Light on this object above fireworksBase and picks a random
 * intensity every frame; otherwise keeps the intensity at zero.
 */
using UnityEngine;

public class FireworksLightBehaviour : MonoBehaviour {
    public Transform fireworksBase;
    public float upwardDistance;
    public float maxIntensity;
    public float minIntensity;
    public bool isEnable;

	// Use this for initialization
	void Start () {
        lighter = gameObject.GetComponent<Light>();
	}
	
	// Update is called once per frame
	void Update () {
        if(isEnable)
        {
            transform.position = fireworksBase.position;
            transform.Translate(new Vector3(0f, upwardDistance, 0f));
            // Both bounds are truncated to int, so the integer overload is used: min 1.7 and max
            // 4.2 yield 1, 2 or 3.
            lighter.intensity = Random.Range((int)minIntensity, (int)maxIntensity);
        }
        else
        {
            lighter.intensity = 0;
        }
	}

    private Light lighter;
}
