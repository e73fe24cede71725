// Stand-in for the UI package's Text (not the package): it holds its string; nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}
