using UnityEngine;

/// <summary>
/// An enemy spitting fire from its heart.
/// </summary>
public class ExampleEnemyCore : ExampleEntity {
	
	private ExampleBulletManager m_bullets;
	
	// Use this for initialization
	private void Start () {
		m_bullets = ExampleGame.GetBulletManager();
		GetComponent<BatchRendererInstance>().m_renderer = ExampleGame.GetSphereRenderer();
	}
	
	// Update is called once per frame
	public override void Update () {
		float angle_step = 0.4f;
		Vector3 gun = m_trans.position + m_trans.forward * 1f;
		// Fires 24 bullets every frame, so the fire rate follows the frame rate. Each direction is
		// forward tilted by a random XY offset of length 0.4, then normalized.
		for (int i = 0; i < 24; ++i) {
			Vector3 dir = (m_trans.forward + new Vector3(R(1f), R(1f), 0f).normalized * angle_step).normalized;
			float speed = 6 + R(0.25f);
			m_bullets.Shoot(gun, dir * speed, 4f, m_bcol.m_id);
		}
		base.Update();
	}
}
