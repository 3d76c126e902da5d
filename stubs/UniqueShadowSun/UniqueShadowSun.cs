// Stand-in for the UniqueShadow sample's UniqueShadowSun component (the sun a character's own shadow map follows): a plain component that GameSettings switches on and off; no shadow is rendered.
using UnityEngine;

public class UniqueShadowSun : MonoBehaviour
{
}
