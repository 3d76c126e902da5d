/*
 * Keeps a list of objects per prefab and spawns by finding an inactive one to move and reactivate,
 * or else instantiating a new copy. Awake creates one empty list for each distinct prefab in
 * prefabs. When the server initializes, it allocates a network view ID and sends it to every peer
 * through a buffered RPC, which SetViewID applies to this object's network view.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CrowdControl {
public class CrowdController : BSObjectBehaviour {
    public List<GameObject> prefabs = new List<GameObject>();
    private Dictionary<GameObject, List<GameObject>> prefabsDictionary = new Dictionary<GameObject, List<GameObject>>();

	// Use this for initialization
	void Awake () {
        //set up dictionary
        foreach (GameObject item in prefabs)
        {
            if (!prefabsDictionary.ContainsKey(item))
            {
                prefabsDictionary.Add(item, new List<GameObject>());
            }
        }
	}

    public void Spawn (GameObject prefab, Vector3 position, Quaternion rotation)
    {
        // IndexOf gives -1 for a prefab not in the list, which the index overload then logs as an
        // error.
        Spawn(prefabs.IndexOf(prefab), position, rotation);
    }

    public void Spawn (int prefabIndex, Vector3 position, Quaternion rotation)
    {
        if (prefabIndex < 0 || prefabIndex >= prefabs.Count)
        {
            Debug.LogError("The current prefab doens't exist");
        }
        else
        {
            GameObject currentPrefab = prefabs[prefabIndex];

            // Find returns null when the list is empty or every entry is active, and that sends
            // control to the Instantiate branch.
            GameObject getUpCharacter = prefabsDictionary[currentPrefab].Find(item => !item.activeInHierarchy);
            if (getUpCharacter)
            {
                getUpCharacter.SetActive(true);
                getUpCharacter.transform.position = position;
                getUpCharacter.transform.rotation = rotation;
            }
            else
            {
                getUpCharacter = Instantiate(prefabs[prefabIndex], position, rotation);
            }    
        }
    }
    
    /// <summary>
    /// The buffered mode also delivers the call to peers that connect later, so they get the same
    /// ID.
    /// </summary>
    void OnServerInitialized()
    {
        NetworkViewID viewID = Network.AllocateViewID();
        // call RPC with all connected to set a ID
        NetworkViewComponent.RPC("SetViewID", RPCMode.AllBuffered, viewID);
    }
    
    void OnSerializeNetworkView (BitStream stream, NetworkMessageInfo info)
    {
    }
    
    [RPC]
    void SetViewID(NetworkViewID id)
    {
        NetworkViewComponent.viewID = id;
        Debug.Log("New id allocated: " + id);
    }
    
	// Update is called once per frame
	void Update () {
	
	}
}
}
