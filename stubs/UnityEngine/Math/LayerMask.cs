// Stand-in for UnityEngine.LayerMask (Unity engine).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // Unity's built-in layers; every other slot is unnamed in this project.
        private static readonly string[] BuiltInNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            if (layerName == null)
            {
                return -1;
            }
            for (int i = 0; i < BuiltInNames.Length; i++)
            {
                if (BuiltInNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
