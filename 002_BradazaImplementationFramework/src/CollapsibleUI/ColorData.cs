/*
 * A static, process-wide registry that maps an ID to a list of colour groups, each group a list of
 * strings; Test.Start fills it with hex codes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CollapsibleUI
{
    public class ColorData
    {
        public static Dictionary<string, List<List<string>>> ColorDatas = new Dictionary<string, List<List<string>>>();

        public static void AddColors(string ID, List<List<string>> colors)
        {
            // Indexer assignment replaces any earlier entry for the same ID instead of throwing as
            // Add would.
            ColorDatas[ID] = colors;
          
        }

        public static bool ContainsColor(string id)
        {
            if(ColorDatas.ContainsKey(id))
            {
                return true;
            }
            return false;
        }
        public static List<List<string>> GetColor(string id)
        {
            if (ColorDatas.ContainsKey(id))
            {
                return ColorDatas[id];
            }
            // Unknown IDs get a fresh empty list, so callers never receive null, but edits to that
            // list are not stored.
            return new List<List<string>>();
        }
    }
}
