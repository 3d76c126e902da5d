using UnityEngine;

/// <summary>
/// Sets the detail and tree billboard distances of the terrain it sits on; the video settings
/// assign them. Each new value is applied at once, and both are applied on Start.
/// </summary>
[RequireComponent(typeof(Terrain))]
public class ScaleTrees : MonoBehaviour
{
	[SerializeField]
	private float _detailDistance = 80;
	[SerializeField]
	private float _treeBillBoardStart = 50;

	public float detailDistance
	{
		get
		{
			return _detailDistance;
		}
		set
		{
			_detailDistance = value;
			GetComponent<Terrain>().detailObjectDistance = value;
		}
	}

	public float treeBillBoardStart
	{
		get
		{
			return _treeBillBoardStart;
		}
		set
		{
			_treeBillBoardStart = value;
			GetComponent<Terrain>().treeBillboardDistance = value;
		}
	}

	void Start()
	{
		detailDistance = _detailDistance;
		treeBillBoardStart = _treeBillBoardStart;
	}
}
