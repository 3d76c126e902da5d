/*
 * Groups the switchable clothing pieces of one character and stores their chosen indices under
 * dataKey through GameSettingsManager. Choices are captured as a ClothesSetting, a table from each
 * piece's object name to its index. SaveSettings pushes that table as the entry's only object and
 * writes the file. LoadSettings reads the entry's first object back and assigns indices by name.
 * The component also runs in the editor, where the piece list is rebuilt from its children on
 * validation and loading is skipped.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ClothesCollections : MonoBehaviour
{
	public SwitchableClothes Top1;
	public SwitchableClothes Top2;
	public SwitchableClothes Bottom;
	public SwitchableClothes Socks;
	public SwitchableObject Shoes;
    public string dataKey = "";

    public List<SwitchableClothes> allClothes = new List<SwitchableClothes>();


    void Awake()
    {
		// A list already filled in the inspector is kept; only an empty list is gathered from the
		// children.
		if(allClothes.Count == 0)
        {
			allClothes.AddRange(GetComponentsInChildren<SwitchableClothes>());
        }
        // Any failure while loading is swallowed, which leaves the clothes as they were.
        try
        {
			if(Application.isPlaying) {
            	LoadSettings();
			}
        } catch(System.Exception)
        {
            
        }
    }

    public void LoadSettings()
    {
        GameSettingsManager.DataPack setting = GameSettingsManager.GetEntry(dataKey);
        if(setting != null)
        {
            // The as cast gives null when the first stored object is not a ClothesSetting.
            ApplyClothesSetting(setting.serializableObjects[0] as ClothesSetting);
        }
    }

    public void SaveSettings()
    {
        if(string.IsNullOrEmpty(dataKey))
        {
            Debug.LogError(name + ": cannot save data, no data key specified.", this);
            return;
        }
        GameSettingsManager.PushEntry(dataKey, new object[]
        {
            ToClothesSetting()
        });
        GameSettingsManager.SaveToFile();
    }


	void Start()
    {
		
	}

    public ClothesSetting ToClothesSetting()
    {
        return new ClothesSetting(allClothes.ToArray());
    }

	public void RandomClothes(bool commonIndex) {
		if(commonIndex) {
			// With a common index, one value from -1 up to the largest Count - 1 is drawn and
			// applied to every piece. For example, lists of 3 and 5 objects give maxIndex 4, and
			// Random.Range(-1, 5) picks from -1 to 4, since the int overload excludes its upper
			// bound.
			int minIndex = -1;
	        int maxIndex = -1;
	        
	        foreach (SwitchableClothes clothes in allClothes)
	        {
	            if (clothes && clothes.listGraphicObjects.Count - 1 >= maxIndex)
	            {
	                maxIndex = clothes.listGraphicObjects.Count - 1;
	            }
	        }
	        int randomIndex = Random.Range(minIndex, maxIndex + 1);
	        foreach (SwitchableClothes clothes in allClothes)
	        {
	            if (clothes)
	            {
	                clothes.index = randomIndex;
	            }
	        }
		} else {
			foreach (SwitchableClothes clothes in allClothes)
	        {
	            if (clothes)
	            {
	                // Otherwise each piece draws its own value, from -1 up to its last list index.
	                clothes.index = Random.Range(-1, clothes.listGraphicObjects.Count);
	            }
	        }
		}
    }


    public void ApplyClothesSetting(ClothesSetting other)
    {
        foreach(SwitchableClothes c in allClothes)
        {
            // A piece whose name is missing from the setting is logged and skipped, and the
            // remaining pieces are still applied.
            try
            {
                c.index = other.GetValue(c.name);
            } catch(System.Collections.Generic.KeyNotFoundException knfExc)
            {
                Debug.LogError(knfExc.ToString(), this);
            } catch (System.Exception exc)
            {
                Debug.LogError(exc.ToString(), this);
            }
        }
    }

    


    /// <summary>
    /// Rebuilds the list from the children whenever the inspector changes, which replaces any order
    /// set by hand.
    /// </summary>
    void OnValidate()
    {
        allClothes.Clear();
        allClothes.AddRange(GetComponentsInChildren<SwitchableClothes>());
    }

    [System.Serializable]
    public class ClothesSetting
    {
        /// <summary>
        /// Keyed by GameObject name, so pieces need distinct names: Dictionary.Add throws
        /// ArgumentException on a duplicate, both in the array constructor and in Add.
        /// </summary>
        Dictionary<string, int> clothesTable;
        
        public ClothesSetting()
        {
            clothesTable = new Dictionary<string, int>();
        }

        public ClothesSetting(SwitchableClothes[] clothesObjects)
        {
            clothesTable = new Dictionary<string, int>();
            foreach (SwitchableClothes cl in clothesObjects)
            {
                if (cl)
                {
                    clothesTable.Add(cl.name, cl.index);
                }
            }
        }

        public void Add(SwitchableClothes clothesObject)
        {
            if (clothesObject)
            {
                clothesTable.Add(clothesObject.name, clothesObject.index);
            }
        }

        public bool Remove(string name)
        {
            return clothesTable.Remove(name);
        }

        public int GetValue(string name)
        {
            // The indexer throws KeyNotFoundException for an unknown name, which
            // ApplyClothesSetting catches and logs.
            return clothesTable[name];
        }
    }
}
