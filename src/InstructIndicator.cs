/*
 * Shows this trigger's text through the scene's Instruction component while the object the
 * CameraObserve watches is inside the trigger, and withdraws it when that object leaves.
 */
using UnityEngine;
[RequireComponent(typeof(Collider))]
public class InstructIndicator : MonoBehaviour
{
	public string instructions;
	Instruction instructor;
	CameraObserve camObserver;

	// Use this for initialization
	void Start ()
	{
		instructor = FindObjectOfType<Instruction> ();
		camObserver = FindObjectOfType<CameraObserve> ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	void OnTriggerEnter (Collider other)
	{
		if (!camObserver) {
			return;
		}

		// Only the watched object counts, so other colliders passing through show nothing.
		if (other.gameObject == camObserver.observed) {
			if (instructor) {
				instructor.PutInstruction (instructions);
			}
		}
	}

	void OnTriggerExit (Collider other)
	{
		if (!camObserver) {
			return;
		}

		if (other.gameObject == camObserver.observed) {
			if (instructor) {
				instructor.RemoveInstruction (instructions);
			}
		}
	}
}
