/*
 * Shows the active bullet count of the ExampleBulletManager on the same GameObject as a screen
 * label.
 */
using UnityEngine;

public class BulletTest : MonoBehaviour {

	// example only
	private ExampleBulletManager m_bullets;
	
	// Use this for initialization
	private void Awake () {
		m_bullets = GetComponent<ExampleBulletManager>();
	}

	private void OnGUI () {
		if (m_bullets != null) {
			GUI.Label(new Rect(5, 25, 105, 20), "bullets: " + m_bullets.m_num_active_entities);
		}
	}

}
