// Stand-in for the TextMeshPro UI text package (TMPro): text that holds what it shows, and a
// dropdown.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : Selectable { }
}
