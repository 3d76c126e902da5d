/*
 * Empty base class that puts the GUI pack components under BSObjectBehaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BSGUIPack
{
    public class BSGUIPackBase : BSObjectBehaviour
    {
    }

}
