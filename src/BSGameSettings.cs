/*
 * Extends the base settings with post-processing and terrain options. The video group is swapped
 * for a subclass whose ApplySettings first runs the base quality setup, then toggles image effects
 * on the objects it finds and pushes distances to each active terrain's ScaleTrees. The audio and
 * gameplay properties just pass through to the base.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class BSGameSettings : GameSettings
{
	#region Graphics
	public override GameSettings.AudioSettings audioSettings
	{
		get
		{
			return base.audioSettings;
		}
		set
		{
			base.audioSettings = value;
		}
	}

	/// <summary>
	/// Serialized under its own field; the base field sw is still serialized, but the overridden
	/// property never reads it.
	/// </summary>
	[SerializeField]
	protected BSVideoSettings _videoSettings = new BSVideoSettings();
	public override GameSettings.VideoSettings videoSettings
	{
		get
		{
			return _videoSettings;
		}
		set
		{
			// Null is ignored, and any other value must be a BSVideoSettings or the cast throws,
			// which also applies to objects handed back by LoadData.
			if(value != null)
				_videoSettings = (BSVideoSettings)value;
		}
	}

	public override GameSettings.GameplaySettings gameplaySettings
	{
		get
		{
			return base.gameplaySettings;
		}
		set
		{
			base.gameplaySettings = value;
		}
	}
	#endregion

	[Serializable]
	public new class BSVideoSettings : GameSettings.VideoSettings
	{
		[CustomAttributes.FieldMetaData("Fast Approximate Antialias (FXAA)")]
		public bool fxaa = true;
		[CustomAttributes.FieldMetaData("Screen-space Ambient Occlusion (SSAO)")]
		public bool ssao = true;
		[CustomAttributes.FieldMetaData("Sun Shaft Effect")]
		public SunShaftsQuality sunShaft = SunShaftsQuality.Low;
		[CustomAttributes.FieldMetaData("Chromatic Aberration")]
		public bool chromatic = true;
		[CustomAttributes.FieldMetaData("Details Distance")]
		public TerrainDetailDistance terrainDetailsDistance = TerrainDetailDistance.Medium;
		[CustomAttributes.FieldMetaData("Tree Quality")]
		public TerrainTreeBillboardStart terrainTreeDistance = TerrainTreeBillboardStart.Medium;

		public override void ApplySettings()
		{
			base.ApplySettings();
			// FindObjectsOfType finds only active loaded objects, so effects that appear later get
			// their state only when the settings are applied again.
			MonoBehaviour[] effects = FindObjectsOfType<Antialiasing>();
			foreach (MonoBehaviour effect in effects)
			{
				effect.enabled = this.fxaa;
			}
			effects = FindObjectsOfType<UnityStandardAssets.CinematicEffects.AmbientOcclusion>();
			foreach (MonoBehaviour effect in effects)
			{
				effect.enabled = this.ssao;
			}
			effects = FindObjectsOfType<SunShafts>();
			foreach (MonoBehaviour effect in effects)
			{
				// None disables the effect; no switch case matches it, so the resolution stays as
				// it was and the depth texture stays on.
				effect.enabled = sunShaft != SunShaftsQuality.None;
				SunShafts sunShafts = (SunShafts)effect;
				bool useDepthTexture = true;
				switch (sunShaft)
				{
				case SunShaftsQuality.Low:
					sunShafts.resolution = SunShafts.SunShaftsResolution.Low;
					break;
				case SunShaftsQuality.Normal:
					sunShafts.resolution = SunShafts.SunShaftsResolution.Normal;
					break;
				case SunShaftsQuality.High:
					sunShafts.resolution = SunShafts.SunShaftsResolution.High;
					break;
				// Emulate renders at low resolution without the depth texture.
				case SunShaftsQuality.Emulate:
					sunShafts.resolution = SunShafts.SunShaftsResolution.Low;
					useDepthTexture = false;
					break;
				}
				sunShafts.useDepthTexture = useDepthTexture;
			}
			effects = FindObjectsOfType<VignetteAndChromaticAberration>();
			foreach (MonoBehaviour effect in effects)
			{
				effect.enabled = chromatic;
			}
			Terrain[] terrains = Terrain.activeTerrains;
			foreach (Terrain terrain in terrains)
			{
				ScaleTrees terrainScaler = terrain.GetComponent<ScaleTrees>();
				if (terrainScaler)
				{
					// The enum values are the distances themselves, e.g. Medium gives 300 for
					// details and 750 for tree billboards.
					terrainScaler.detailDistance = (int)terrainDetailsDistance;
					terrainScaler.treeBillBoardStart = (int)terrainTreeDistance;
				}
			}
		}

		#region enum
		/// <summary>
		/// Only None turns the effect off; the other values choose the resolution and depth-texture
		/// use.
		/// </summary>
		public enum SunShaftsQuality : int
		{
			None = 0,
			Emulate = 1,
			Low = 2,
			Normal = 3,
			High = 4,

		}
		public enum TerrainDetailDistance : int
		{
			Low = 200,
			Medium = 300,
			High = 500,
			Super = 700,
			Ultra = 1000
		}

		public enum TerrainTreeBillboardStart : int
		{
			Low = 300,
			Medium = 750,
			High = 1000,
			Super = 1500,
			Ultra = 2000
		}

		#endregion
	}

	/// <summary>
	/// *** AudioSetting of GarlaTo ***
	/// </summary>
	public new class BSAudioSettings : GameSettings.AudioSettings
	{
	}

	/// <summary>
	/// *** GameplaySettings of GarlaTo ***
	/// </summary>
	public new class BSGameplayFeature : GameSettings.GameplaySettings
	{
	}
}
