/*
 * A component with no behaviour of its own beyond BSObjectBehaviour.
 */
namespace Utilities.AnimatorOptimizer
{
    using GarlaTo;
    public class AnimOptimizerSkinnedMesh : BSObjectBehaviour
    {
        public AnimOptimizerSkinnedMesh() : base()
        {

        }
    }
}
