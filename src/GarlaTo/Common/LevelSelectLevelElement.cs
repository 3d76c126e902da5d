/*
 * Provides a flag test for any enum value and a serializable description of a selectable level.
 * HasFlag compares the raw bits of two values of the same enum type. LevelInfo stores a level's
 * name, image, description and bundle path. Its constructors all lead to one main constructor,
 * which also resolves the scene from the name.
 */
using UnityEngine;

namespace GarlaTo.Common
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Checks whether the variable has the value of the flag applied.
        /// </summary>
        /// <param name="variable">Variable to check on.</param>
        /// <param name="value">Value to check.</param>
        /// <returns>True if the variable "contains" the flag.</returns>
        public static bool HasFlag(this System.Enum variable, System.Enum value)
        {
            // check if from the same type.
            if (variable.GetType() != value.GetType())
            {
                // Values of different enum types are rejected, because their bits would not stand
                // for the same flags.
                throw new System.ArgumentException("The checked flag is not from the same type as the checked variable.");
            }
            
            // Both values are widened to 64 bits so every underlying enum size fits. The test
            // passes only when all flag bits are set: variable 0110 with flag 0100 gives 0100,
            // which is true, and a flag of 0 always passes.
            ulong flagBits = System.Convert.ToUInt64(value);
            ulong variableBits = System.Convert.ToUInt64(variable);
            
            return (variableBits & flagBits) == flagBits;
        }
    }
    

	[System.Serializable]
	public class LevelInfo
    {
		public string name = "";
		public Sprite image;
		public bool isAvailable = true;
		[Tooltip ("Path to the bundle that this scene belongs to. Empty means this is an interal scene.")]
		public string bundlePath = "";
		[TextArea]
		public string description = "";
		public UnityEngine.SceneManagement.Scene scene;

		public LevelInfo() {
			
		}

		public LevelInfo(string name, Sprite image, string desc, string bundle) {
			this.name = name;
            // A name containing .unity in any letter case is treated as an asset path, and any
            // other name as a scene name. Both SceneManager lookups find only loaded scenes, so a
            // level that is not loaded gets an invalid Scene. The name must not be null.
            if(name.ToLower().Contains(".unity"))
            {
                scene = UnityEngine.SceneManagement.SceneManager.GetSceneByPath(name);
            } else
            {
                scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(name);
            }
			this.image = image;
			description = desc;
			bundlePath = bundle;
		}
		
		/// <summary>
		/// The shorter constructors default to no image, an empty description and an empty bundle
		/// path.
		/// </summary>
		public LevelInfo(string name, Sprite image, string desc) : this (name, image, desc, "") {
		}
		
		public LevelInfo(string name, Sprite image) : this (name, image, "", "") {
		}

		public LevelInfo(string name, string desc) : this (name, null, desc, "") {

		}

		public LevelInfo(string name, string desc, string bundle) : this (name, null, desc, bundle) {

		}

		public LevelInfo(string name) : this (name, null, "", "") {

		}
	}

}
