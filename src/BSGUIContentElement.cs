/*
 * Holds inspector-assigned references to one Image and one Text and exposes their sprite and
 * string, so callers such as the button accessors can set content without knowing the child
 * layout. Reads return null and writes do nothing when a reference is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class BSGUIContentElement : BSObjectBehaviour
{
    [SerializeField]
    private Image _image;
    public Image image
    {
        get
        {
            return _image;
        }
    }

    public Sprite imageSprite
    {
        get
        {
            if (image)
            {
                return image.sprite;
            }
            return null;
        }
        set
        {
            if (image)
            {
                image.sprite = value;
            }
        }
    }

    [SerializeField]
    private Text _textObject;
    public Text textObject
    {
        get
        {
            return _textObject;
        }
    }

    public string textObjectContent
    {
        get
        {
            if (textObject)
            {
                return textObject.text;
            }
            return null;
        }
        set
        {
            if (textObject)
            {
                textObject.text = value;
            }
        }
    }
}
