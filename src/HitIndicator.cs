/*
 * Points a RotatableGuiItem toward the world position given to setFromPosition. Each frame it
 * grows the item toward offset and fades it over die seconds, then destroys its game object.
 */
using UnityEngine;

public class HitIndicator : MonoBehaviour
{
    float angleV;
    RotatableGuiItem rotatable;
    Vector3 fromPos;
    Transform mainCamera;

    public Vector2 offset = new Vector2(256, 256);
    public float die = 5;

	// Use this for initialization
	void Start ()
    {
        rotatable = gameObject.GetComponent<RotatableGuiItem>();
	}

    void Update()
    {
        if (!mainCamera)
        {
            mainCamera = Camera.main.transform;
        }
        if (rotatable && mainCamera)
        {
            rotatable.size = Vector2.Lerp(rotatable.size, offset, (Time.deltaTime / die));
            rotatable.alpha -= (Time.deltaTime / die);

            Vector3 to = fromPos - mainCamera.position;

            // Takes the unsigned angle from the camera's forward, then negates it when the source
            // is more than 90 degrees from the camera's right, which puts left-side hits at
            // negative angles.
            rotatable.angle = Vector3.Angle(mainCamera.forward, to);
            if (Vector3.Angle(mainCamera.right, to) > 90)
            {
                rotatable.angle *= -1;
            }
        }

        die -= Time.deltaTime;

        if(die <= 0)
        {
            Destroy(gameObject);
        }
    }

    public void setFromPosition(Vector3 posision)
    {
        fromPos = posision;
    }
}
