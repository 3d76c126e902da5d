/*
 * Each ModdingDirective adds itself to a static list in Awake. The static lookups (Find,
 * allDirective, GetDirectiveOfType) prune destroyed entries from that list, then return array
 * copies. A directive holds a mod type, scenes, assembly names, assets, and per-character
 * replacement objects, animators and clothing lists. The modBundle setter keeps the bundle's
 * directive back-reference pointing here.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GarlaTo.Common;

namespace GarlaTo.Modding
{
	public sealed class ModdingDirective : MonoBehaviour	{
		#region static stuff
		public const string sceneModDirectiveName = "[Directive]ModDirectiveScene";
		public const string modDirectiveObjectName = "modDirective";
		/// <summary>
		/// Reads allDirective, so destroyed directives are pruned before the match runs; returns
		/// null when nothing matches.
		/// </summary>
		public static ModdingDirective Find(Predicate<ModdingDirective> match) { return Array.Find(allDirective, match); }
		/// <summary>
		/// Every directive that has woken up; destroyed ones stay here until a lookup prunes
		/// them.
		/// </summary>
		private static List<ModdingDirective> allModDirective = new List<ModdingDirective>();
        public static ModdingDirective[] allDirective
        {
            get
            {
                // !item uses Unity's overloaded bool conversion, so both null and destroyed
                // directives are removed.
                allModDirective.RemoveAll((item) => !item);
                return allModDirective.ToArray();
            }
        }
        public static ModdingDirective[] GetDirectiveOfType(ModType modType)
        {
            allModDirective.RemoveAll((item) => !item);
            return allModDirective.FindAll((item) => 
            item.modType==modType
            ).ToArray();
        }
        #endregion
        public ModType modType; //NOTE: Do not forget load previous state first when set it.
		public LevelInfo[] scenes = new LevelInfo[0]{ };
		public string[] assemblies = new string[0] { };	//NOTE: This is used for mapping Assembly from .dll
		public UnityEngine.Object[] assets;
		#region DO Mapping Character's Data
		public GameObject Temiko_Replacement;
		public GameObject Trianga_Replacement;
		public GameObject Quadra_Replacement;
		public GameObject Pentaga_Replacement;
		public RuntimeAnimatorController Temiko_Animator;
		public RuntimeAnimatorController Trianga_Animator;
		public RuntimeAnimatorController Quadra_Animator;
		public RuntimeAnimatorController Pentaga_Animator;
		public List<GameObject> Temiko_Clothing = new List<GameObject>();
		public List<GameObject> Trianga_Clothing = new List<GameObject>();
		public List<GameObject> Quadra_Clothing = new List<GameObject>();
		public List<GameObject> Pentaga_Clothing = new List<GameObject>();
		public List<GameObject> NewCharacter = new List<GameObject>();
		#endregion
		private ModBundle _modBundle;
		public ModBundle modBundle
        {
            get
            {
				return _modBundle;
            }
			set
            {
				_modBundle = value;
				// Assigning null clears only this side; the previous bundle keeps its directive
				// reference.
				if(_modBundle != null && _modBundle.directive != this)
					_modBundle.directive = this;
            }
        }

		// Use this for initialization
		void Awake () {
			// Inactive GameObjects never get Awake, so their directives are missing from every
			// lookup.
			allModDirective.Add (this);
		}
	}
}
