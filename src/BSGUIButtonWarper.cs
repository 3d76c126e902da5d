/*
 * Extends the UI Button with shortcut access to one sprite and one text label shown on it. Each
 * accessor first looks for a BSGUIContentElement on the same object. When one exists, it reads or
 * writes through that element's serialized image and text. Only when there is no such element does
 * the button fall back to the first Image or Text that Utils.GetComponentsInChildren returns for
 * its own object. Found components are kept in the protected fields, so the lookup runs again only
 * while a field is null or its object destroyed.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class BSGUIButtonWarper : Button
{
	/// <summary>
	/// Cache for the fallback search; it stays unused while a BSGUIContentElement is present,
	/// because the getter returns that element's image first.
	/// </summary>
	protected Image contentImage;
	protected Text textObject;
	protected BSGUIContentElement buttonContent;

    public Sprite contentSprite
    {
        get
        {
            if (ButtonContent)
            {
                return ButtonContent.imageSprite;
            }
            if (ContentImage)
            {
                return ContentImage.sprite;
            }
            return null;
        }
        set
        {
            // Writes are dropped without effect when neither a content element nor an image is
            // found; reading in that state gives null.
            if (ButtonContent)
            {
                ButtonContent.imageSprite = value;
            } 
            else if (ContentImage)
            {
                ContentImage.sprite = value;
            }
        }
    }

	public Image ContentImage
    {
		get
        {
            if (ButtonContent)
            {
                return ButtonContent.image;
            }
			if(contentImage == null)
            {
                if (ButtonContent)
                {
                    contentImage = ButtonContent.image;
                }
                if (!contentImage)
                {
                    var images = Utils.GetComponentsInChildren<Image>(gameObject);
                    if (images.Length > 0)
                    {
                        contentImage = images[0];
                    }
                }
			}
			return contentImage;
		}
	}

    public string text
    {
        get
        {
            if (ButtonContent)
            {
                return ButtonContent.textObjectContent;
            }
            if (TextObject)
            {
                return TextObject.text;
            }
            // Gives an empty string rather than null when no label is found, although the content
            // element path can still return null when its text reference is unassigned.
            return string.Empty;
        }
        set
        {
            if (ButtonContent)
            {
                ButtonContent.textObjectContent = value;
            }
            else if (TextObject)
            {
                TextObject.text = value;
            }
        }
    }

	public Text TextObject
    {
		get 
        {
            if (ButtonContent)
            {
                return ButtonContent.textObject;
            }
			if(textObject == null)
            {
                if (ButtonContent)
                {
                    textObject = ButtonContent.textObject;
                }
                if(!textObject)
                {
                    var texts = Utils.GetComponentsInChildren<Text>(gameObject);
                    if (texts.Length > 0)
                    {
                        textObject = texts[0];
                    }
                }
			}
			return textObject;
		}
	}

    public BSGUIContentElement ButtonContent
    {
        get
        {
            // Unity's overloaded bool test makes a destroyed cached element count as missing, so
            // GetComponent is queried again; when no element exists the query repeats on every
            // access.
            if(!buttonContent)
            {
                buttonContent = GetComponent<BSGUIContentElement>();
            }
            return buttonContent;
        }
    }
}
