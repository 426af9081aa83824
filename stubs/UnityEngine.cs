// Stand-in for the Unity engine (UnityEngine and its Addressables): plain objects with only the members
// that the plug-in, the start and the tests call. Nothing is rendered, simulated or loaded from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        // False for null and for destroyed objects, as Unity's is.
        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        // Copies the tree of objects and names; the placeholder prefabs have no components beyond Transform.
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject copy = CopyTree((GameObject)(object)original);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, worldPositionStays);
            return (T)(object)copy;
        }

        private static GameObject CopyTree(GameObject original)
        {
            GameObject copy = new GameObject(original.name);
            for (int i = 0; i < original.transform.childCount; i++)
            {
                CopyTree(original.transform.GetChild(i).gameObject).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        // At once: a GameObject leaves its parent, a Component leaves its GameObject.
        public static void Destroy(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
                MarkDestroyed(gameObject);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        private static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.destroyed = true;
            foreach (Component component in gameObject.components)
            {
                component.destroyed = true;
            }
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                MarkDestroyed(gameObject.transform.GetChild(i).gameObject);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component
        {
            // Unlike Unity, AddComponent calls no Awake or OnEnable on the new component, so a
            // plug-in's start has to be invoked by hand.
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Unity's order: the object's own components, then each child's subtree in sibling order.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectComponents(found);
            return found.ToArray();
        }

        private void CollectComponents<T>(List<T> found)
        {
            found.AddRange(components.OfType<T>());
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.CollectComponents(found);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// worldPositionStays is ignored because transforms carry no position, unlike Unity, which
        /// adjusts the local transform to keep the world pose when it is true.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Shader : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class AnimationCurve
    {
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine($"[Warning: Unity Log] {message}");
    }

    public class ScriptableObject : Object
    {
        // Unity calls Awake, private or not, on the new instance.
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = Activator.CreateInstance<T>();
            typeof(T).GetMethod("Awake", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                ?.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, null, null);
            return instance;
        }
    }

    // Reads the placeholder bundle: a text file listing its asset names, one a line.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            foreach (string line in new StreamReader(stream).ReadToEnd().Split('\n'))
            {
                if (line.Trim().Length != 0) bundle.assets[line.Trim()] = null;
            }
            return bundle;
        }

        // The same blank object every time for a listed name, named after its file name; null for others.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue(name, out Object asset)) return null;
            if (asset == null)
            {
                string assetName = Path.GetFileNameWithoutExtension(name.Replace('\\', '/'));
                asset = typeof(T) == typeof(GameObject) ? new GameObject(assetName) : Activator.CreateInstance<T>();
                asset.name = assetName;
                assets[name] = asset;
            }
            return asset as T;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // The stand-in game's addressable assets: its only one is its standard shader.
        private static readonly Dictionary<object, Object> catalog = new Dictionary<object, Object>
        {
            ["RoR2/Base/Shaders/HGStandard.shader"] = new Shader { name = "HGStandard" }
        };

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            return new AsyncOperationHandle<T>(catalog.TryGetValue(key, out Object asset) && asset is T result ? result : default);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T result;

        public AsyncOperationHandle(T result)
        {
            this.result = result;
        }

        public T WaitForCompletion() => result;
    }
}
