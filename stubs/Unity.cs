// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): not the
// engine, only the members the game calls. A Device is one running copy of the game, as on one phone;
// the console stands in for the renderer (Debug.Log and every new Text value are printed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine {
    public class Device {
        public static Device current;
        public readonly string name;
        public string scene;
        internal float time;
        internal int frame;
        internal readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal string sceneToLoad;
        readonly List<MonoBehaviour> started = new List<MonoBehaviour>();
        List<Action> posted = new List<Action>();

        public Device(string name, string scene) {
            this.name = name;
            this.scene = scene;
        }

        /// <summary>Runs f with this device current, so what it creates or calls belongs to it.</summary>
        public T Run<T>(Func<T> f) {
            var previous = current;
            current = this;
            try {
                return f();
            }
            finally {
                current = previous;
            }
        }

        /// <summary>Hands the device an action to run at the start of its next frame.</summary>
        public void Post(Action action) {
            posted.Add(action);
        }

        /// <summary>Sends a message to every behaviour of the device that has a method of that name.</summary>
        public void Send(string message, params object[] args) {
            foreach (var b in behaviours.ToArray()) {
                Send(b, message, args);
            }
        }

        internal static void Send(object target, string message, params object[] args) {
            Method(target, message)?.Invoke(target, args);
        }

        /// <summary>The target's method of that name, public or not, as Unity finds messages.</summary>
        internal static MethodInfo Method(object target, string name) {
            return target.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public void Frame(float deltaTime) => Run(() => {
            Time.deltaTime = deltaTime;
            time += deltaTime;
            frame++;

            var actions = posted;
            posted = new List<Action>();
            actions.ForEach(a => a());

            foreach (var b in behaviours.ToArray()) {
                if (!started.Contains(b)) {
                    started.Add(b);
                    Send(b, "Start");
                }
            }

            foreach (var b in behaviours.ToArray()) {
                if (b.enabled && b.gameObject.activeSelf) {
                    Send(b, "Update");
                }
            }

            foreach (var c in coroutines.ToArray()) {
                if (coroutines.Contains(c) && c.ready && !c.MoveNext()) {
                    coroutines.Remove(c);
                }
            }

            // Unity would build the new scene's objects; here only the scene name changes and the
            // device is left with no behaviours.
            if (sceneToLoad != null) {
                Send("OnDestroy");
                behaviours.Clear();
                started.Clear();
                coroutines.Clear();
                scene = sceneToLoad;
                sceneToLoad = null;
            }
            return 0;
        });
    }

    public class Object {
        public string name;

        public static T FindObjectOfType<T>() where T : Object {
            // Unity skips objects on inactive GameObjects; this stub returns the first match
            // whatever its active state.
            return Device.current.behaviours.OfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object {
        readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) {
            this.name = name;
        }

        public void SetActive(bool value) {
            // Unity also sends OnEnable or OnDisable on this change; this stub only sets the flag.
            activeSelf = value;
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            components.Add(component);
            // Unity calls Awake and OnEnable when a component is added; this stub sends neither.
            if (component is MonoBehaviour b) {
                Device.current.behaviours.Add(b);
                // Unity sends OnApplicationPause(false) to every MonoBehaviour just after Awake.
                Device.Send(b, "OnApplicationPause", false);
            }
            return component;
        }
    }

    public class Component : Object {
        public GameObject gameObject;

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        public Coroutine StartCoroutine(IEnumerator routine) {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName) {
            var method = Device.Method(this, methodName);
            // Where no method of that name exists this throws, while Unity logs an error that the
            // coroutine couldn't be started.
            return StartCoroutine((IEnumerator)method.Invoke(this, null), methodName);
        }

        /// <summary>Stops only the coroutines of this behaviour that were started by this name.</summary>
        public void StopCoroutine(string methodName) {
            Device.current.coroutines.RemoveAll(c => c.owner == this && c.name == methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName) {
            var coroutine = new Coroutine { owner = this, name = methodName, routine = routine, device = Device.current };
            if (coroutine.MoveNext()) {
                Device.current.coroutines.Add(coroutine);
            }
            return coroutine;
        }
    }

    public class Coroutine {
        internal MonoBehaviour owner;
        internal string name;
        internal IEnumerator routine;
        internal Device device;
        int frame;
        float until;

        internal bool ready => routine.Current switch {
            null => device.frame > frame,
            WaitForSeconds => device.time >= until,
            CustomYieldInstruction y => !y.keepWaiting,
            _ => true
        };

        internal bool MoveNext() {
            if (!routine.MoveNext()) {
                return false;
            }
            frame = device.frame;
            if (routine.Current is WaitForSeconds wait) {
                until = device.time + wait.seconds;
            }
            return true;
        }
    }

    public class WaitForSeconds {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction {
        public abstract bool keepWaiting { get; }
    }

    public static class Time {
        public static float deltaTime;
    }

    public static class Mathf {
        public static float Lerp(float a, float b, float t) {
            return a + (b - a) * Math.Clamp(t, 0f, 1f);
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine("[" + Device.current.name + "] " + message);
        }
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Color32 {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0) {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class RectTransform : Component {
        public Vector3 localPosition;
    }

    /// <summary>The animation clips are art that is not here: a trigger plays nothing.</summary>
    public class Animator : Component {
        public void SetTrigger(string name) {
        }
    }

    public class Sprite : Object {
    }

    public static class Resources {
        /// <summary>A Sprite named after Resources/path.png next to the program, or null where there is none.</summary>
        public static T Load<T>(string path) where T : Object {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            // Any T other than Sprite gives null here, whereas Unity loads assets of other types
            // too.
            return File.Exists(file) ? new Sprite { name = Path.GetFileName(path) } as T : null;
        }
    }

    /// <summary>A real HTTP GET; error is null on success, else a message.</summary>
    public class WWW : CustomYieldInstruction {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false });
        readonly Task request;

        public string error { get; private set; }
        public string text { get; private set; }

        public WWW(string url) {
            request = Get(url);
        }

        async Task Get(string url) {
            try {
                var response = await http.GetAsync(url).ConfigureAwait(false);
                text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) {
                error = e.Message;
            }
        }

        public override bool keepWaiting => !request.IsCompleted;
    }
}

namespace UnityEngine.UI {
    public class Text : Component {
        string value;

        /// <summary>A new, non-empty value is printed as [device] objectName: value.</summary>
        public string text {
            get => value;
            set {
                if (value != this.value && !string.IsNullOrEmpty(value)) {
                    Debug.Log(gameObject.name + ": " + value);
                }
                this.value = value;
            }
        }
    }

    public class Image : Component {
        float fill = 1;

        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);

        public float fillAmount {
            get => fill;
            set => fill = Math.Clamp(value, 0f, 1f);
        }
    }

    /// <summary>
    /// Unity's Button has onClick; this one handles no clicks, so taps reach the game only through
    /// Program.Tap.
    /// </summary>
    public class Button : Behaviour {
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        /// <summary>Takes effect at the end of the current device's frame.</summary>
        public static void LoadScene(string sceneName) {
            Device.current.sceneToLoad = sceneName;
        }
    }
}

namespace UnityEngine.Networking {
}
