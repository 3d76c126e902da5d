/*
 * Reuses game objects per prefab: NewInstance pops a stored object from that prefab's stack or
 * creates a new one, and PushInstance returns an object to the stack of the prefab it came from.
 * Each instance's source prefab is kept on its IPoolable component or, if it has none, in a static
 * map keyed by the instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarlaTo.Pooling
{
    public class GenericPooling
    {
        static Dictionary<GameObject, Stack<GameObject>> poolingDictionary = new Dictionary<GameObject, Stack<GameObject>>();
        static Dictionary<GameObject, GameObject> prefabDictionary = new Dictionary<GameObject, GameObject>();

        public static GameObject NewInstance(GameObject prefab)
        {
            GameObject obj = null;

            if (prefab)
            {
                // The stack is created lazily here. This also means PushInstance will find a stack
                // for every prefab recorded in prefabDictionary.
                if (!poolingDictionary.ContainsKey(prefab))
                {
                    poolingDictionary.Add(prefab, new Stack<GameObject>());
                }

                Stack<GameObject> objectStack = poolingDictionary[prefab];
                if (objectStack.Count > 0)
                {
                    // Objects destroyed while pooled test false under Unity's null check, so they
                    // are thrown away until a live one turns up or the stack is empty.
                    while (!obj && objectStack.Count > 0)
                    {
                        obj = objectStack.Pop();
                    }
                }

                if (!obj)
                {
                    GameObject newObj = GameObject.Instantiate(prefab.gameObject);

                    IPoolable poolable = newObj.GetComponent<IPoolable>();

                    if (poolable != null)
                    {
                        //if GameObject HaveComponent
                        poolable.Origin = prefab;
                    }
                    else
                    {
                        prefabDictionary.Add(newObj, prefab);
                    }

                    obj = newObj;
                }
            }

            return obj;
        }

        public static bool PushInstance(GameObject obj)
        {
            if (obj != null)
            {
                IPoolable poolable = obj.GetComponent<IPoolable>();

                if (poolable != null)
                {
                    Stack<GameObject> objStack = null;
                    // This returns false when the recorded origin never had a pool created by
                    // NewInstance.
                    if (poolingDictionary.TryGetValue(poolable.Origin, out objStack))
                    {
                        objStack.Push(obj);
                        return true;
                    }
                    return false;
                }
                else
                {
                    GameObject origin = null;
                    // Only instances that NewInstance created without an IPoolable are in this
                    // map, so any other object is refused.
                    if (prefabDictionary.TryGetValue(obj, out origin))
                    {
                        poolingDictionary[origin].Push(obj);
                        return true;
                    }

                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
