/*
 * Holds one decal's layer, strength, tags, materials and per-slot colors, and passes changes to
 * the MeshItem on the same GameObject. Lifecycle hooks and MarkDirty set _dirty. Sync, run from
 * Update or called directly, then calls MeshItem.SyncDecals when the enabled state differs from
 * _isApplied or a refresh is forced. Colors holds the chosen color per submaterial slot, and the
 * color methods write it into, or read it back from, every entry of DecalMaterials, asking
 * MeshItem which property a slot uses. Tags set a default layer and decide which other decals on
 * the same mesh are removed as conflicts.
 */
using System;
using System.Collections.Generic;
using Bradaza.Serialization;
using UnityEngine;
using Bradaza.Utils;
using Object = UnityEngine.Object;

// ReSharper disable InconsistentNaming

namespace Bradaza.Asset
{
    public class DecalItem : ItemBase, IColorInterface
    {
        /// <summary>
        /// RemoveConflictingDecals compares this layer with the layers of other decals.
        /// </summary>
        public float Layer = 1;
        public float Strength = 1.0f;
        /// <summary>
        /// Tags are compared in lower case against DefaultTagsToLayer and against other decals'
        /// tags, so their case does not matter.
        /// </summary>
        public List<string> Tags = new List<string>();

        public string morphGuid;

        /// <summary>
        /// When set, Init() takes the decal's guid and name from this container.
        /// </summary>
        internal PrimitiveDecalContainer DecalData;

        internal List<MaterialTarget> materialTargets = new List<MaterialTarget>();
        
        // Color Data
        public SerializableDictionaryIColor Colors = new SerializableDictionaryIColor();
        /// <summary>
        /// Positions match submesh slots and may hold null gaps, as filled by
        /// InsertColorPaletteOptionData.
        /// </summary>
        internal List<ColorPaletteDataContainer> ColorPalettes= new List<ColorPaletteDataContainer>();
        
        /// <summary>
        /// Set to the component's enabled state after each Sync that reaches MeshItem.SyncDecals,
        /// so it records whether the decal was last synced as on or off.
        /// </summary>
        protected bool _isApplied = false;
        /// <summary>
        /// Starts true, so the first Update syncs the decal.
        /// </summary>
        internal bool _dirty = true;

        // Material data
        internal SerializableDictionarySMat DecalMaterials = new SerializableDictionarySMat();

        /// <summary>
        /// Pool keys released in OnDestroy.
        /// </summary>
        internal List<string> textureReferences = new List<string>();

        /// <summary>
        /// Pool keys released in OnDestroy.
        /// </summary>
        internal List<string> materialReferences = new List<string>();

        /// <summary>
        /// Two decals that share a tag conflict only when their layers differ by less than this.
        /// Layers 2 and 2.005 conflict, while 2 and 3 do not.
        /// </summary>
        internal static float LayerConflictThreshold = 0.01f;

        /// <summary>
        /// The keys are all lower case to match the lowered tags. Tags not listed here add no
        /// layer.
        /// </summary>
        internal static Dictionary<string, float> DefaultTagsToLayer = new Dictionary<string, float>()
        {
            {"makeup/face/full", 1},
            {"makeup/face/cheeks/blush", 2},
            {"makeup/face/cheeks/freckles", 5},
            {"makeup/face/eyebrows/full", 10},
            {"makeup/face/eyes/linerandshadow", 2},
            {"makeup/face/eyes/liner", 3},
            {"makeup/face/eyes/shadow", 3},
            {"makeup/face/mouth/lipstick", 2},
            {"makeup/hands/fingers/nailpolish", 10},
            {"scars/face/scar", 5},
        };

        public override WelsaDex.Primitives.BradazaPrimitiveType PrimitiveType
        {
            get { return WelsaDex.Primitives.BradazaPrimitiveType.PrimDecal; }
        }

        public override WelsaDex.Primitives.SchematicType SchematicType
        {
            get { return WelsaDex.Primitives.SchematicType.DecalItem; }
        }

        public bool IsApplied
        {
            get { return _isApplied; }
        }

