// Stand-in for UnityEngine: objects, components, MonoBehaviour.InvokeRepeating and the math types the plugin calls.
// There is no engine loop: repeated invokes run on timers, one at a time under MonoBehaviour.MainThread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private bool m_destroyed;

        public string name = "";

        // A missing or destroyed object is false, as in Unity.
        public static implicit operator bool(Object o) => o is not null && !o.m_destroyed;

        public static void Destroy(Object o)
        {
            if (!o) return;
            o.m_destroyed = true;
            if (o is GameObject go) go.m_components.ForEach(Destroy);
            else if (o is MonoBehaviour behaviour) behaviour.OnDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new();

        public GameObject(string name = "") => this.name = name;

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        // Runs the component's Awake as Unity does when it is added.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            m_components.Add(component);
            if (component is MonoBehaviour behaviour) behaviour.Call("Awake");
            return component;
        }
    }

    public class MonoBehaviour : Component
    {
        // The game's main thread: whatever runs game code from outside a timer takes this lock.
        public static readonly object MainThread = new();

        private readonly List<Timer> m_invokes = new();

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add(new Timer(_ =>
            {
                lock (MainThread)
                    if (this) Call(methodName);
            }, null, TimeSpan.FromSeconds(time), TimeSpan.FromSeconds(repeatRate)));
        }

        internal void OnDestroyed()
        {
            m_invokes.ForEach(t => t.Dispose());
            Call("OnDestroy");
        }

        internal void Call(string methodName)
        {
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                System.Console.WriteLine($"[Unity] {GetType().Name}.{methodName}: {e.InnerException}");
            }
        }
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 left => new(-1f, 0f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1E-05f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion(float x, float y, float z, float w)
    {
        public float x = x, y = y, z = z, w = w;

        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        // v + 2w(q x v) + 2q x (q x v)
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Cross(u, v) * 2f;
            return v + t * q.w + Cross(u, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public override string ToString() => FormattableString.Invariant($"({x:F5}, {y:F5}, {z:F5}, {w:F5})");
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
    }

    public static class Random
    {
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)System.Random.Shared.NextDouble() * (maxInclusive - minInclusive);
    }
}
