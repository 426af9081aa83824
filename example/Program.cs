// The start: does the mod loader's part (adds the plug-in to an object and calls its Start, as Unity would)
// and the game's part (loads its strings, starts its body catalog), prints Bandit2Body's skins, then applies
// each skin index given on the command line to one Bandit2 model and prints what is on it.
using System;
using System.Linq;
using System.Reflection;
using RoR2;
using UnityEngine;
using VioletEvergarden;

public static class Program
{
    public static Language Start()
    {
        GameObject manager = new GameObject("BepInEx_Manager");
        VioletEvergardenPlugin plugin = manager.AddComponent<VioletEvergardenPlugin>();
        typeof(VioletEvergardenPlugin).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);

        Language language = new Language();
        language.LoadStrings();
        BodyCatalog.Init();
        return language;
    }

    public static SkinDef[] Bandit2Skins() => BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(BodyCatalog.FindBodyPrefab("Bandit2Body"))];

    public static GameObject NewBandit2Model() => GameContent.CreateBandit2Body().GetComponent<ModelLocator>().modelTransform.gameObject;

    public static void Main(string[] args)
    {
        Language language = Start();
        SkinDef[] skins = Bandit2Skins();
        foreach (SkinDef skin in skins)
        {
            Console.WriteLine($"skin {skin.name}: {language.GetLocalizedStringByToken(skin.nameToken)}");
            if (!VioletEvergardenPlugin.SkinDefs.ContainsValue(skin)) continue;
            foreach (CharacterModel.RendererInfo rendererInfo in skin.rendererInfos)
            {
                Console.WriteLine($"  material {rendererInfo.defaultMaterial.name}: shader {rendererInfo.defaultMaterial.shader?.name}");
            }
        }

        GameObject model = NewBandit2Model();
        foreach (string arg in args)
        {
            skins[int.Parse(arg)].Apply(model);
            Console.WriteLine($"applied skin {arg}:");
            foreach (SkinnedMeshRenderer renderer in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                Console.WriteLine($"  {renderer.name} bones: {string.Join(", ", renderer.bones.Select(bone => bone.name))}");
            }
            foreach (DynamicBone dynamicBone in model.GetComponentsInChildren<DynamicBone>(true))
            {
                Console.WriteLine($"  accessory {dynamicBone.name} under {dynamicBone.transform.parent.name}, DynamicBone root {dynamicBone.m_Root?.name}");
            }
            foreach (DynamicBoneCollider collider in model.GetComponentsInChildren<DynamicBoneCollider>(true))
            {
                Console.WriteLine($"  DynamicBoneCollider on {collider.name}");
            }
        }
    }
}