        /// <summary>
        /// Starts from layer 1 and keeps the highest mapped tag. For tags "Makeup/Face/Full" and
        /// "makeup/face/cheeks/freckles", the first maps to 1 and the second to 5, so the result is
        /// 5. A null list, an empty list or only unknown tags give 1, and no mapped value below 1
        /// could lower it.
        /// </summary>
        internal static float GetDefaultLayerFromTags(List<string> tags = null)
        {
            float finalLayer = 1f;
            float tagLayer = 0;
            if (tags == null)
            {
                return finalLayer;
            }

            // Always keep the highest tag layer
            foreach (string tag in tags)
            {
                if (DefaultTagsToLayer.TryGetValue(tag.ToLower(), out tagLayer))
                {
                    if (tagLayer > finalLayer)
                    {
                        finalLayer = tagLayer;
                    }
                }
            }

            return finalLayer;
        }

        protected MeshItem _meshItem;

        /// <summary>
        /// The lookup is cached. Unity's overloaded == makes a destroyed cached component compare
        /// as null, so the property then looks it up again.
        /// </summary>
        public MeshItem MeshItem
        {
            get
            {
                if (_meshItem == null)
                {
                    _meshItem = GetComponent<MeshItem>();
                }

                return _meshItem;
            }
        }

        public string MeshId
        {
            get
            {
                // Null when the GameObject carries no MeshItem.
                if (MeshItem == null)
                {
                    return null;
                }

                return MeshItem.BradazaGuid;
            }
        }

        /// <summary>
        /// Uses DecalData's id and name when present and otherwise keeps the current guid and name,
        /// then returns the guid passed to the base Init.
        /// </summary>
        internal override string Init()
        {
            if (DecalData != null)
            {
                BradazaGuid = DecalData.primitiveID;
                BradazaName = DecalData.primitiveName;
            }

            base.Init(BradazaGuid, BradazaName);
            
            return BradazaGuid;
        }
        
        internal override void Init(string _guid, string _name = "")
        {
            BradazaGuid = _guid;
            BradazaName = _name;
            base.Init(BradazaGuid, BradazaName);
        }

        /// <summary>
        /// Only copies the name and id. Unlike the Init overloads, it does not call the base Init.
        /// </summary>
        internal void LoadFromPrimtiveDecal(WelsaDex.Primitives.PrimitiveDecal pd)
        {
            BradazaName = pd.Name;
            BradazaGuid = pd.Id;
        }

        /// <summary>
        /// Clearing _isApplied means the next Sync, while enabled, cannot take its nothing-to-do
        /// exit. A disabled decal still skips, since its enabled state and _isApplied are both
        /// false.
        /// </summary>
        public void MarkDirty()
        {
            _isApplied = false;
            _dirty = true;
        }

        #region Unity Methods

        void Awake()
        {
        }

        void Start()
        {
        }

        void Update()
        {
            // Work is done only when something marked the decal dirty, so a clean decal costs one
            // check per frame.
            if (_dirty)
            {
                Sync();
            }
        }

        private void OnEnable()
        {
            _dirty = true;
            
            // This is a hack to keep decals "on" when pieces are merged
            // The fuctionality is mainly used when not playing as if you "unequip" a piece the decal will not stick around when merged
            // When MeshItems merge this value is accounted for 
            if (Application.isPlaying == false)
            {
                Sync();
            }
        }

        private void OnDisable()
        {
            _dirty = true;
            
            // The disabled state is pushed at once. enabled is now false while _isApplied is still
            // true if the decal was applied, so Sync reaches SyncDecals.
            Sync();
        }

