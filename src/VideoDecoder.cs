using UnityEngine;
using Ionic.Zip;

/// <summary>
/// Keeps a zip file name and a temporary folder.
/// </summary>
public class VideoDecoder : MonoBehaviour
{
	public string filename;
	public string tempFolder;

	ZipFile inputFile;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
