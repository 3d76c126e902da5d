using UnityEngine;

/// <summary>
/// Puts water droplets on the HUD when the watched character is hit, and clears them when the
/// view switches. Each droplet is a WaterDroplet on this object with a random texture, size, place
/// and angle; small ones fade, those 512 pixels or wider run down the screen.
/// </summary>
public class WaterDropletManager : MonoBehaviour
{
	public Texture2D[] dropletTextures = new Texture2D[0];
	[Tooltip("Smallest and largest droplet width in pixels")]
	public Vector2 dropletSize = new Vector2(128, 640);

	public void AddDroplet(int number)
	{
		for (int i = 0; i < number; i++)
		{
			WaterDroplet droplet = gameObject.AddComponent<WaterDroplet>();
			// A droplet without a texture removes itself on its first Update.
			droplet.texture = dropletTextures.Length > 0 ? dropletTextures[Random.Range(0, dropletTextures.Length)] : null;
			float size = Random.Range(dropletSize.x, dropletSize.y);
			droplet.size = new Vector2(size, size);
			droplet.preferedSize = droplet.size;
			droplet.pos = new Vector2(Random.Range(0f, Screen.width), Random.Range(0f, Screen.height));
			droplet.angle = Random.Range(0f, 360f);
		}
	}

	public void DestroyAllDroplets()
	{
		foreach (WaterDroplet droplet in WaterDroplet.AllDroplets)
		{
			if (droplet)
			{
				Destroy(droplet);
			}
		}
	}
}
