// Stand-in for the Unity engine's event system (UnityEngine.EventSystems): a click at a screen
// point raycasts the canvases and calls OnPointerClick on the first handler from the hit object up
// through its parents.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
        /// <summary>
        /// A tap at a screen point, as the pointer would make it; false when nothing took it.
        /// </summary>
        public static bool Click(Vector2 point)
        {
            Input.mousePosition = new Vector3(point.x, point.y);
            var eventData = new PointerEventData(null) { position = point };
            var results = new List<RaycastResult>();
            foreach (GraphicRaycaster raycaster in EngineLoop.Hierarchy.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<GraphicRaycaster>()).Where(r => r != null))
            {
                raycaster.Raycast(eventData, results);
            }
            IPointerClickHandler handler = results.Count == 0 ? null : results[0].gameObject.GetComponentInParent<IPointerClickHandler>();
            handler?.OnPointerClick(eventData);
            return handler != null;
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        public int pointerId { get; set; }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
