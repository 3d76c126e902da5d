using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static key-value settings store, loaded lazily from one file and written back only when
/// SaveToFile is called.
/// </summary>
public class GameSettingsManager
{
    [Serializable]
    private class DataOutput
    {
        /// <summary>
        /// Whether this dictionary persists depends on the serializer behind SaveAndLoad.
        /// </summary>
        public Dictionary<string, DataPack> dictionary;

        public DataOutput(Dictionary<string, DataPack> input)
        {
            dictionary = input;
        }
    }

    /// <summary>
    /// A class to wrap up all the data to be stored on pc
    /// </summary>
    [Serializable]
    public class DataPack
    {
        public List<System.Object> serializableObjects = new List<System.Object>();

        public DataPack(params System.Object[] values)
        {
            // Replaces the initialiser's list; with no arguments it starts empty.
            serializableObjects = new List<System.Object>(values);
        }
    }

    public static string savePath = "Project Splash.psc";
    static Dictionary<string, DataPack> allObjectSettings = null;


    /// <summary>
    /// Save all settings back to drive
    /// </summary>
    public static void SaveToFile()
    {
        if (allObjectSettings == null)
        {
            Refresh();
        }
        try
        {
            // Writes what is in memory, the saved entries read first if nothing was loaded yet.
            new SaveAndLoad<DataOutput>() { savePath = savePath }.Save(new DataOutput(allObjectSettings));
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Load all settings from the hard drive to memmory
    /// </summary>
    public static void Refresh()
    {
        try
        {
            // Any failure, including a missing file, falls back to an empty store instead of
            // propagating; so does a file saved with no store.
            allObjectSettings = new SaveAndLoad<DataOutput>() { savePath = savePath }.Load().dictionary ?? new Dictionary<string, DataPack>();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            allObjectSettings = new Dictionary<string, DataPack>();
        }
    }


    /// <summary>
    /// Put a new key-pack to Dictionary. Create new key if it does not exist.
    /// </summary>
    /// <param name="key">The key used to identify the entry to be changed</param>
    /// <param name="value">The pack with all the data</param>
    public static void PushEntry(string key, DataPack value)
    {
        if (allObjectSettings == null)
        {
            Refresh();
        }
        // The add-then-assign sequence behaves like a single indexer set.
        if (!allObjectSettings.ContainsKey(key))
        {
            allObjectSettings.Add(key, null);
        }

        // A null pack may be stored; the key then exists but GetEntry returns null.
        allObjectSettings[key] = value;
    }


    /// <summary>
    /// Put a new key-objects to Dictionary. Create new key if it does not exist.
    /// </summary>
    /// <param name="key">The key used to identify the entry to be changed</param>
    /// <param name="values">All the data to push into the key entry</param>
    public static void PushEntry(string key, bool overrideValue, params System.Object[] values)
    {
        if (allObjectSettings == null)
        {
            Refresh();
        }

        DataPack dataPack = null;
        // With override, or for a new key, the entry starts fresh; otherwise the values are
        // appended to the existing pack.
        if (!allObjectSettings.ContainsKey(key) || overrideValue)
        {
            dataPack = new DataPack();
        }
        else
        {
            dataPack = allObjectSettings[key];
        }

        if (dataPack == null)
        {
            dataPack = new DataPack();
        }

        dataPack.serializableObjects.AddRange(values);
        PushEntry(key, dataPack);
    }

    /// <summary>
    /// Put a new key-objects to Dictionary. Create new key if it does not exist. By default it will override the data in the same entry\key.
    /// </summary>
    /// <param name="key">The key used to identify the entry to be changed</param>
    /// <param name="values">All the data to push into the key entry</param>
    public static void PushEntry(string key, params System.Object[] values)
    {
        // This overload always overrides, replacing earlier data under the key.
        PushEntry(key, true, values);
    }

    public static bool ContainKeys(string key)
    {
        if (allObjectSettings == null)
        {
            Refresh();
        }
        return allObjectSettings.ContainsKey(key);
    }

    /// <summary>
    /// Return the entry pack identified by the key
    /// </summary>
    /// <returns>Returns as null if that key does not exist</returns>
    public static DataPack GetEntry(string key)
    {
        if (allObjectSettings == null)
        {
            Refresh();
        }

        try
        {
            DataPack result = null;
            allObjectSettings.TryGetValue(key, out result);
            return result;
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
        return null;
    }

    /// <summary>
    /// Return the corresponding objects in an array
    /// </summary>
    /// <returns>Returns as null if that key does not exist</returns>
    public static System.Object[] GetEntryObject(string key)
    {
        if (allObjectSettings == null)
        {
            Refresh();
        }

        try
        {
            DataPack result = null;
            allObjectSettings.TryGetValue(key, out result);
            if (result != null)
            {
                // Returns a copy, so changes to the array do not affect the stored pack.
                return result.serializableObjects.ToArray();
            }
            return null;
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
        return null;
    }
}
