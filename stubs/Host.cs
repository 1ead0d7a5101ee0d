// Stand-in for the Unity engine: the host-facing API. Through it the start example, the tests and
// the checks do the engine's part: reset the world, register and load scenes, make assets, set
// serialized fields as a scene file would, run frames and feed the input devices.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Empties the world: objects, scenes, time, prefs, devices, logs; seeds Random and
        /// points persistentDataPath at a fresh folder (or at dataPath, to read back an earlier run).</summary>
        public static void Reset(int seed = 0, string dataPath = null)
        {
            Engine.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Random.InitState(seed);
            Debug.Lines.Clear();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Keyboard.current = new Keyboard();
            Gamepad.current = null;
            Mouse.current = new Mouse();
            Application.dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Application.dataPath);
        }

        public static string DataPath => Application.persistentDataPath;
        public static IReadOnlyList<string> Logs => Debug.Lines;
        public static bool QuitRequested => Engine.QuitRequested;

        // ---------------- Scenes ----------------
        public static void RegisterScene(string name, Action builder) => Engine.SceneBuilders[name] = builder;

        /// <summary>Loads a registered scene now, as the engine does when the game starts.</summary>
        public static void LoadScene(string name) => Engine.LoadSceneNow(name);

        /// <summary>Runs code that builds objects in the open scene; they wake together at the end,
        /// after their fields are set, as a scene's objects do.</summary>
        public static void Build(Action builder)
        {
            using (Engine.Deferred()) builder();
        }

        /// <summary>An asset GameObject outside every scene: it gets no messages until Instantiate copies it.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build = null)
        {
            Engine.AssetMode++;
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                return go;
            }
            finally { Engine.AssetMode--; }
        }

        /// <summary>A GameObject with a RectTransform, as UI objects have.</summary>
        public static GameObject UIObject(string name, Transform parent = null)
        {
            var go = new GameObject(name, true);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>Sets a field (public or [SerializeField], base classes included) as a scene file would.</summary>
        public static T Set<T>(T target, string field, object value) where T : class
        {
            Engine.FindField(target.GetType(), field).SetValue(target, value);
            return target;
        }

        // ---------------- Frames ----------------
        public static void RunFrames(int count, float frameTime = 1f / 60f)
        {
            for (int i = 0; i < count && !Engine.QuitRequested; i++) Engine.Frame(frameTime);
        }

        public static void RunSeconds(float seconds, float frameTime = 1f / 60f) =>
            RunFrames(Mathf.RoundToInt(seconds / frameTime), frameTime);

        // ---------------- Devices ----------------
        public static void Press(string key) => Keyboard.current.Key(key).Set(true);
        public static void Release(string key) => Keyboard.current.Key(key).Set(false);

        /// <summary>Presses a key for one frame.</summary>
        public static void Tap(string key)
        {
            Press(key);
            RunFrames(1);
            Release(key);
        }

        public static void ConnectGamepad() => Gamepad.current = new Gamepad();
        public static void Stick(Vector2 value) => Gamepad.current.leftStick.value = value;

        public static void PadButton(string button, bool down)
        {
            var pad = Gamepad.current;
            (button == "east" ? pad.buttonEast : button == "north" ? pad.buttonNorth : pad.startButton).Set(down);
        }

        public static void Scroll(float y)
        {
            Mouse.current.scrollDelta = new Vector2(0f, y);
            Mouse.current.scrollFrame = Engine.FrameCount + 1;
        }
    }
}
