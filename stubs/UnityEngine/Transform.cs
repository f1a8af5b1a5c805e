// Stand-in for the Unity engine's transforms: parent and children, and positions where the world
// position is the parent's plus the local one. No rotation or scale maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        private List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        internal IReadOnlyList<Transform> Children => children;

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform is null ? value : value - parentTransform.position;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
            EngineLoop.Activated(gameObject);
        }

        internal void ResetHierarchy()
        {
            parentTransform = null;
            children = new List<Transform>();
        }

        /// <summary>
        /// Enumerates a copy of the children, so scripts may move or destroy them meanwhile.
        /// </summary>
        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        /// <summary>
        /// Always centred on the object's position, as with a centre pivot, whereas Unity also
        /// places the rect by the pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// Bottom left, top left, top right, bottom right.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 p = position;
            float w = sizeDelta.x / 2, h = sizeDelta.y / 2;
            corners[0] = new Vector3(p.x - w, p.y - h, p.z);
            corners[1] = new Vector3(p.x - w, p.y + h, p.z);
            corners[2] = new Vector3(p.x + w, p.y + h, p.z);
            corners[3] = new Vector3(p.x + w, p.y - h, p.z);
        }

        public bool Contains(Vector2 point)
        {
            Vector3 p = position;
            return System.Math.Abs(point.x - p.x) <= sizeDelta.x / 2 && System.Math.Abs(point.y - p.y) <= sizeDelta.y / 2;
        }

        /// <summary>
        /// Declared only on RectTransform here; in Unity it belongs to Transform, so plain
        /// transforms have it too.
        /// </summary>
        public void SetPositionAndRotation(Vector3 newPosition, Quaternion newRotation)
        {
            position = newPosition;
            rotation = newRotation;
        }
    }
}
