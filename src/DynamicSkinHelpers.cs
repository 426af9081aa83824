using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DynamicSkinBuilder
{
    public static class DynamicSkinHelpers
    {
        /// <summary>
        /// The SkinnedMeshRenderers, inactive ones too, whose object is a direct child of the model.
        /// </summary>
        public static SkinnedMeshRenderer[] GetBaseSkinRenderers(GameObject model)
        {
            return model.GetComponentsInChildren<SkinnedMeshRenderer>(true)
                .Where(renderer => renderer.transform.parent == model.transform).ToArray();
        }

        /// <summary>
        /// The index just past the target and every bone under it in the list: the first later bone
        /// that is not below the target in the hierarchy, or the list's count when none follows.
        /// </summary>
        public static int FindBoneIndex2(Transform target, List<Transform> bones)
        {
            int index = bones.IndexOf(target) + 1;
            while (index < bones.Count && IsBelow(bones[index], target))
            {
                index++;
            }
            return index;
        }

        private static bool IsBelow(Transform bone, Transform ancestor)
        {
            for (Transform parent = bone.parent; parent != null; parent = parent.parent)
            {
                if (parent == ancestor) return true;
            }
            return false;
        }

        /// <summary>
        /// The root and every transform below it, depth-first, leaving out bones whose name ends in "_end".
        /// </summary>
        public static Transform[] BoneArrayBuilder(Transform root)
        {
            List<Transform> bones = new List<Transform>();
            AddBones(root, bones);
            return bones.ToArray();
        }

        private static void AddBones(Transform bone, List<Transform> bones)
        {
            if (!bone.name.EndsWith("_end")) bones.Add(bone);
            for (int i = 0; i < bone.childCount; i++)
            {
                AddBones(bone.GetChild(i), bones);
            }
        }

        /// <summary>
        /// The first transform, depth-first and the object itself first, whose name contains
        /// "armature" in any case; null when there is none.
        /// </summary>
        public static Transform GetArmature(GameObject gameObject)
        {
            return gameObject.GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(transform => transform.name.ToLowerInvariant().Contains("armature"));
        }
    }
}
