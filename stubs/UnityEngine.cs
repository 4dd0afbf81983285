// Stand-in for the Unity engine, which can't be had here: only the members that the game's
// scripts call, plus Engine, the loop that play/ uses to load scenes and run frames. No rendering;
// 2D only: turns are about z, colliders are axis-aligned boxes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly List<GameObject> Objects = new();
        public static readonly Dictionary<string, Action> Scenes = new();
        public static string Scene;

        internal static readonly HashSet<Object> Doomed = new();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine, float until)> Routines = new();
        internal static HashSet<(Collider2D, Collider2D)> touching = new();

        // One frame: Start, bodies move, contact messages, Update, due coroutines, then Destroy.
        public static void Step(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started).ToList())
            {
                b.started = true;
                Send(b, "Start");
            }

            foreach (Rigidbody2D body in Active().Select(o => o.GetComponent<Rigidbody2D>()).Where(r => r != null))
            {
                body.transform.position += (Vector3)body.velocity * Time.deltaTime;
            }

            Contacts();
            foreach (MonoBehaviour b in Behaviours().ToList())
            {
                Send(b, "Update");
            }

            foreach (var r in Routines.ToList())
            {
                if (Time.time < r.until) continue;
                Routines.Remove(r);
                Resume(r.owner, r.routine);
            }

            // Only destroyed GameObjects are removed. A Component passed to Destroy stays in
            // place, unlike Unity, which removes it from its object.
            foreach (GameObject o in Doomed.OfType<GameObject>())
            {
                Objects.Remove(o);
                Routines.RemoveAll(r => r.owner.gameObject == o);
            }

            Doomed.Clear();
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                float wait = (routine.Current as WaitForSeconds)?.seconds ?? 0;
                Routines.Add((owner, routine, Time.time + wait));
            }
        }

        internal static object Send(Component c, string message, object argument = null)
        {
            MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m?.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { argument });
        }

        private static IEnumerable<GameObject> Active() => Objects.Where(o => o.activeInHierarchy).ToList();

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            Active().SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled);

        private static void Contacts()
        {
            List<BoxCollider2D> boxes = Active().Select(o => o.GetComponent<BoxCollider2D>()).Where(c => c != null && c.enabled).ToList();
            HashSet<(Collider2D, Collider2D)> now = new();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider2D a = boxes[i], b = boxes[j];
                    if (a.GetComponent<Rigidbody2D>() == null && b.GetComponent<Rigidbody2D>() == null) continue;
                    Vector3 d = a.transform.position - b.transform.position;
                    if (Mathf.Abs(d.x) >= (a.size.x + b.size.x) / 2 || Mathf.Abs(d.y) >= (a.size.y + b.size.y) / 2) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    // Only enter messages are sent. Solid boxes neither stop nor push bodies
                    // apart, and no stay or exit messages come, unlike Unity's physics.
                    bool trigger = a.isTrigger || b.isTrigger;
                    foreach ((Collider2D self, Collider2D other) in new[] { (a, b), (b, a) })
                    {
                        foreach (MonoBehaviour m in self.gameObject.components.OfType<MonoBehaviour>())
                        {
                            if (trigger) Send(m, "OnTriggerEnter2D", other);
                            else Send(m, "OnCollisionEnter2D", new Collision2D { collider = other });
                        }
                    }
                }
            }

            touching = now;
        }
    }

    public class Object
    {
        public string name;

        public static void Destroy(Object obj)
        {
            Engine.Doomed.Add(obj);
        }

        // Copies the object and its components' fields into the scene at the given place and turn.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            // Components are copied field by field with MemberwiseClone, so references stay shared
            // and child objects are not copied. Unity instead copies the whole hierarchy and
            // points references inside it to the copies.
            foreach (Component c in original.components.Skip(1))
            {
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour b) b.started = false;
                copy.components.Add(clone);
            }

            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public string tag = "Untagged";
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            this.AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        public Transform transform => (Transform)this.components[0];

        public bool activeInHierarchy => this.activeSelf && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes. No OnEnable or OnDisable is sent and coroutines keep running,
        /// unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            this.activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            this.components.Add(c);
            return c;
        }

        public T GetComponent<T>() => this.components.OfType<T>().FirstOrDefault();

        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.Objects.FirstOrDefault(o => o.activeInHierarchy && o.tag == tag);
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => this.gameObject.transform;

        public string tag => this.gameObject.tag;

        public T GetComponent<T>() => this.gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        /// <summary>
        /// Assigning parent keeps localPosition, so the world position moves with the parent.
        /// Unity's parent setter instead keeps the world position.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation;

        public Vector3 position
        {
            get => this.parent == null ? this.localPosition : this.parent.position + this.parent.rotation * this.localPosition;
            set => this.localPosition = this.parent == null ? value : new Quaternion { angle = -this.parent.rotation.angle } * (value - this.parent.position);
        }

        public Quaternion rotation
        {
            get => new Quaternion { angle = (this.parent?.rotation.angle ?? 0) + this.localRotation.angle };
            set => this.localRotation = new Quaternion { angle = value.angle - (this.parent?.rotation.angle ?? 0) };
        }

        public Vector3 up => this.rotation * Vector3.up;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(string methodName)
        {
            Engine.Resume(this, (IEnumerator)Engine.Send(this, methodName));
        }

        public static void print(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        /// <summary>
        /// Fixed at 720 by 1000 pixels here, unlike Unity, where they follow the screen.
        /// </summary>
        public int pixelWidth = 720;
        public int pixelHeight = 1000;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        // Orthographic: pixels from the bottom left corner; z is the distance from the camera.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float scale = this.pixelHeight / (2 * this.orthographicSize);
            Vector3 d = p - this.transform.position;
            return new Vector3(d.x * scale + this.pixelWidth / 2f, d.y * scale + this.pixelHeight / 2f, d.z);
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public class Collision2D
    {
        public Collider2D collider;

        public GameObject gameObject => this.collider.gameObject;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> parameters = new();

        public void SetBool(string name, bool value) => this.parameters[name] = value;

        /// <summary>
        /// A trigger stays true until SetBool clears it, unlike Unity, which resets it once a
        /// transition uses it.
        /// </summary>
        public void SetTrigger(string name) => this.parameters[name] = true;

        public bool GetBool(string name) => this.parameters.TryGetValue(name, out bool value) && value;
    }

    public class LineRenderer : Component
    {
        private readonly Vector3[] positions = new Vector3[2];
        public string sortingLayerName = "Default";

        public void SetPosition(int index, Vector3 position) => this.positions[index] = position;

        public Vector3 GetPosition(int index) => this.positions[index];
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public enum TouchPhase { Began, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static Vector3 mousePosition = new Vector3(-1, -1);
        public static bool mouseButton;

        public static bool GetMouseButtonDown(int button) => button == 0 && mouseButton;
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float timeScale = 1;
    }

    public static class Random
    {
        private static System.Random source = new System.Random();

        public static void InitState(int seed) => source = new System.Random(seed);

        public static float value => (float)source.NextDouble();

        public static int Range(int min, int max) => source.Next(min, max);
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180 / Math.PI);

        public static float Abs(float f) => Math.Abs(f);

        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

        public static float Floor(float f) => (float)Math.Floor(f);
    }

    public record struct Vector2(float x, float y)
    {
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
    }

    public record struct Vector3(float x, float y, float z = 0)
    {
        public static Vector3 up => new Vector3(0, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float length = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
            return length <= maxDistanceDelta ? target : current + d * (maxDistanceDelta / length);
        }
    }

    // A turn of z degrees about the z axis, the only turn this 2D game makes.
    public struct Quaternion
    {
        internal float angle;

        /// <summary>
        /// The angle is returned as stored, so it can be negative or past 360, unlike Unity, which
        /// gives 0 to 360.
        /// </summary>
        public Vector3 eulerAngles => new Vector3(0, 0, this.angle);

        public static Quaternion Euler(Vector3 euler) => new Quaternion { angle = euler.z };

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            double r = q.angle * Math.PI / 180;
            return new Vector3((float)(v.x * Math.Cos(r) - v.y * Math.Sin(r)), (float)(v.x * Math.Sin(r) + v.y * Math.Cos(r)), v.z);
        }
    }

    public record struct Rect(float x, float y, float width, float height)
    {
        public bool Contains(Vector2 point) => point.x >= this.x && point.x < this.x + this.width && point.y >= this.y && point.y < this.y + this.height;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Button : Behaviour
    {
        public Action onClick;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            if (!Engine.Scenes.ContainsKey(sceneName))
            {
                Console.WriteLine("Scene '" + sceneName + "' is not in the build");
                return;
            }

            // The scene changes at once, inside the call, unlike Unity, which loads it in the next
            // frame.
            Engine.Objects.Clear();
            Engine.Routines.Clear();
            Engine.touching.Clear();
            Engine.Scene = sceneName;
            Engine.Scenes[sceneName]();
        }
    }
}
