/*
 * Routes named events to subscribed GameObjects through Unity's SendMessage, keyed by the event
 * name or an enum's ToString text. SubscribeForEvent registers a GameObject under a name.
 * BroadcastEvent sends only to that name's list, pruning destroyed subscribers first and then
 * dropping empty lists through CleanUpEvent. BroadcastEventPrimal skips the registry and
 * broadcasts to every root object of the active scene and its children. The registry is one static
 * dictionary shared by all callers.
 */
using System;
using System.Collections.Generic;
using GarlaTo;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class BSEventDistributor
{
    /// <summary>
    /// Maps an event name to its subscriber objects; destroyed GameObjects compare equal to null in
    /// Unity and are pruned from these lists.
    /// </summary>
    private static Dictionary<string, List<GameObject>> dictEvent = new Dictionary<string, List<GameObject>>();

    public static void BroadcastEventPrimal(string eventname, System.Object parameter, SendMessageOptions options)
    {
        Scene currentScene = SceneManager.GetActiveScene();
        GameObject[] rootObjects = currentScene.GetRootGameObjects();
        for (int i = 0; i < rootObjects.Length; i++)
        {
            rootObjects[i].BroadcastMessage(eventname, parameter, options);
        }
    }

    public static void BroadcastEvent(string eventName, System.Object parameter, SendMessageOptions options)
    {
        if (dictEvent.ContainsKey(eventName))
        {
            List<GameObject> listGameObj = dictEvent[eventName];
            // Drops destroyed subscribers before sending; if all of them are gone the list becomes
            // empty and CleanUpEvent removes the key.
            listGameObj.RemoveAll(item => item == null);

            for (int i = 0; i < listGameObj.Count; i++)
            {
                if (listGameObj[i] != null)
                {
                    listGameObj[i].SendMessage(eventName, parameter, options);
                }
            }

            BSEventDistributor.CleanUpEvent();
        }
    }

    public static void BroadcastEvent(string eventName, System.Object parameter)
    {
        BroadcastEvent(eventName, parameter, SendMessageOptions.DontRequireReceiver);
    }

    public static void BroadcastEvent(Enum eventName, System.Object parameter, SendMessageOptions options)
    {
        BroadcastEvent(eventName.ToString(), parameter, options);
    }

    public static void CleanUpEvent()
    {
        // Keys are copied to an array first because removing entries while enumerating the
        // dictionary's Keys would throw.
        string[] keys = new string[BSEventDistributor.dictEvent.Count];
        BSEventDistributor.dictEvent.Keys.CopyTo(keys, 0);

        for (int i = 0; i < keys.Length; i++)
        {
            List<GameObject> lstEvents = dictEvent[keys[i]];
            if (lstEvents == null || lstEvents.Count <= 0)
            {
                BSEventDistributor.dictEvent.Remove(keys[i]);
            }
        }
    }

    public static void SubscribeForEvent(string eventName, GameObject subsciber)
    {
        if (BSEventDistributor.dictEvent.ContainsKey(eventName))
        {
            List<GameObject> lstEvents = BSEventDistributor.dictEvent[eventName];
            if (!lstEvents.Contains(subsciber))
            {
                lstEvents.Add(subsciber);
            }

            lstEvents.RemoveAll(item => item == null);
        }
        else
        {
            // A null or destroyed subscriber does not create a new key.
            if (subsciber)
            {
                BSEventDistributor.dictEvent.Add(eventName, new List<GameObject>(new GameObject[] { subsciber }));
            }
        }
    }

    public static void SubscribeForEvent(Enum eventName, GameObject subsciber)
    {
        BSEventDistributor.SubscribeForEvent(eventName.ToString(), subsciber);
    }
}
