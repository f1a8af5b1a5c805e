// Stand-in for the TextMeshPro UI text package (TMPro): text that holds what it shows.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
    }
}
