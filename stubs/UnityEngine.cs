// Stand-in for the Unity engine: objects, components and one coroutine runner on simulated game time.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static T Instantiate<T>(T original, Transform parent) where T : Transform
        {
            T copy = (T)original.MemberwiseClone();
            // The copy keeps the original's name, where Unity adds (Clone), and only this
            // component is copied, not the object's other components or children.
            copy.gameObject = new GameObject { name = original.name, activeSelf = original.gameObject.activeSelf };
            copy.parent = parent;
            return copy;
        }

        /// <summary>
        /// Does nothing, whereas Unity destroys the object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) { }
    }

    public class GameObject : Object
    {
        public bool activeSelf { get; internal set; } = true;

        public void SetActive(bool value) => activeSelf = value;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = new GameObject();

        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Transform : Component
    {
        public Transform parent { get; internal set; }
    }

    public class RectTransform : Transform { }

    public class MonoBehaviour : Component { }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // Runs coroutines on game time: each resumes when its WaitForSeconds ends, as the game's clock advances.
    public static class Coroutines
    {
        private static readonly List<(float at, IEnumerator routine)> waiting = new();
        private static float time;

        public static void Start(IEnumerator routine)
        {
            if (routine.MoveNext())
                waiting.Add((time + ((WaitForSeconds)routine.Current).seconds, routine));
        }

        public static void Advance(float seconds)
        {
            float end = time + seconds;
            while (waiting.Count > 0)
            {
                int next = 0;
                for (int i = 1; i < waiting.Count; i++)
                    if (waiting[i].at < waiting[next].at) next = i;
                if (waiting[next].at > end) break;
                (time, IEnumerator routine) = waiting[next];
                waiting.RemoveAt(next);
                Start(routine);
            }
            time = end;
        }

        internal static void Reset()
        {
            waiting.Clear();
            time = 0;
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour { }
}
