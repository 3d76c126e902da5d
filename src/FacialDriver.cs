using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Facial driver.
/// </summary>
[ExecuteInEditMode]
public class FacialDriver : MonoBehaviour {
	// Parameters of driver.
	// Enable eye close.
	public float eyeClosed;   
	/// <summary>
	/// Each last field holds the value last applied. A parameter is pushed again only when it
	/// differs.
	/// </summary>
	private float lastEyeClosed;

	// Enable eye brow up.
	public float eyeBrownUp;
	private float lastEyeBrownUp;

	// Enable mouthOpen up.
	public float mouthOpen;
	private float lastMouthOpen;

	// Enable sideMouthUpR up.
	public float sideMouthUp;
	private float lastSideMouthUp;

	// Enable chin open.
	public float chinOpen;
	private float lastChinOpen;

	/// <summary>
	/// The dict driver.
	/// </summary>
	private static Dictionary<MorphController, FacialDriver> dictDriver = new Dictionary<MorphController, FacialDriver> ();

	/// <summary>
	/// Gets the associate driver.
	/// </summary>
	/// <returns>The associate driver.</returns>
	/// <param name="controller">Controller.</param>
	public static FacialDriver GetAssociateDriver (MorphController controller){
		FacialDriver driver = null;
		if (controller) {
			// A null or unregistered controller gives null.
			dictDriver.TryGetValue (controller, out driver);
		}
		return driver;
	}

	/// <summary>
	/// The morph controller.
	/// </summary>
	private MorphController mController;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake (){
		mController = GetComponent<MorphController> ();
		// The map is static and shared by all drivers. Only the first driver to wake on a
		// controller is registered.
		if (mController && !dictDriver.ContainsKey (mController)) {
			dictDriver.Add (mController, this);
		}
	}

	/// <summary>
	/// Updates the driver.
	/// </summary>
	/// <param name="parameterName">Parameter name.</param>
	/// <param name="parameter">Parameter.</param>
	/// <param name="lastParameter">Last parameter.</param>
	private void UpdateDriver (string parameterName, ref float parameter, ref float lastParameter){

		// This is an exact float comparison, so any change at all triggers a reapply.
		if (parameter == lastParameter) {
			return;
		}

		mController = GetComponent<MorphController> ();
		MorphController.FacialExpression expression = mController.GetExpressionByName (parameterName);

		if (expression != null) {
			// The clamped value is written back to the public field. With a range of 0 to 1, for
			// example, 1.4 is stored as 1.
			parameter = Mathf.Clamp (parameter, expression.morphTarget.min, expression.morphTarget.max);
			expression.UpdateState (parameter);
			if (!Application.isPlaying) {
				Debug.Log (name + " applied morph: " + parameterName);
			}
		} else {
			if (!Application.isPlaying) {
				Debug.LogError ("Can't not apply facial expression!");
			}
		}

		// This is recorded even when no expression matched, so a missing name is not retried until
		// the value changes.
		lastParameter = parameter;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update () {
		// The frame that finds the controller only caches it. Driving starts on the next frame.
		if (!mController) {
			Debug.Log ("Find controller");
			mController = GetComponent<MorphController> ();
		} else {
			DoUpdate ();
		}
	}
	/// <summary>
	/// Dos the update.
	/// </summary>
	private void DoUpdate (){
		// These names must match the expression names exactly, because the lookup is
		// case-sensitive.
		UpdateDriver ("MouthOpen", ref mouthOpen, ref lastMouthOpen);
		UpdateDriver ("EyeClosed", ref eyeClosed, ref lastEyeClosed);
		UpdateDriver ("EyeBrownUp", ref eyeBrownUp, ref lastEyeBrownUp);
		UpdateDriver ("SideMouthUp", ref sideMouthUp, ref lastSideMouthUp);
		UpdateDriver ("ChinOpen", ref chinOpen, ref lastChinOpen);
	}
	/// <summary>
	/// Raises the disable event.
	/// </summary>
	private void OnDisable (){
		// All parameters go back to zero and are applied at once, so turning the driver off leaves
		// the face at zero.
		mouthOpen = 0f;
		eyeClosed = 0f;
		eyeBrownUp = 0f;
		sideMouthUp = 0f;
		chinOpen = 0f;
		DoUpdate ();
	}
}
