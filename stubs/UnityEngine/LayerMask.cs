// Stand-in for the Unity engine: LayerMask and the project's layer names.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        // Unity's built-in layers, then the game's own layers (GameLayers) from 8 on.
        static readonly string[] s_LayerNames = {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Character", "Obstacle", "Floor", "Effect",
        };

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(s_LayerNames, layerName);
        }
    }
}
