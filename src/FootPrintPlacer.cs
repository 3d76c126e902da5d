/*
 * Spawns footprint prefabs at collision points and removes them oldest first. PlaceFootPrint
 * instantiates a random prefab, orients and lifts it, and appends it to a list. Adding the first
 * entry starts a coroutine that destroys the oldest entry every dieTime seconds until the list is
 * empty. Any count above maximumFootPrint is trimmed at once. DoFootPrint picks a contact from a
 * collision and passes it on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class FootPrintPlacer : MonoBehaviour {
    public GameObject[] footPrintObject; // put prefab to here
    public float dieTime = 20; // when they are gone?
    public float groundOffset = 1;
    public int maximumFootPrint = 1000; // limit amount of foot print

	// Use this for initialization
	void Start () {
    }
    
    List<GameObject> spawnedFootPrint = new List<GameObject>();
    /// <summary>
    /// The timer is not per footprint: each removal waits a full delay after the previous one. With
    /// a delay of 20, the second footprint goes about 40 seconds after the loop started, whenever
    /// it was placed. A delay of zero or less removes one per frame.
    /// </summary>
    IEnumerator ClearFootPrintCoroutine (float delay)
    {
        while (spawnedFootPrint.Count > 0)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        
            DestroyOldestFootPrint();
        }
    }
    
    void DestroyOldestFootPrint ()
    {
        if (spawnedFootPrint.Count > 0)
        {
            GameObject first = spawnedFootPrint[0];
            spawnedFootPrint.RemoveAt(0);
            Destroy(first);
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void DoFootPrint (Collision colliInfo) {
		List<ContactPoint> contacts = new List<ContactPoint>(colliInfo.contacts); 
		Vector3 position = contacts[0].point;
        Vector3 direction = contacts[0].thisCollider.transform.forward;
        // Find scans the contacts in order and returns the first one at least as far from this
        // object as contacts[0].
        ContactPoint item = contacts.Find(
            delegate(ContactPoint contact)
            { 
                return Vector3.Distance(this.transform.position, contact.point) >= Vector3.Distance(this.transform.position, position);
            }
        );
        position = item.point;
        PlaceFootPrint (position, direction);
	}
	
	public void PlaceFootPrint (Vector3 position, Vector3 direction) {
        GameObject footPrint = GameObject.Instantiate(footPrintObject[UnityEngine.Random.Range(0, footPrintObject.Length)]) as GameObject;
        footPrint.transform.position = position;
        footPrint.transform.forward = direction;
        // Translate works in local space, so the offset runs along the footprint's own up axis
        // after it is turned to face direction.
        footPrint.transform.Translate (0, groundOffset, 0);
        spawnedFootPrint.Add(footPrint);
        // A count of exactly one means the list was empty, and the previous coroutine has exited
        // or never ran, so this starts a single removal loop.
        if (spawnedFootPrint.Count == 1)
        {
            StartCoroutine(ClearFootPrintCoroutine(dieTime));
        }
        
		// With maximumFootPrint 1000 and 1001 entries, exactly the oldest one is destroyed.
		while (spawnedFootPrint.Count > maximumFootPrint)
		{
			DestroyOldestFootPrint();
		}
	}
}
