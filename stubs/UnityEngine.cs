// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering, UnityEngine.AddressableAssets):
// plain objects with the members the plugin and its start call, no rendering.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }

        /// <summary>
        /// Only a null reference is false here, while Unity also gives false for an object that has
        /// been destroyed.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;
    }

    public class GameObject : Object {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Transform : Component {}

    public class MonoBehaviour : Component {}

    public class Renderer : Component {}

    public class ScriptableObject : Object {
        // Unity calls a new instance's Awake, private or not.
        public static T CreateInstance<T>() where T : ScriptableObject, new() {
            var instance = new T();
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(instance, null);
            return instance;
        }
    }

    public class Shader : Object {}

    public class Material : Object {
        public Shader shader;
    }

    public class Sprite : Object {}

    public class Mesh : Object {}

    // Reads a bundle that lists its asset paths one a line; each listed asset is made once, on first load.
    public class AssetBundle : Object {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream) {
            var bundle = new AssetBundle();
            using(var reader = new StreamReader(stream)) {
                string line;
                while((line = reader.ReadLine()) != null) {
                    bundle.assets[line] = null;
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object, new() {
            if(!assets.TryGetValue(name, out var asset)) {
                return null;
            }
            if(asset == null) {
                assets[name] = asset = new T { name = name };
            }
            return (T) asset;
        }
    }
}

namespace UnityEngine.Rendering {
    /// <summary>
    /// Only On is defined in this stub, while Unity's enum also has Off, TwoSided and ShadowsOnly.
    /// </summary>
    public enum ShadowCastingMode { On }
}

namespace UnityEngine.AddressableAssets {
    public static class Addressables {
        /// <summary>
        /// Completes at once with a new object named after the key, while Unity's Addressables
        /// loads the asset stored under that key.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object, new() =>
            new AsyncOperationHandle<T>(new T { name = key.ToString() });
    }

    public struct AsyncOperationHandle<T> {
        private readonly T result;

        public AsyncOperationHandle(T result) {
            this.result = result;
        }

        public T WaitForCompletion() => result;
    }
}
