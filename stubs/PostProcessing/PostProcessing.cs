// Stand-in for the parts of the post-processing package that the game calls (not the package):
// the behaviour holds its profile; nothing is rendered.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile
    {
        public MotionBlurModel motionBlur = new MotionBlurModel();
    }

    public class MotionBlurModel
    {
        public bool enabled;
    }

    public static class GraphicsUtils
    {
        public static void Destroy(Object obj) { Object.Destroy(obj); }
    }
}