        void OnDestroy()
        {
            // Each stored pool key is returned to its pool before the final sync.
            foreach (string textureReference in textureReferences)
            {
                bool success = PoolTex2D.Instance.Release(textureReference);
            }

            foreach (string materialReference in materialReferences)
            {
                PoolMaterial.Instance.Release(materialReference);
            }
            
            // Make them fade in time. A component being destroyed still reports enabled, so the
            // sync is forced while there was strength to take off the mesh.
            _dirty = Mathf.Approximately(Strength, 0) == false;
            Strength = 0;
            Sync(_dirty);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Stops while the manager is quitting, or when nothing is dirty and no refresh is forced.
        /// Otherwise it clears _dirty, calls MeshItem.SyncDecals and records enabled in _isApplied,
        /// unless the enabled state already matches what was applied. For example, a decal applied
        /// and then disabled has enabled false and _isApplied true, so it resyncs and ends with
        /// _isApplied false.
        /// </summary>
        public void Sync(bool refresh = false, int parentJobId = -1)
        {
            if (BradazaManager.IsQuitting)
            {
                return;
            }

            if (!_dirty && !refresh)
            {
                Debug.Log("Decal is not dirty and refresh not forced, skipping");
                return;
            }
                
            _dirty = false;

            // The dirty flag is cleared even when this early return is taken, so a later Update
            // will not retry until something marks the decal dirty again.
            if (refresh == false && enabled == _isApplied)
            {
                // Nothing to do
                return;
            }

            if (MeshItem != null)
            {
                MeshItem.SyncDecals(parentJobId);

                _isApplied = enabled;
            }
            else
            {
                // Without a MeshItem, _isApplied is left unchanged.
                Debug.LogWarning("MeshItem missing");
            }
        }

        /// <summary>
        /// Destroys other DecalItems on the same GameObject that share any tag with this decal,
        /// ignoring case, and whose layer is within LayerConflictThreshold.
        /// </summary>
        public void RemoveConflictingDecals()
        {
            if (MeshItem == null)
            {
                Debug.LogWarning("Asking to RemoveConflictingDecals without a MeshItem");
                return;
            }
            
            HashSet<string> hs = new HashSet<string>();
            foreach (string tag in Tags)
            {
                hs.Add(tag.ToLower());
            }

            var decalItems = MeshItem.GetComponents<DecalItem>();
            // The loop walks backwards over a snapshot array. The break stops a decal that matches
            // on several tags from being destroyed more than once, and Unity's Object.Destroy
            // takes effect at the end of the frame.
            for (int i = decalItems.Length - 1; i >= 0; i--)
            {
                DecalItem decalItem = decalItems[i];
                if (decalItem == this)
                {
                    continue;
                }

                foreach (string tag in decalItem.Tags)
                {
                    if (hs.Contains(tag.ToLower()))
                    {
                        float diff = Mathf.Abs(decalItem.Layer - Layer);

                        if (diff < LayerConflictThreshold)
                        {
                            Object.Destroy(decalItem);
                            break;
                        }
                    }
                }
            }
        }

        // Color Interface
        public Color? GetColor(int submaterialSlot, int materialSlot = 0)
        {
            // Reads only the stored colors, not the materials, so it returns null for a slot never
            // applied or copied.
            if (!Colors.ContainsKey(submaterialSlot))
            {
                return null;
            }

            return Colors[submaterialSlot];
        }

        /// <summary>
        /// The color is stored even when no material takes it, and the return value tells whether
        /// any material did.
        /// </summary>
        public bool ApplyColor(Color color, int submaterialSlot = 0, int materialSlot = 0)
        {
            Colors[submaterialSlot] = color;

            bool handled = ApplyColorInternal(color, submaterialSlot);
            
            Colors[submaterialSlot] = color;

            return handled;
        }

        /// <summary>
        /// Each decal material that has a color property for the slot gets the color and has its
        /// sub-material keyword turned on. It returns true if at least one material was changed.
        /// </summary>
        private bool ApplyColorInternal(Color color, int submaterialSlot)
        {
            bool handled = false;

            foreach (KeyValuePair<string, Material> kv in DecalMaterials)
            {
                string materialName = kv.Key;
                Material m = kv.Value;

                string cprop = MeshItem.GetSubMaterialColorProperty(m, submaterialSlot);
                if (cprop == null || ! m.HasProperty(cprop))
                {
                    continue;
                }

                m.SetColor(cprop, color);
                
                MeshItem.ToggleSubMaterialsKeyword(m, true);

                handled = true;
            }

            return handled;
        }

        /// <summary>
        /// Clears the slot's color to Color.clear and turns the keyword off in every material that
        /// has the property. It removes the stored slot even when no material handled it.
        /// </summary>
        public bool ClearColor(int subMaterialSlot = 0, int materialSlot = 0)
        {
            bool handled = false;
            foreach (KeyValuePair<string, Material> kv in DecalMaterials)
            {
                string materialName = kv.Key;
                Material m = kv.Value;

                string cprop = MeshItem.GetSubMaterialColorProperty(m, subMaterialSlot);
                if (cprop == null || ! m.HasProperty(cprop))
                {
                    continue;
                }

                m.SetColor(cprop, Color.clear);
                MeshItem.ToggleSubMaterialsKeyword(m, false);
                
                handled = true;
            }

            if (Colors.ContainsKey(subMaterialSlot))
            {
                Colors.RemoveKey(subMaterialSlot);
            }
            
            return handled;
        }

        /// <summary>
        /// Pushes each stored slot color into the current DecalMaterials. Return values are
        /// dropped, so slots that no material takes stay stored.
        /// </summary>
        public void SyncColorsIntoMaterial()
        {
            foreach (KeyValuePair<int, Color> kv in Colors)
            {
                int slot = kv.Key;
                Color color = kv.Value;
                
                ApplyColorInternal(color, slot);
            }
        }
        
        /// <summary>
        /// A negative slot scans slots 0 through 15 inclusive, while slot 3 reads only slot 3. When
        /// several materials give a color for one slot, the last material read wins. It returns
        /// true if any color was found.
        /// </summary>
        public bool CopyMaterialIntoColorData(int subMaterialSlot = -1, int materialSlot = -1)
        {
            bool sampledColors = false;
            
            foreach (KeyValuePair<string, Material> kv in DecalMaterials)
            {
                string materialName = kv.Key;
                Material material = kv.Value;
                
                // A null material is logged and skipped, and the other materials are still read.
                if (material == null)
                {
                    Debug.LogError("Material must not be null for a decal, can't copy colors");
                    continue;
                }
                
                int start = subMaterialSlot < 0 ? 0 : subMaterialSlot;
                int end =  subMaterialSlot < 0 ? 15 : subMaterialSlot;
                
                for (int i = start; i <= end; i++)
                {
                    Color? color = MeshItem.GetSubMaterialColor(material, i);
                    if (color != null)
                    {
                        Colors[i] = color.Value;
                    }
                    
                    if (sampledColors == false && color != null)
                    {
                        sampledColors = true;
                    }
                }
            }

            return sampledColors;
        }

        public List<List<Color>> GetColorPaletteOptions(int subMaterialSlot)
        {
            List<List<Color>> result = new List<List<Color>>();

            // Reads the palette stored at that submesh slot and returns each option's color list
            // in stored order.
            foreach (ColorPaletteItem colorPaletteItem in ColorPalettes[subMaterialSlot].ColorPaletteOptions)
            {
                result.Add(colorPaletteItem.ColorOption);
            }

            return result;
        }

        public int GetColorOptionCount(int subMaterialSlot)
        {
            return ColorPalettes[subMaterialSlot].ColorRegionCount;
        }

        internal void InitializeColorPaletteOptions(int totalSubmeshCount)
        {
            // Replaces the list with an empty one. The argument only sets capacity, so Count stays
            // 0 until data is inserted.
            ColorPalettes = new List<ColorPaletteDataContainer>(totalSubmeshCount);
        }
        
        internal void InsertColorPaletteOptionData(int subMeshSlot, Material material, ColorPaletteDataContainer colorPaletteData)
        {
            if (colorPaletteData != null)
            {
                // The list grows with null entries as needed, so each list position matches its
                // submesh slot whatever the insert order, and null data is skipped.
                while (ColorPalettes.Count <= subMeshSlot)
                {
                    ColorPalettes.Add(null);
                }
                // Inserting slot 2 into an empty list appends null three times and then stores the
                // data at index 2, giving Count 3.
                ColorPalettes[subMeshSlot] = colorPaletteData;
            }
        }
        
        /// <summary>
        /// Counts list positions including null gaps, so after inserts it equals the highest
        /// inserted slot plus one.
        /// </summary>
        public int GetMaterialCount()
        {
            return ColorPalettes.Count;
        }

        #endregion
    }
}
