/*
 * Keeps a table of colour sets keyed by item guid, where each guid maps to a list of sets and each
 * set is a list of Colors. The table is filled by downloading JSON for the current app id and
 * parsing it through the private serializable structs, or by adding entries directly. Callers then
 * read it by guid. Instance() creates a shared object whose table starts empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BradazaImplementationFramework
{
    public class BradazaColorManager
    {
        /// <summary>
        /// Mirror the JSON shape that JsonUtility parses: item_colors holds entries with a guid and
        /// color_sets, and each set holds colors with r, g, b and a fields.
        /// </summary>
        [Serializable]
        private struct ItemColors
        {
            public string guid;
            public ColorSet[] color_sets;
        }

        [Serializable]
        private struct ItemColorOptions
        {
            public ItemColors[] item_colors;
        }

        [Serializable]
        private struct ColorSet
        {
            public Color[] colors;
        }

        private const string COLOR_FILE = "color_sets";

        public BradazaColorManager() { }

        public static BradazaColorManager Instance()
        {
            // The table is created only on first call, so later calls return the same object and
            // data.
            if (m_instance == null)
            {
                m_instance = new BradazaColorManager();
                m_instance.m_colors = new Dictionary<string, List<List<Color>>>();
            }
            return m_instance;
        }

        public void FetchColorSetsFromWeb(Action<bool> Done)
        {
            string url = BradazaAppManager.BaseURL + "/vdot/v1/app/colorsets/" + Bradaza.Auth.GetAppId();
            WWW www = new WWW(url);

            // On error the table is left as it was and Done gets false.
            WaitControl.WaitForWeb(www, delegate
            {
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError("BradazaColorManager: failed to get colors: " + www.error);
                    Done(false);
                }
                else
                {
                    if (www.text != null)
                    {
                        string response = www.text;
                        ParseColors(response);

                    }

                    // Done gets true even when no text was read and nothing was parsed.
                    Done(true);
                }
            });
        }

        public bool HasColors(string guid)
        {
            return m_colors.ContainsKey(guid);
        }

        public void AddColors(string guid, List<List<Color>> colors)
        {
            if (m_colors == null)
            {
                m_colors = new Dictionary<string, List<List<Color>>>();
            }
            m_colors[guid] = colors;
        }

        public List<List<Color>> GetColors(string guid)
        {
            if(m_colors != null && m_colors.ContainsKey(guid))
            {
                return m_colors[guid];
            }
            return null;
        }

        public int GetColorCount(string guid)
        {
            int count = 0;
            // Only the first set is counted, so sets [[red, blue], [green]] give 2; a missing guid
            // or a list with no sets gives 0.
            if(m_colors != null && m_colors.ContainsKey(guid))
            {
                List<List<Color>> itemColors = m_colors[guid];
                if (itemColors != null && itemColors.Count > 0)
                {
                    return itemColors[0].Count;
                }
            }
            return count;
        }

        private void ParseColors(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                ItemColorOptions options = JsonUtility.FromJson<ItemColorOptions>(text);
                // A new table replaces the old one, so guids absent from this response are
                // dropped, and a repeated guid keeps only its last entry.
                m_colors = new Dictionary<string, List<List<Color>>>();
                foreach (ItemColors itemColors in options.item_colors)
                {
                    m_colors[itemColors.guid] = new List<List<Color>>();
                    for (int i = 0; i < itemColors.color_sets.Length; i++)
                    {
                        ColorSet colorSet = itemColors.color_sets[i];
                        // The inner list is added before it is filled, so that index i matches the
                        // set's position in color_sets.
                        m_colors[itemColors.guid].Add(new List<Color>());
                        foreach (Color setColors in colorSet.colors)
                        {
                            m_colors[itemColors.guid][i].Add(setColors);
                        }
                    }

                    // A guid with no colour sets is removed, so HasColors returns false for it.
                    if (m_colors[itemColors.guid].Count == 0)
                    {
                        m_colors.Remove(itemColors.guid);
                    }
                }
            }
        }

        private Dictionary<string, List<List<Color>>> m_colors;

        private static BradazaColorManager m_instance = null;
    }
}
