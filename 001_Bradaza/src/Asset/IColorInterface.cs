/*
 * Contract to read, apply and clear colors by material slot and sub-material slot, and to query
 * palette options. Slots default to zero, except in CopyMaterialIntoColorData, where they default
 * to -1, and in GetColor, whose sub-material slot has no default.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Asset
{
    public interface IColorInterface
    {
        Color? GetColor(int submaterialSlot, int materialSlot = 0);
        bool ApplyColor(Color color, int submaterialSlot = 0, int materialSlot = 0);
        bool ClearColor(int subMaterialSlot = 0, int materialSlot = 0);
        List<List<Color>> GetColorPaletteOptions(int materialSlot);
        int GetColorOptionCount(int materialSlot);
        int GetMaterialCount();
        bool CopyMaterialIntoColorData(int submaterialSlot = -1, int materialSlot = -1);
    }
}
