using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Morph controller.
/// </summary>
public class MorphController : MonoBehaviour {
	/// <summary>
	/// Facial expression.
	/// </summary>
	[System.Serializable]
	public class FacialExpression
	{
		public MorphMaster morphMaster;
		public MorphTarget morphTarget;

		public string name = string.Empty;

		public FacialExpression (string name, MorphTarget morph){
			this.name = name;
			if (morph != null) {
				morphTarget = morph;
			}
		}
		public FacialExpression (string name){
			this.name = name;
		}
		public override string ToString ()
		{
			return name;
		}
		/// <summary>
		/// Finds the morph.
		/// </summary>
		/// <returns>The morph.</returns>
		private int FindMorph (){
			// Gives the index of the first morph whose name matches exactly, or -1. morphMaster
			// must be set.
			return morphMaster.morphs.FindIndex (item => item.morphName.Equals (name));
		}
		/// <summary>
		/// Updates the state.
		/// </summary>
		public void UpdateState (){
			morphMaster.ApplyMorphs ();
		}
		/// <summary>
		/// Updates the state.
		/// </summary>
		/// <param name="percent">Percent.</param>
		public void UpdateState (float percent){
			// The value is clamped to the target's range, and ApplyMorphs runs only if the stored
			// percent actually changed. With a range of 0 to 1, going from 0.8 to 1.3 stores 1 and
			// applies; a later 1.5 still stores 1, so nothing is applied.
			float preValue = morphTarget.percent;
			morphTarget.percent = Mathf.Clamp (percent, morphTarget.min, morphTarget.max);
			if (preValue != morphTarget.percent) {
				UpdateState ();
			}
		}
	}

	/// <summary>
	/// if set to <c>true</c> update when off screen.
	/// </summary>
	public bool updateWhenOffScreen;

	/// <summary>
	/// The eye lips morph.
	/// </summary>
	public MorphMaster eyeLipsMorph;

	/// <summary>
	/// The eye brown morph.
	/// </summary>
	public MorphMaster eyeBrownMorph;

	/// <summary>
	/// The mouth morph.
	/// </summary>
	public MorphMaster mouthMorph;

	/// <summary>
	/// The lower teeth morph.
	/// </summary>
	public MorphMaster lowerTeethMorph;

	/// <summary>
	/// The tongue morph.
	/// </summary>
	public MorphMaster tongueMorph;

	/// <summary>
	/// The list expression.
	/// </summary>
	public List<FacialExpression> listExpression = new List<FacialExpression> ();

	/// <summary>
	/// The facial driver.
	/// </summary>
	private FacialDriver facialDriver = null;

	public FacialDriver GetFacialDriver (){
		// A found driver is cached. A null result is looked up again on every call.
		if (!facialDriver) {
			facialDriver = FacialDriver.GetAssociateDriver (this);
		}
		return facialDriver;
	}

	/// <summary>
	/// The expression.
	/// </summary>
	private int expression;

	/// <summary>
	/// Finds the morph target.
	/// </summary>
	/// <returns>The morph target.</returns>
	/// <param name="morph">Morph.</param>
	private FacialExpression[] FindMorphTarget (MorphMaster morph){
		List<FacialExpression> list = new List<FacialExpression>();
		// Builds one expression per morph, named after the morph and sharing its target.
		for (int i = 0; i < morph.morphs.Count; i++)
		{
			FacialExpression exp = new FacialExpression (morph.morphs[i].morphName);
			exp.morphMaster = morph;
			exp.morphTarget = morph.morphs [i];
				
			list.Add(exp);
		}
		return list.ToArray();
	}

