// Stand-in for the game's assemblies (namespace RoR2, and DynamicBone in the global namespace): the types and
// members that the plug-in calls, and the game's content reduced to one body, Bandit2Body. Skins are not
// rendered and DynamicBone has no physics step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }

        // The game bakes the skin from its fields here; an empty instance has nothing to bake from.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
            if (!rootObject) throw new NullReferenceException($"SkinDef {name} has no rootObject to bake");
        }

        // The game swaps meshes and materials here; rendering is not rebuilt, so nothing is done.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Apply(GameObject modelObject)
        {
        }
    }

    public class CharacterModel : MonoBehaviour
    {
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();

        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
    }

    public enum BodyIndex
    {
        None = -1
    }

    public class ResourceAvailability
    {
        private bool available;
        private Action onAvailable;

        // Runs the callback now when available, else when MakeAvailable is called.
        public void CallWhenAvailable(Action callback)
        {
            if (available) callback();
            else onAvailable += callback;
        }

        public void MakeAvailable()
        {
            available = true;
            Action callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(body => body.name == bodyName);

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);

        // The game's own start of the catalog: builds the bodies, takes their skins, then makes it available.
        public static void Init()
        {
            bodyPrefabs = new[] { GameContent.CreateBandit2Body() };
            skins = bodyPrefabs.Select(body => body.GetComponent<ModelLocator>().modelTransform.gameObject
                .GetComponent<ModelSkinController>().skins).ToArray();
            availability.MakeAvailable();
        }
    }

    public class Language
    {
        private readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        // The game loads its string files here; the stand-in has none, so the language starts empty.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            stringsByToken.Clear();
        }

        public void SetStringByToken(string token, string localizedString)
        {
            stringsByToken[token] = localizedString;
        }

        // The token itself when it has no string, as the game shows it.
        public string GetLocalizedStringByToken(string token)
        {
            return stringsByToken.TryGetValue(token, out string localizedString) ? localizedString : token;
        }
    }

    public static class GameContent
    {
        // A new Bandit2Body each call: a ModelLocator whose model mdlBandit2 has a CharacterModel and a
        // ModelSkinController with one default skin, an armature, and seven skinned renderers after it.
        public static GameObject CreateBandit2Body()
        {
            GameObject body = new GameObject("Bandit2Body");
            GameObject model = new GameObject("mdlBandit2");
            model.transform.SetParent(body.transform, false);
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            CharacterModel characterModel = model.AddComponent<CharacterModel>();

            Transform root = Child("ROOT", Child("Bandit2Armature", model.transform));
            Transform pelvis = Child("base", root);
            Transform chest = Child("chest", Child("stomach", pelvis));
            Child("head", chest);
            Child("upper_arm.l", chest);
            Child("thigh.l", pelvis);
            Transform[] bones = DepthFirst(root).ToArray();

            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            for (int i = 0; i < 7; i++)
            {
                SkinnedMeshRenderer renderer = Child("Bandit2Mesh" + i, model.transform).gameObject.AddComponent<SkinnedMeshRenderer>();
                renderer.bones = (Transform[])bones.Clone();
                renderer.sharedMaterial = new Material { name = "matBandit2_" + i };
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = renderer.sharedMaterial,
                    defaultShadowCastingMode = ShadowCastingMode.On
                });
            }
            characterModel.baseRendererInfos = rendererInfos.ToArray();
            model.AddComponent<ModelSkinController>().skins = new[]
            {
                new SkinDef { name = "skinBandit2Default", nameToken = "BANDIT2_SKIN_DEFAULT_NAME", rootObject = model }
            };
            return body;
        }

        private static Transform Child(string name, Transform parent)
        {
            Transform bone = new GameObject(name).transform;
            bone.SetParent(parent, false);
            return bone;
        }

        private static IEnumerable<Transform> DepthFirst(Transform bone)
        {
            yield return bone;
            for (int i = 0; i < bone.childCount; i++)
            {
                foreach (Transform below in DepthFirst(bone.GetChild(i))) yield return below;
            }
        }
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        // The stand-in game has no unlockables.
        public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
    }
}

public class DynamicBone : MonoBehaviour
{
    public Transform m_Root;
    public float m_Damping;
    public AnimationCurve m_DampingDistrib;
    public float m_Elasticity;
    public AnimationCurve m_ElasticityDistrib;
    public float m_Stiffness;
    public AnimationCurve m_StiffnessDistrib;
    public float m_Inert;
    public AnimationCurve m_InertDistrib;
    public float m_Radius;
    public AnimationCurve m_RadiusDistrib;
    public float m_EndLength;
    public Vector3 m_EndOffset;
    public Vector3 m_Gravity;
    public Vector3 m_Force;
    public List<DynamicBoneCollider> m_Colliders;
    public List<Transform> m_Exclusions;
    public FreezeAxis m_FreezeAxis;

    public enum FreezeAxis
    {
        None,
        X,
        Y,
        Z
    }
}

public class DynamicBoneCollider : MonoBehaviour
{
    public Direction m_Direction;
    public Vector3 m_Center;
    public Bound m_Bound;
    public float m_Radius;
    public float m_Height;

    public enum Direction
    {
        X,
        Y,
        Z
    }

    public enum Bound
    {
        Outside,
        Inside
    }
}
