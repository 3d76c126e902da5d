/*
 * Extends SwitchableClothes for clothes worn by a character. It tints the materials of child mesh
 * renderers with the character's team colour and, when enabled, makes the active clothing piece
 * look wet. Start finds the character under the root transform when none is assigned and applies
 * its team. Update then copies the character's team into the Team property, whose setter recolours
 * only when the value changes during play.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Character clothes, similar to SwitchableClothes, but it handles Character's clothes, like team colors.
/// </summary>

[AddComponentMenu("GarlaTo/Clothes/Character Clothes")]
public class CharacterClothes : SwitchableClothes
{
	public BasicTrianga mainCharacter;
	public bool applyClothesWet = false;
	public bool setTeamColor = false;


	[SerializeField]
	private int oldTeam = -1;
	int Team {
		get { return oldTeam; }
		set {
			if (value != oldTeam) {
				if(Application.isPlaying)
                {
					if(setTeamColor && mainCharacter)
                    {
						// Includes inactive children, so hidden clothing variants are tinted too.
						// Reading materials gives per-renderer instances, so the tint leaves the
						// shared material assets unchanged.
						List<Renderer> allRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>(true));
						foreach(Renderer r in allRenderers)
                        {
							if(r.GetType() == typeof(MeshRenderer) || r.GetType() == typeof(SkinnedMeshRenderer))
                            {
								for(int i = 0; i < r.materials.Length; i++)
                                {
									// apply team color, active only.
									if(GameSettings.Instance && value >= 0)
                                    {
										// The team colour is brightened by adding 0.2 to every
										// channel, so (0.5, 0, 0, 1) becomes (0.7, 0.2, 0.2, 1.2).
										// A negative team leaves colours unchanged but is still
										// stored.
										r.materials[i].SetColor ("_Color", GameSettings.Instance.teamColor [value] + Color.white * 0.2f);
									}
								}
							}
						}
					}
					// assign value back to oldTeam
					oldTeam = value;
				}
			}
		}
	}

    override protected void Start() {
        base.Start();
		oldTeam = -1;
		if(!mainCharacter) {
			mainCharacter = transform.root.GetComponentInChildren<BasicTrianga>();
		}
		Team = mainCharacter.team;
	}

	Renderer currentRenderer = null;
    protected override void Update() {
		// if index changed, reset current renderer.
		if(IsChanged ()) {
			// The cached renderer belongs to the previous index, so it is dropped and picked again
			// below for the new one.
			currentRenderer = null;
		}
        base.Update();
		if(setTeamColor && mainCharacter) {
			Team = mainCharacter.team;
		}
		if(applyClothesWet) {
			if(Application.isPlaying && mainCharacter) {
				if(!currentRenderer) {
					// A negative index uses this object's own renderer instead of a list entry.
					if(index < 0) {
						currentRenderer = RendererComponent;
					} else {
						currentRenderer = listGraphicObjects[index].GetComponent<Renderer>();
					}
				}
				if(currentRenderer) {
					foreach(Material m in currentRenderer.materials) {
						if(applyClothesWet) {
							// Wetness is tripled and capped: at 0.1, gloss is 0.3 and metallic is
							// capped at 0.2, and from about 0.27 upward gloss stays at 0.8.
							m.SetFloat("_Glossiness", Mathf.Clamp(mainCharacter.getWet01() * 3f, 0, 0.8f));
							m.SetFloat("_Metallic", Mathf.Clamp(mainCharacter.getWet01() * 3f, 0, 0.2f));
						}
					}
				}
			}
		}
	}
}
