/*
 * Asset holding a character's description, preview media, symbol and weapon list.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "GarlaTo Data/Character Data")]
public class CharacterData : ScriptableObject
{
	[TextArea]
	public string charDescription;
	public MovieTexture charPreview;
	public Texture2D symbol;
	public Texture previewSmall;
	public Texture2D previewLarge;
	public Weapon[] weaponList;
}
