// Stand-in for the Cinemachine package: src only imports the namespace (NetPlayerViewer) and calls nothing in it, so one empty camera-brain component is all that gives the namespace a type.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
    }
}
