/*
 * Component that only holds a serialized list of MorphTarget objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class MorphHolder : MonoBehaviour
{
	public List<MorphTarget> morphs;

}
