/*
 * Drives a clothes selection screen. One camera moves to the preset view of the chosen character,
 * and five buttons cycle that character's tops, bottom, socks and shoes. Awake records the
 * camera's starting pose and loads each character's saved clothes, and Start labels each character
 * button with its collection's name. OnClothesClick sets currentCollection, which Update uses to
 * enable only the buttons whose slot the collection has, and each cycle click saves the collection
 * at once. Going back or resetting the camera restores the recorded pose and clears the selection.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ClothesRoom : MonoBehaviour 
{
	public Camera affectedCamera;
	public List<CharacterCloth> allClothesCollections = new List<CharacterCloth>();
    [System.Serializable]
    public class CharacterCloth
    {
        public ClothesCollections clothesCollection;
        public Button button;
        public Camera renderCamera;
    }


    public Button Top1;
    public Button Top2;
	public Button Bottom;
	public Button Socks;
	public Button Shoes;
	
	/// <summary>
	/// Captured in Awake, before any click can move the camera.
	/// </summary>
	private Vector3 startPosition;
	private Quaternion startRotation;
	private ClothesCollections currentCollection;

	public void OnClothesClick(ClothesCollections targetCloth)
    {
        try
        {
            // An unknown collection makes Find return null, and so does a missing render camera
            // reference; the null dereference is caught and handled as a go-back click.
            CharacterCloth cc = allClothesCollections.Find(item => item.clothesCollection == targetCloth);
            affectedCamera.transform.position = cc.renderCamera.transform.position;
            affectedCamera.transform.rotation = cc.renderCamera.transform.rotation;
            currentCollection = cc.clothesCollection;
        }
        catch (System.NullReferenceException)
        {
            OnGoBackClick();
        }
    }

    public void OnTop1Click()
    {
        if (currentCollection)
        {
            // Cycles through -1 and then each list index before wrapping, so with 3 objects the
            // sequence is -1, 0, 1, 2, -1.
            int index = currentCollection.Top1.index;
            index++;
            if (index >= currentCollection.Top1.listGraphicObjects.Count)
            {
                index = -1;
            }
            currentCollection.Top1.index = index;
        }
        // Each click is saved at once under the collection's data key.
        currentCollection.SaveSettings();
    }

    public void OnTop2Click()
    {
        if (currentCollection)
        {
            int index = currentCollection.Top2.index;
            index++;
            if (index >= currentCollection.Top2.listGraphicObjects.Count)
            {
                index = -1;
            }
            currentCollection.Top2.index = index;
        }
        currentCollection.SaveSettings();
    }

	public void OnBottomClick()
    {
		if(currentCollection)
        {
			int index = currentCollection.Bottom.index;
			index ++;
			if(index>=currentCollection.Bottom.listGraphicObjects.Count)
            {
				index = -1;
			}
			currentCollection.Bottom.index = index;
		}
        currentCollection.SaveSettings();
    }

	public void OnShoesClick(){
		if(currentCollection){
			int index = currentCollection.Shoes.index;
			index ++;
			if(index>=currentCollection.Shoes.listGraphicObjects.Count){
				index = -1;
			}
			currentCollection.Shoes.index = index;
		}
        currentCollection.SaveSettings();
    }

	public void OnSocksClick(){
		if(currentCollection){
			int index = currentCollection.Socks.index;
			index ++;
			if(index>=currentCollection.Socks.listGraphicObjects.Count){
				index = -1;
			}
			currentCollection.Socks.index = index;
		}
        currentCollection.SaveSettings();
    }

	public void OnGoBackClick(){
		affectedCamera.transform.position = startPosition;
		affectedCamera.transform.rotation = startRotation;
		currentCollection = null;
		// Unlike OnResetCameraClick, this also calls SceneLoader.LoadNextLevel with an empty
		// string.
		SceneLoader.LoadNextLevel("");
	}
	
	
	public void OnResetCameraClick(){
		affectedCamera.transform.position = startPosition;
		affectedCamera.transform.rotation = startRotation;
		currentCollection = null;
	}

	void Awake(){
		startPosition = affectedCamera.transform.position;
		startRotation = affectedCamera.transform.rotation;
        foreach(CharacterCloth characterCloth in allClothesCollections)
        {
            // Loading in Awake gives each character its saved clothes before the first frame is
            // drawn.
            characterCloth.clothesCollection.LoadSettings();
        }
	}

	// Use this for initialization
	void Start () {
        foreach (CharacterCloth characterCloth in allClothesCollections)
        {
            characterCloth.button.GetComponentInChildren<Text>().text = characterCloth.clothesCollection.name;
        }
    }
	
	// Update is called once per frame
	void Update () {
		if(currentCollection)
        {
			// Unity's null check treats unassigned or destroyed slots as null, so their buttons
			// are disabled.
			Top1.interactable = currentCollection.Top1 == null ? false : true;
			Top2.interactable = currentCollection.Top2 == null ? false : true;
			Bottom.interactable = currentCollection.Bottom == null ? false : true;
			Socks.interactable = currentCollection.Socks == null ? false : true;
			Shoes.interactable = currentCollection.Shoes == null ? false : true;
		} 
		else 
		{
			// With nothing selected, every cycle button is disabled.
			Top1.interactable = false;
			Top2.interactable = false;
			Bottom.interactable = false;
			Socks.interactable = false;
			Shoes.interactable = false;
		}
    }
}
