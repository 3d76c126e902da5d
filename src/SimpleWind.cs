/*
 * Oscillates the shared material's _Wind colour by a sine of real time, keeping alpha fixed at
 * Wind.w.
 */
using UnityEngine;

public class SimpleWind : BSObjectBehaviour
{

	private Vector4 Wind = new Vector4 (0.85F, 0.075F, 0.4F, 0.5F);
	private float WindFrequency = 0.75f;

	private void Start()
	{
		RendererComponent.sharedMaterial.SetColor ("_Wind", Wind);
	}

	private void Update()
	{
		Color rv = Wind*Mathf.Sin (Time.realtimeSinceStartup * WindFrequency);
		rv.a = Wind.w;

		RendererComponent.sharedMaterial.SetColor ("_Wind", rv);
	}
}
