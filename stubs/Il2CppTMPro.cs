// Stand-in for TextMeshPro's UI text.
namespace Il2CppTMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; }
    }
}
