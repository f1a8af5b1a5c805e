// Stand-in for the Unity engine's UI (UnityEngine.UI): graphics hold what they show, buttons
// invoke their listeners when clicked while interactable, the raycaster finds the graphics under a
// point. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public bool resizeTextForBestFit { get; set; }

        public int resizeTextMaxSize { get; set; } = 40;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && enabled && gameObject.activeInHierarchy)
            {
                onClick.Invoke();
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) => this.text = text;

            public string text { get; set; }
        }

        public List<OptionData> options { get; } = new List<OptionData>();

        public int value { get; set; }

        public void ClearOptions() => options.Clear();

        /// <summary>
        /// Nothing is drawn, so there is nothing to refresh.
        /// </summary>
        public void RefreshShownValue() { }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    public class Slider : Selectable
    {
        public float value { get; set; }
    }

    public class Canvas : MonoBehaviour { }

    public class GraphicRaycaster : MonoBehaviour
    {
        /// <summary>
        /// Adds the active raycast-target graphics below this one whose rect holds the point,
        /// top-most (last drawn) first.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            IEnumerable<Graphic> hits = gameObject.GetComponentsInChildren<Graphic>()
                .Where(g => g.enabled && g.raycastTarget && ((RectTransform)g.transform).Contains(eventData.position));
            resultAppendList.AddRange(hits.Reverse().Select(g => new RaycastResult { gameObject = g.gameObject }));
        }
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }

        public TextAnchor childAlignment { get; set; }

        /// <summary>
        /// Places the active children side by side by their widths, centred on this object.
        /// </summary>
        internal void Arrange()
        {
            List<RectTransform> children = transform.Children.Where(c => c.gameObject.activeSelf).Cast<RectTransform>().ToList();
            float x = -(children.Sum(c => c.sizeDelta.x) + spacing * (children.Count - 1)) / 2;
            foreach (RectTransform child in children)
            {
                child.localPosition = new Vector3(x + child.sizeDelta.x / 2, 0, child.localPosition.z);
                x += child.sizeDelta.x + spacing;
            }
        }
    }
}
