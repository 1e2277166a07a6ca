// Stand-in for the Unity engine, which cannot be had here: only the members that the plug-in, the
// game's stand-ins and the example call. As the engine does, AddComponent calls a component's Awake
// and Destroy calls its OnDestroy; objects have no children, no rendering and no frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Mathf
    {
        public static int Max(int a, int b) { return a > b ? a : b; }

        public static float Max(float a, float b) { return a > b ? a : b; }

        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        /// <summary>
        /// Gives values from 0 up to but not including 1, while Unity's Random.value can also
        /// return 1.
        /// </summary>
        public static float value { get { return (float)s_random.NextDouble(); } }

        public static void InitState(int seed) { s_random = new System.Random(seed); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion();
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class Object
    {
        // The scene: every object that lives and is not destroyed.
        private static readonly List<Object> s_live = new List<Object>();

        public string name;

        public Object() { s_live.Add(this); }

        public static T[] FindObjectsOfType<T>() where T : Object { return s_live.OfType<T>().ToArray(); }

        /// <summary>
        /// Copies each component shallowly and calls no Awake on the copies, unlike Unity, which
        /// calls Awake on the components of an active instantiated object.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            foreach (Component part in original.m_components)
            {
                Component clone = (Component)part.MemberwiseClone();
                clone.gameObject = copy;
                copy.m_components.Add(clone);
                s_live.Add(clone);
            }
            return copy;
        }

        /// <summary>
        /// Removes the object at once, unlike Unity, which destroys it after the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            s_live.Remove(obj);
            if (obj is GameObject gameObject)
            {
                foreach (Component part in gameObject.m_components.ToArray())
                {
                    Destroy(part);
                }
                return;
            }
            Component component = (Component)obj;
            component.gameObject.m_components.Remove(component);
            Send(component, "OnDestroy");
        }

        internal static void Send(Component component, string message)
        {
            MethodInfo method = component.GetType().GetMethod(
                message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                method.Invoke(component, null);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;

        public readonly Transform transform = new Transform();

        public GameObject(string name) { this.name = name; }

        public void SetActive(bool value) { m_active = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            m_components.Add(component);
            Send(component, "Awake");
            return component;
        }

        // Without children these are the object's own components.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return includeInactive || m_active ? m_components.OfType<T>().ToArray() : new T[0];
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}