	/// <summary>
	/// Gets all morph.
	/// </summary>
	public void GetAllMorph (){
		if (listExpression == null) {
			listExpression = new List<FacialExpression> ();
		} 
		var list = new List<FacialExpression>();

		// The order of the masters sets the list order. When a name appears under several masters,
		// name lookups return the entry from the earliest one.
		if (eyeLipsMorph) {
			list.AddRange (FindMorphTarget (eyeLipsMorph));
		}

		if (eyeBrownMorph) {
			list.AddRange (FindMorphTarget (eyeBrownMorph));
		}

		if (lowerTeethMorph) {
			list.AddRange(FindMorphTarget (lowerTeethMorph));
		}

		if (mouthMorph) {
			list.AddRange(FindMorphTarget (mouthMorph));
		}

		if (tongueMorph) {
			list.AddRange (FindMorphTarget (tongueMorph));
		}

		FacialExpression[] arrayExp = list.ToArray ();
		list = new List<FacialExpression> ();
		// Drops entries whose target and master both match an earlier entry. This happens when one
		// master is assigned to two slots.
		for (int i = 0; i < arrayExp.Length; i++) {
			bool contain = false;
			for (int k = 0; k < list.Count; k++) {
				if (arrayExp[i].morphTarget == list[k].morphTarget 
					&& arrayExp[i].morphMaster == list[k].morphMaster) {
					contain = true;
					break;
				}
			}
			if (!contain) {
				list.Add (arrayExp [i]);
			}
		}
		// The existing list is kept whenever the new one has the same count, even if its entries
		// differ.
		if (list.Count != listExpression.Count) {
			listExpression = list;
		}
	}

	/// <summary>
	/// Gets the expression by name.
	/// </summary>
	/// <returns>The expression by name.</returns>
	/// <param name="exName">Ex name.</param>
	public FacialExpression GetExpressionByNameI (string exName){
		for (int i = 0; i < listExpression.Count; i++) {
			// This comparison ignores case, lowering both names with the current culture.
			if (listExpression [i].name.ToLower ().Equals (exName.ToLower ())) {
				return listExpression [i];
			}
		}
		return null;
	}

	/// <summary>
	/// Gets the expression by name.
	/// </summary>
	/// <returns>The expression by name.</returns>
	/// <param name="exName">Ex name.</param>
	public FacialExpression GetExpressionByName (string exName){
		// This lookup is exact and case-sensitive, and it is the one FacialDriver uses.
		return listExpression.Find (item => item.name.Equals (exName));
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start () {
		// Clearing the list first makes the count check in GetAllMorph accept the rebuilt list
		// whenever any morphs were found.
		listExpression = new List<FacialExpression> ();

		GetAllMorph ();
		GetFacialDriver ();
	}

	/// <summary>
	/// Find the expression by name.
	/// </summary>
	/// <returns>The expression by name.</returns>
	/// <param name="name">Name.</param>
	private FacialExpression FindExpressionByName (string name){
		foreach (var item in listExpression) {
			if (item.name.Equals (name)) {
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Find the expression by name ignore case.
	/// </summary>
	/// <returns>The expression by name i.</returns>
	/// <param name="name">Name.</param>
	private FacialExpression FindExpressionByNameI (string name){
		// A null or empty name returns null without scanning.
		if (!string.IsNullOrEmpty(name)) {
			foreach (var item in listExpression) {
				if (item.name.ToLower ().Equals (name.ToLower ())) {
					return item;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update () {

		if (eyeLipsMorph) {
			// The flag is copied to each master every frame, so changing it here takes effect on
			// the next Update.
			eyeLipsMorph.updateWhenOffScreen = updateWhenOffScreen;
		}
		if (eyeBrownMorph) {
			eyeBrownMorph.updateWhenOffScreen = updateWhenOffScreen;
		}
		if (lowerTeethMorph) {
			lowerTeethMorph.updateWhenOffScreen = updateWhenOffScreen;
		}
		if (mouthMorph) {
			mouthMorph.updateWhenOffScreen = updateWhenOffScreen;
		}
		if (tongueMorph) {
			tongueMorph.updateWhenOffScreen = updateWhenOffScreen;
		}

		// The driver stays enabled unless facial expression quality is Off. Disabling it runs its
		// OnDisable, which resets the face to zero. Nothing happens until the driver has been
		// cached.
		if (GameSettings.Instance && facialDriver) {
			bool state = !(GameSettings.Instance.gameplaySettings.facialExpression == GameSettings.GameplaySettings.MorphAnimationQuality.Off);
			if (facialDriver.enabled != state) {
				facialDriver.enabled = state;
			}
		}
	}
}
