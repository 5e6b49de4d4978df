// Stand-in for Unity's engine and TextMeshPro: a tree of objects with components, and no rendering.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // A deep copy of the object, its components and its children, put under the parent.
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            // The copy keeps the original's name, while Unity appends "(Clone)".
            GameObject copy = original.Clone();
            copy.transform.SetParent(parent, worldPositionStays);
            return copy;
        }

        /// <summary>
        /// Only a GameObject is handled, and it is just taken out of its parent; a component passed
        /// here is left alone. Unity destroys either one.
        /// </summary>
        public static void Destroy(Object obj)
        {
            (obj as GameObject)?.transform.SetParent(null, false);
        }
    }

    // Made with a RectTransform as its first component.
    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // Unity gives a new GameObject a plain Transform, not a RectTransform.
            Attach(new RectTransform());
        }

        public Transform transform => (Transform)components[0];
        /// <summary>
        /// This is always true, whatever the object's state, while Unity reports whether the object
        /// is active.
        /// </summary>
        public bool activeInHierarchy => true;

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        // Calls the component's Awake, as Unity does.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            // Only Awake is run; Unity also calls OnEnable, and later Start and Update.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name);
            copy.components.Clear();
            foreach (Component component in components)
            {
                copy.Attach(component.Copy());
            }
            for (int child = 0; child < transform.childCount; child++)
            {
                transform.GetChild(child).gameObject.Clone().transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Copy()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private Transform parent;
        private List<Transform> children = new List<Transform>();
        public Vector3 localScale;
        public Quaternion localRotation;

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string childName)
        {
            // Only a direct child with exactly this name matches, while Unity also accepts a path
            // separated by slashes.
            return children.Find(child => child.name == childName);
        }

        /// <summary>
        /// worldPositionStays is ignored; Unity uses it to keep the world position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        // The copy has the same values but no place in the tree yet.
        internal override Component Copy()
        {
            Transform copy = (Transform)base.Copy();
            copy.parent = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Rect rect;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 pivot;
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }

    public struct Rect
    {
        public Vector2 size;
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }

    // Vector3 and Quaternion are only set, never computed with, so they hold nothing.
    public struct Vector3
    {
        /// <summary>
        /// These are all zeros here, while Unity's Vector3.one is (1, 1, 1) and Quaternion.identity
        /// is (0, 0, 0, 1).
        /// </summary>
        public static Vector3 one => default;
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public static class Mathf
    {
        public static float Clamp01(float value)
        {
            return value < 0f ? 0f : value > 1f ? 1f : value;
        }

        public static float LerpUnclamped(float a, float b, float t)
        {
            return a + (b - a) * t;
        }
    }

    public static class Time
    {
        // The stand-in's frames last a quarter of a second, so a bar fills in four frames.
        public static float deltaTime = 0.25f;
    }

    public enum KeyCode
    {
        None,
        F5,
        LeftShift,
        LeftControl,
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public bool raycastTarget = true;
        public TextWrappingModes textWrappingMode;
    }

    public enum TextAlignmentOptions
    {
        Left,
        TopRight,
    }

    public enum TextWrappingModes
    {
        Normal,
        NoWrap,
    }
}
