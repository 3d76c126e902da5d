/*
 * Each frame that a renderer is assigned, submits this object's world position, rotation and local
 * scale as one instance to Ist.BatchRenderer. In the editor, it draws a yellow unit wire cube in
 * the object's local space.
 */
using UnityEngine;

public class BatchRendererInstance : MonoBehaviour {

	public Ist.BatchRenderer m_renderer;
	private Transform m_trans;
	
	// Use this for initialization
	private void OnEnable () {
		m_trans = GetComponent<Transform>();
	}
	
	// Update is called once per frame
	private void Update () {
		if (m_renderer != null) {
			m_renderer.AddInstanceTRS(m_trans.position, m_trans.rotation, m_trans.localScale);
		}
	}
	
	private void OnDrawGizmos() {
        Transform trans = GetComponent<Transform>();
		Gizmos.color = Color.yellow;
		Gizmos.matrix = trans.localToWorldMatrix;
		Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
		// The gizmo matrix is restored so later gizmo drawing is not transformed.
		Gizmos.matrix = Matrix4x4.identity;
	}

}
