/*
 * Holds a game's basic rule settings: its name, a team count held to 2 to 4 by Range in the Unity
 * Inspector, and a redeploy delay in seconds, each tagged with a display label.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using GarlaTo;
using GarlaTo.UI;

namespace GarlaTo.GameRule
{
	public class RuleParametersBase
    {
        [CustomAttributes.FieldMetaData("Game Name")]
        public string gameName = "New Game";
        [Range(2,4)]
        [CustomAttributes.FieldMetaData("Team count")]
        public int teamCount = 2;
        [CustomAttributes.FieldMetaData("Redeploy time (sec)")]
        public float respawnTime = 5;

        public RuleParametersBase() { }

        /// <summary>
        /// Puts back the default name when it is null or empty, so a blank name never survives;
        /// subclasses can override this to check their own fields.
        /// </summary>
        public virtual void Validate()
        {
            if(string.IsNullOrEmpty(gameName))
            {
                gameName = "New Game";
            }
        }
    }
}
