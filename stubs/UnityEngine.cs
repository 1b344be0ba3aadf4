// Stand-in for the Unity engine, which is not served here: a plain replacement with only the members
// the plug-in calls. Objects and components live in memory, IMGUI renders as text on the console, and
// the host fills Input (keys pressed this frame) and GUI.clicked (the control clicked this frame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Unlike Unity, children are not cloned, and each component is a shallow MemberwiseClone,
        /// so lists and other reference fields stay shared with the original.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.parent = parent;
            foreach (var component in original.components.Where(c => !(c is Transform)))
                copy.Attach((Component)component.MemberwiseClone());
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            return component;
        }

        // As the engine does, a component's Awake runs when it is added.
        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Call(component, "Awake");
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// A method that no component has is skipped silently here. Unity's SendMessage by default
        /// logs an error for a message with no receiver.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToList()) Call(component, methodName);
        }

        static void Call(Component component, string methodName)
        {
            var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : class
        {
            return GetComponent<T>() ?? transform.children.Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        /// <summary>
        /// Position and rotation are plain fields with no local space. Unlike Unity, setting a
        /// parent or moving one never moves its children.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class Texture2D : Object
    {
        readonly int width;
        readonly Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void Apply() { }
    }

    public enum FontStyle { Normal, Bold }
    public enum KeyCode { None, Insert, F1 }
    public enum CursorLockMode { None, Locked }

    public static class Input
    {
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Cursor
    {
        public static CursorLockMode lockState = CursorLockMode.None;
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), onNormal = new GUIStyleState();
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public int fontSize;
        public FontStyle fontStyle;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            onNormal = new GUIStyleState { background = other.onNormal.background, textColor = other.onNormal.textColor };
            padding = other.padding;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
        }
    }

    public class GUISkin
    {
        public GUIStyle window = new GUIStyle(), label = new GUIStyle(), toggle = new GUIStyle(), button = new GUIStyle();
    }

    public class GUILayoutOption
    {
        public readonly float height;
        public GUILayoutOption(float height) { this.height = height; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static GUISkin skin = new GUISkin();
        // The text of the control clicked this frame, or null.
        public static string clicked;

        internal static bool IsClicked(string text) => clicked != null && text.Trim() == clicked.Trim();

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            Console.WriteLine("== " + text + " ==");
            func(id);
            return clientRect;
        }

        /// <summary>
        /// Does nothing here, and Window hands back the rect it was given, so the window never
        /// moves. In Unity, dragging changes the returned rect.
        /// </summary>
        public static void DragWindow(Rect position) { }
    }

    public static class GUILayout
    {
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static void Label(string text, GUIStyle style) => Console.WriteLine(text);

        public static bool Toggle(bool value, string text, GUIStyle style)
        {
            if (GUI.IsClicked(text)) value = !value;
            Console.WriteLine((value ? "[x] " : "[ ] ") + text.Trim());
            return value;
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Console.WriteLine("[" + text + "]");
            return GUI.IsClicked(text);
        }

        public static GUILayoutOption Height(float height) => new GUILayoutOption(height);
    }
}
