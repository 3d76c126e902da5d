/*
 * Enemy that speeds up along m_accel in the XY plane. When m_lifetime runs out, it takes lethal
 * damage, and on death it fires 512 bullets from around its position before destroying itself.
 */
using UnityEngine;

/// <summary>
/// A betelgeuse!
/// </summary>
public class ExampleEnemy : ExampleEntity {

	public Vector3 m_accel;
	public float m_lifetime = 60f;
	
	// Use this for initialization
	private void Start () {
		m_rigid.velocity += m_accel.normalized * 4f;
		m_rigid.angularVelocity = new Vector3(R(1f), R(1f), R(1f));
		GetComponent<BatchRendererInstance>().m_renderer = ExampleGame.GetCubeRenderer();
	}
	
	// Update is called once per frame
	public override void Update () {
		float dt = Time.deltaTime;
		m_lifetime -= dt;
		if (m_lifetime <= 0f) {
			// Passing m_life as the damage ends the enemy once its lifetime is used up.
			AddDamage(m_life);
		}
		Vector3 vel = m_rigid.velocity;
		vel += m_accel * dt;
		// Z velocity is cleared every frame, which keeps the enemy in the XY plane.
		vel.z = 0f;
		m_rigid.velocity = vel;
		base.Update();
	}

	public override void OnLifeZero() {
		base.OnLifeZero();
		Vector3 pos = m_trans.position;
		ExampleBulletManager bulletMgr = ExampleGame.GetBulletManager();
		for (int i = 0; i < 512; ++i) {
			Vector3 vel = new Vector3(R(1f), R(1f), 0f).normalized * (4f + R(1.5f));
			// Bullets start up to 0.5 units from the centre on each of x and y.
			Vector3 offset = new Vector3(R(1f), R(1f), 0f) * 0.5f;
			bulletMgr.Shoot(pos + offset, vel, 10f, 0);
		}
		Destroy(gameObject);
	}
}
