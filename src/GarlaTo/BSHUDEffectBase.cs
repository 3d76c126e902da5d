using UnityEngine;
using GarlaTo.HUD;

namespace GarlaTo {
    namespace HUD {
        /// <summary>
        /// Common base type for HUD effect components; it adds nothing itself.
        /// </summary>
        public class BSHUDEffectBase : BSObjectBehaviour
        {

        }

    } // namespace HUD
} // namespace GarlaTo
