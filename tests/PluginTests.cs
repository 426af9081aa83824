/*
 * Runs the program's start once for the whole class and then checks two things against the game it
 * brings up: the bone-list helpers on the Bandit2 model, and the plug-in's skin (its shader, its
 * localized name, where it is registered, and what applying it does to a model). Each apply test
 * builds fresh models through ApplySkins. The registration and shader tests read the shared
 * catalog prefab and SkinDefs, so no test may start the plug-in again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicSkinBuilder;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using VioletEvergarden;
using Xunit;

// The plug-in's state is static: one start for the whole run, tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    private const string Token = "SKINAUTHOR_SKIN_VIOLETEVERGARDENSKIN_NAME";
    /// <summary>
    /// The Language that Program.Start returned. Its strings were set after LoadStrings cleared
    /// them.
    /// </summary>
    private static readonly Language language;

    /// <summary>
    /// A static constructor runs once per type, so every test shares one plug-in start, one
    /// language and one body catalog.
    /// </summary>
    static PluginTests()
    {
        language = Program.Start();
    }

    /// <summary>
    /// Each call builds a new Bandit2Body, so models never share objects. Skins are applied in the
    /// order given. Index 0 is the body's default skin, and 1 is the plug-in's, which
    /// RegistrationAppendsTheSkinToBandit2Body checks is last.
    /// </summary>
    private static GameObject ApplySkins(params int[] skinIndices)
    {
        GameObject model = Program.NewBandit2Model();
        foreach (int skinIndex in skinIndices)
        {
            Program.Bandit2Skins()[skinIndex].Apply(model);
        }
        return model;
    }

    /// <summary>
    /// Seven renderers are expected, Bandit2Mesh0 to 6, and every one must list exactly these bone
    /// names in this order.
    /// </summary>
    private static void AssertBones(GameObject model, params string[] names)
    {
        SkinnedMeshRenderer[] renderers = DynamicSkinHelpers.GetBaseSkinRenderers(model);
        Assert.Equal(7, renderers.Length);
        Assert.All(renderers, renderer => Assert.Equal(names, renderer.bones.Select(bone => bone.name)));
    }

    [Fact]
    public void BoneIndexAndBoneArrayRules()
    {
        // Traced: chest is at index 3, so the scan starts at 4, passes head and upper_arm.l, and
        // stops at thigh.l, giving 6. For thigh.l the start, 7, is already the count.
        List<Transform> bones = DynamicSkinHelpers.GetBaseSkinRenderers(Program.NewBandit2Model())[0].bones.ToList();
        // ROOT, base, stomach, chest, head, upper_arm.l, thigh.l: head and upper_arm.l are under chest.
        Assert.Equal(6, DynamicSkinHelpers.FindBoneIndex2(bones[3], bones));
        Assert.Equal(7, DynamicSkinHelpers.FindBoneIndex2(bones[6], bones));

        // The chain is ribbon, then ribbon.001, then ribbon_end. The walk is depth-first and drops
        // only the leaf ending in "_end".
        GameObject ribbon = new GameObject("ribbon");
        GameObject middle = new GameObject("ribbon.001");
        middle.transform.SetParent(ribbon.transform, false);
        new GameObject("ribbon_end").transform.SetParent(middle.transform, false);
        Assert.Equal(new[] { "ribbon", "ribbon.001" }, DynamicSkinHelpers.BoneArrayBuilder(ribbon.transform).Select(bone => bone.name));
    }

    [Fact]
    public void LoadGivesTheSkinsMaterialsTheGamesShader()
    {
        // Addressables hands back the same catalog Shader on every load, so Assert.Same passes
        // only if the skin's materials hold that very instance.
        Shader shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
        Assert.NotNull(shader);
        Assert.All(VioletEvergardenPlugin.SkinDefs[Token].rendererInfos, rendererInfo => Assert.Same(shader, rendererInfo.defaultMaterial.shader));
    }

    [Fact]
    public void SkinNameIsSetAfterTheGameLoadsItsStrings()
    {
        // LoadStrings clears every string, so the name shows only if it is set afterwards.
        // Otherwise the token itself comes back.
        Assert.Equal("VioletEvergarden", language.GetLocalizedStringByToken(Token));
    }

    [Fact]
    public void RegistrationAppendsTheSkinToBandit2Body()
    {
        GameObject model = BodyCatalog.FindBodyPrefab("Bandit2Body").GetComponent<ModelLocator>().modelTransform.gameObject;
        SkinDef skin = VioletEvergardenPlugin.SkinDefs[Token];
        Assert.Equal("VioletEvergardenSkin", skin.name);
        // Init stored the controller's array reference, so a skin added by replacing that array
        // reaches Bandit2Skins only if the catalog is updated too.
        Assert.Same(skin, model.GetComponent<ModelSkinController>().skins.Last());
        Assert.Same(skin, Program.Bandit2Skins().Last());

        // The model's children are the armature, which has no renderer, then Bandit2Mesh0 to 6, so
        // renderers[i] is Bandit2Mesh i.
        Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
        Assert.Equal(new[] { 0, 1, 3, 6 }.Select(i => renderers[i].gameObject), skin.gameObjectActivations.Select(activation => activation.gameObject));
        Assert.All(skin.gameObjectActivations, activation => Assert.False(activation.shouldActivate));
        Assert.Equal(new[] { renderers[2], renderers[4] }, skin.rendererInfos.Select(rendererInfo => rendererInfo.renderer));
        Assert.Equal(new[] { renderers[2], renderers[4] }, skin.meshReplacements.Select(meshReplacement => meshReplacement.renderer));
        // The Awake swap was taken off: the game's Awake throws on an empty skin again.
        Assert.ThrowsAny<Exception>(() => ScriptableObject.CreateInstance<SkinDef>());
    }

    [Fact]
    public void ApplyingTheSkinAddsTheAccessories()
    {
        GameObject model = ApplySkins(1);
        // Each accessory root sits just past the subtree of its parent bone, where FindBoneIndex2
        // points. Head gives 5, and chest gives 8 once both ribbons are in.
        AssertBones(model, "ROOT", "base", "stomach", "chest", "head", "ribbonrootL", "ribbonrootR", "upper_arm.l", "frillsROOT", "thigh.l");

        DynamicBone[] dynamicBones = model.GetComponentsInChildren<DynamicBone>(true);
        // This is depth-first order: head's ribbons come before frillsROOT, which follows head and
        // upper_arm.l under chest.
        Assert.Equal(new[] { "head/ribbonrootL", "head/ribbonrootR", "chest/frillsROOT" }, dynamicBones.Select(dynamicBone => dynamicBone.transform.parent.name + "/" + dynamicBone.name));
        Assert.All(dynamicBones, dynamicBone => Assert.Same(dynamicBone.transform, dynamicBone.m_Root));
        Assert.Equal(new[] { 0.368f, 0.337f, 0.362f }, dynamicBones.Select(dynamicBone => dynamicBone.m_Damping));
        Assert.Equal(0.077f, dynamicBones[2].m_Stiffness);

        // The collider sits on the chest bone itself, since a component's name is its
        // GameObject's.
        DynamicBoneCollider collider = Assert.Single(model.GetComponentsInChildren<DynamicBoneCollider>(true));
        Assert.Equal("chest", collider.name);
        Assert.Equal(new Vector3(-0.16f, -0.5f, 0.15f), collider.m_Center);
        Assert.Equal((DynamicBoneCollider.Direction.Y, DynamicBoneCollider.Bound.Outside, 0.52f, 0f), (collider.m_Direction, collider.m_Bound, collider.m_Radius, collider.m_Height));
        Assert.Same(collider, Assert.Single(dynamicBones[2].m_Colliders));
        // The accessories add nothing to the base renderer infos, which stay at the seven meshes.
        Assert.Equal(7, model.GetComponent<CharacterModel>().baseRendererInfos.Length);
    }

    [Fact]
    public void ApplyingTheSkinTwiceDoublesNothing()
    {
        GameObject model = ApplySkins(1, 1);
        AssertBones(model, "ROOT", "base", "stomach", "chest", "head", "ribbonrootL", "ribbonrootR", "upper_arm.l", "frillsROOT", "thigh.l");
        Assert.Equal(3, model.GetComponentsInChildren<DynamicBone>(true).Length);
        Assert.Single(model.GetComponentsInChildren<DynamicBoneCollider>(true));
    }

    [Fact]
    public void AnotherSkinTakesTheAccessoriesOff()
    {
        GameObject model = ApplySkins(1);
        // A second model wears the skin too and must keep its own accessories.
        GameObject other = ApplySkins(1);
        // Skin 0 is the default skin.
        Program.Bandit2Skins()[0].Apply(model);
        AssertBones(model, "ROOT", "base", "stomach", "chest", "head", "upper_arm.l", "thigh.l");
        Assert.Empty(model.GetComponentsInChildren<DynamicBone>(true));
        Assert.Empty(model.GetComponentsInChildren<DynamicBoneCollider>(true));
        // The accessory objects must be gone from the hierarchy, not only their components.
        Assert.DoesNotContain(model.GetComponentsInChildren<Transform>(true), transform => transform.name.StartsWith("ribbonroot") || transform.name == "frillsROOT");

        AssertBones(other, "ROOT", "base", "stomach", "chest", "head", "ribbonrootL", "ribbonrootR", "upper_arm.l", "frillsROOT", "thigh.l");
        Assert.Equal(3, other.GetComponentsInChildren<DynamicBone>(true).Length);
        Assert.Single(other.GetComponentsInChildren<DynamicBoneCollider>(true));
    }
}
