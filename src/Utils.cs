using System.Collections.Generic;
using UnityEngine;

namespace BriteFenMods
{
    public static class Utils
    {
        /// <summary>
        /// Breadth-first search for a transform by name, the root itself first. Null when absent.
        /// </summary>
        public static Transform FindChildInTree(Transform root, string name)
        {
            Queue<Transform> queue = new Queue<Transform>();
            queue.Enqueue(root);
            while (queue.Count != 0)
            {
                Transform current = queue.Dequeue();
                if (current.name == name) return current;
                for (int i = 0; i < current.childCount; i++)
                {
                    queue.Enqueue(current.GetChild(i));
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the trailing "(Clone)" that Instantiate adds off a name.
        /// </summary>
        public static string RemoveCloneNaming(string name)
        {
            const string clone = "(Clone)";
            return name.EndsWith(clone) ? name.Substring(0, name.Length - clone.Length) : name;
        }
    }
}
