// Stand-in for Unity Standard Assets' image effects (Antialiasing, SunShafts, VignetteAndChromaticAberration), the Cinematic Effects AmbientOcclusion and the Water4 components: plain components holding the settings the scripts set; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Antialiasing : MonoBehaviour
    {
    }

    public class SunShafts : MonoBehaviour
    {
        public enum SunShaftsResolution
        {
            Low = 0,
            Normal = 1,
            High = 2,
        }

        public SunShaftsResolution resolution = SunShaftsResolution.Normal;
        public bool useDepthTexture = true;
    }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
    }
}

namespace UnityStandardAssets.CinematicEffects
{
    public class AmbientOcclusion : MonoBehaviour
    {
    }
}

namespace UnityStandardAssets.Water
{
    public class WaterBase : MonoBehaviour
    {
    }

    public class PlanarReflection : MonoBehaviour
    {
    }

    public class GerstnerDisplace : MonoBehaviour
    {
    }

    public class WaterTile : MonoBehaviour
    {
        public PlanarReflection reflection;
        public WaterBase waterBase;
    }
}
