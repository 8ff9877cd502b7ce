/*
 * Decides which worn items an incoming item evicts, and builds a layering graph of figure, cloth
 * and hair items under the avatar's base figure. AddItem asks CheckForEviction for items that
 * share the new item's HELZBias and at least one HELRegions entry, then removes them through the
 * avatar's CompoundManager. GenerateHELGraph groups items by HELZBias and inserts them in
 * ascending bias order through AddToGraph, which nests each item below lower-bias items it
 * overlaps. The finished HELGraph replaces the avatar's HelGraph. HELGraph keeps its edges in a
 * flat list and compares ids on both sides after BradazaUtils.Scrub.
 */
using System;
using System.Collections.Generic;
using Bradaza.Utils;
using UnityEngine;
using Bradaza.Core;
using Bradaza.Asset;

namespace Bradaza.Eviction
{
    internal static class ALEManager
    {
        /// <summary>
        /// Builds a new list of 33 region names on each call, in a fixed order, so a caller can
        /// change its copy without affecting later calls.
        /// </summary>
        public static List<string> Regions()
        {
            List<string> regex = new List<string>();
            regex.Add("HEAD");
            regex.Add("FACE");
            regex.Add("NECK");
            regex.Add("LEFT SHOULDER");
            regex.Add("LEFT UPPER ARM");
            regex.Add("LEFT ELBOW");
            regex.Add("LEFT UPPER FOREARM");
            regex.Add("LEFT LOWER FOREARM");
            regex.Add("LEFT HAND");
            regex.Add("RIGHT SHOULDER");
            regex.Add("RIGHT UPPER ARM");
            regex.Add("RIGHT ELBOW");
            regex.Add("RIGHT UPPER FOREARM");
            regex.Add("RIGHT LOWER FOREARM");
            regex.Add("RIGHT HAND");
            regex.Add("UPPER TORSO");
            regex.Add("LOWER TORSO");
            regex.Add("HIGH WAIST");
            regex.Add("LOW WAIST");
            regex.Add("PELVIS");
            regex.Add("LEFT UPPER THIGH");
            regex.Add("LEFT LOWER THIGH");
            regex.Add("LEFT KNEE");
            regex.Add("LEFT UPPER CALF");
            regex.Add("LEFT LOWER CALF");
            regex.Add("LEFT FOOT");
            regex.Add("RIGHT UPPER THIGH");
            regex.Add("RIGHT LOWER THIGH");
            regex.Add("RIGHT KNEE");
            regex.Add("RIGHT UPPER CALF");
            regex.Add("RIGHT LOWER CALF");
            regex.Add("RIGHT FOOT");
            regex.Add("EYEBROWS");
            return regex;
        }

        public static bool Authenticate(string _avatarguid, string _itemguid)
        {
            return true; //currently no authentication is implemented.
        }

        /// <summary>
        /// Only removes the items that clash with _item; it does not add _item to the avatar
        /// itself.
        /// </summary>
        public static void AddItem(AvatarItem _avit, CompoundItem _item)
        {
            if (!Authenticate(_avit.BradazaGuid, _item.BradazaGuid))
            {
                string msg = "There was an authentication issue between " + _avit.BradazaName + " and " + _item.BradazaName;
                throw new Exception(msg);
            }

            // Collecting the clashes first keeps the removals out of the loop over ContentList
            // inside CheckForEviction.
            List<CompoundItem> removes = CheckForEviction(_avit, _item);
            
            foreach(var re in removes)
            {
                _avit.CompoundManager.RemoveCompoundItem(re.BradazaInstanceId, true, true);
            }
        }

        /// <summary>
        /// Rebuilds the graph from scratch on every call rather than updating the existing
        /// HelGraph.
        /// </summary>
        public static void GenerateHELGraph(AvatarItem _avit)
        {
            CompoundItem figure = _avit.BodyManager.BaseFigure;

            // With no base figure, the avatar's previous HelGraph is left as it was.
            if (figure == null) return;
            
            HELGraph graf = new HELGraph();

            var sortDict = GenerateSortDictionary(_avit);

            // Biases are visited in ascending order, so lower layers are already in the graph when
            // higher ones look for a parent. Only biases 0 to 31 are visited, so items with any
            // other HELZBias stay out of the graph. Example: a shirt at bias 2 becomes a child of
            // the figure, then a jacket at bias 5 that also covers UPPER TORSO nests under the
            // shirt.
            for(int i = 0; i < 32; i++)
            {
                if(sortDict.ContainsKey(i))
                {
                    foreach(var it in sortDict[i])
                    {
                        // The figure is a FigureItem and so appears in sortDict; it is skipped to
                        // avoid an edge from the root to itself.
                        if (it.BradazaInstanceId == figure.BradazaInstanceId) continue;

                        AddToGraph(graf, figure, it);
                    }
                }
            }
            _avit.HelGraph = graf;
        }

        /// <summary>
        /// Descends from _root into every direct child that has a lower HELZBias and shares a
        /// region with _add. _add can therefore end up with several parents. It attaches directly
        /// to _root only when no such child exists.
        /// </summary>
        static void AddToGraph(HELGraph _graf, CompoundItem _root, CompoundItem _add)
        {
            bool add = true;
            if (_graf.ContainsAsParent(_root))
            {
                List<CompoundItem> dirch  = _graf.GetDirectChildren(_root.BradazaInstanceId);
                foreach(var it in dirch)
                {
                    // The comparison is strict, so two items with equal bias stay siblings rather
                    // than nesting. Example: two bias-3 items below the figure both become
                    // children of the figure.
                    if(it.HELZBias<_add.HELZBias && RegionOverlap(it, _add))
                    {
                        AddToGraph(_graf, it, _add);
                        add = false;
                    }
                }
            }
            
            if (add && !_graf.ContainsEdge(_root.BradazaInstanceId, _add.BradazaInstanceId)) _graf.AddEdge(new HELGraphEdge(_root, _add));
        }

        /// <summary>
        /// Any item type in ContentList is considered here, unlike the graph, which takes only
        /// figure, cloth and hair items. Example: the new item has bias 3 and covers {HEAD}. An
        /// existing bias-3 item covering {HEAD, FACE} is returned. A bias-3 item covering only
        /// {LEFT HAND} is kept, and so is a bias-4 item covering {HEAD}.
        /// </summary>
        public static List<CompoundItem> CheckForEviction(AvatarItem _avit, CompoundItem _new)
        {
            List<CompoundItem> retVal = new List<CompoundItem>();

            foreach (CompoundItem it in _avit.CompoundManager.ContentList.Values)
            {
                // Matches on either the Bradaza id or the Unity instance id, so a re-added copy
                // of the same instance is not evicted.
                if (it.BradazaInstanceId == _new.BradazaInstanceId || it.GetInstanceID() == _new.GetInstanceID())
                {
                    Debug.LogWarning("Asking to evict same item, shouldn't be");
                    continue;
                }
                if (it.HELZBias == _new.HELZBias && RegionOverlap(it, _new))
                {
                    retVal.Add(it);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Uses exact type equality, so subclasses of FigureItem, ClothItem or HairItem are left
        /// out. Each bias key maps to its items in ContentList order.
        /// </summary>
        static Dictionary<int, List<CompoundItem>> GenerateSortDictionary(AvatarItem _avit)
        {
            Dictionary<int, List<CompoundItem>> retVal = new Dictionary<int, List<CompoundItem>>();

            foreach (CompoundItem it in _avit.CompoundManager.ContentList.Values)
            {
                if (it.GetType() == typeof(FigureItem) || it.GetType() == typeof(ClothItem) || it.GetType() == typeof(HairItem))
                {
                    if (!retVal.ContainsKey(it.HELZBias)) retVal.Add(it.HELZBias, new List<CompoundItem>());
                    retVal[it.HELZBias].Add(it);
                }
            }
            return retVal;
        }

        /// <summary>
        /// True when the two items share at least one region string, compared with the default
        /// case-sensitive string equality. If either list is empty, the result is false.
        /// </summary>
        static bool RegionOverlap(CompoundItem _a, CompoundItem _b)
        {
            HashSet<string> A = new HashSet<string>(_a.HELRegions);
            HashSet<string> B = new HashSet<string>(_b.HELRegions);

            return A.Overlaps(B);
        }
    }

    /// <summary>
    /// Every lookup is a linear scan of EdgeList. Ids that differ only in what BradazaUtils.Scrub
    /// changes are treated as the same node.
    /// </summary>
    [Serializable]
    class HELGraph
    {
        public List<HELGraphEdge> EdgeList;

        internal HELGraph() => EdgeList = new List<HELGraphEdge>();

        /// <summary>
        /// Matches the id on either end of any edge, so a node appears here whether it is a parent
        /// or a child.
        /// </summary>
        internal bool Contains(string _instanceId)
        {
            foreach (HELGraphEdge ale in EdgeList)
            {
                if (BradazaUtils.Scrub(ale.ParentInstanceId) == BradazaUtils.Scrub(_instanceId) || BradazaUtils.Scrub(ale.ChildInstanceId) == BradazaUtils.Scrub(_instanceId)) return true;
            }
            return false;
        }

        public List<CompoundItem> GetDirectChildren(string _instanceId)
        {
            List<CompoundItem> retVal = new List<CompoundItem>();
            foreach (HELGraphEdge ale in EdgeList)
            {
                if(BradazaUtils.Scrub(ale.ParentInstanceId) == BradazaUtils.Scrub(_instanceId)) retVal.Add(ale.ChildNode);                
            }
            return retVal;
        }

        public List<HELGraphEdge> GetDirectParentEdges(string _instanceId)
        {
            List<HELGraphEdge> retVal = new List<HELGraphEdge>();
            foreach (HELGraphEdge ale in EdgeList)
            {
                if (BradazaUtils.Scrub(ale.ChildInstanceId) == BradazaUtils.Scrub(_instanceId)) retVal.Add(ale);
            }
            return retVal;
        }

        public List<HELGraphEdge> GetDirectChildrenEdges(string _instanceId)
        {
            List<HELGraphEdge> retVal = new List<HELGraphEdge>();
            foreach (HELGraphEdge ale in EdgeList)
            {
                if (BradazaUtils.Scrub(ale.ParentInstanceId) == BradazaUtils.Scrub(_instanceId)) retVal.Add(ale);
            }
            return retVal;
        }

        public List<CompoundItem> GetParents(string _instanceId)
        {
            List<CompoundItem> retVal = new List<CompoundItem>();
            foreach(HELGraphEdge ale in EdgeList)
            {
                if (BradazaUtils.Scrub(ale.ChildInstanceId) == BradazaUtils.Scrub(_instanceId)) retVal.Add(ale.ParentNode);
            }
            return retVal;
        }

        /// <summary>
        /// Works depth-first by recursion. A descendant that can be reached through more than one
        /// parent is listed once for each path.
        /// </summary>
        public List<CompoundItem> GetAllChildren(string _instanceId)
        {
            List<CompoundItem> retVal = new List<CompoundItem>();
            foreach (HELGraphEdge ale in EdgeList)
            {
                if (BradazaUtils.Scrub(ale.ParentInstanceId) == BradazaUtils.Scrub(_instanceId))
                {
                    retVal.Add(ale.ChildNode);
                    retVal.AddRange(GetAllChildren(ale.ChildInstanceId));
                }
            }
            return retVal;
        }

        public bool ContainsEdge(string _parentInstanceId, string _childInstanceId)
        {
            foreach (HELGraphEdge ale in EdgeList)
            {
                if (BradazaUtils.Scrub(ale.ParentInstanceId) == BradazaUtils.Scrub(_parentInstanceId) && BradazaUtils.Scrub(ale.ChildInstanceId) == BradazaUtils.Scrub(_childInstanceId))
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsAsParent(CompoundItem _it)
        {
            foreach(HELGraphEdge ale in EdgeList)
            {
                if (BradazaUtils.Scrub(ale.ParentInstanceId) == BradazaUtils.Scrub(_it.BradazaInstanceId)) return true;
            }
            return false;
        }

        public bool ContainsAsChild(CompoundItem _it)
        {
            foreach (HELGraphEdge ale in EdgeList)
            {
                if (BradazaUtils.Scrub(ale.ChildInstanceId) == BradazaUtils.Scrub(_it.BradazaInstanceId)) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when no edge joins the pair.
        /// </summary>
        public HELGraphEdge GetEdge(string _parentInstanceId, string _childInstanceId)
        {
            foreach (HELGraphEdge ale in EdgeList)
            {
                if (BradazaUtils.Scrub(ale.ParentInstanceId) == BradazaUtils.Scrub(_parentInstanceId) && BradazaUtils.Scrub(ale.ChildInstanceId) == BradazaUtils.Scrub(_childInstanceId))
                {
                    return ale;
                }
            }
            return null;
        }

        /// <summary>
        /// Skips a pair that is already present, so each parent and child pair is stored at most
        /// once when edges are added through this method.
        /// </summary>
        public void AddEdge(HELGraphEdge _ale)
        {
            if (!ContainsEdge(_ale.ParentInstanceId, _ale.ChildInstanceId)) EdgeList.Add(_ale);
        }

        /// <summary>
        /// Does nothing when no such edge exists.
        /// </summary>
        public void RemoveEdge(string _parentInstanceId, string _childInstanceId)
        {
            HELGraphEdge ale = GetEdge(_parentInstanceId, _childInstanceId);
            if (ale != null) EdgeList.Remove(ale);
        }
    }

    /// <summary>
    /// The ids are read from the items once, at construction, and every HELGraph lookup compares
    /// against these stored ids rather than the live items.
    /// </summary>
    [Serializable]
    class HELGraphEdge
    {
        public CompoundItem ParentNode;
        public CompoundItem ChildNode;
        public string ParentInstanceId;
        public string ChildInstanceId;

        internal HELGraphEdge(CompoundItem _parent, CompoundItem _child)
        {
            ParentNode = _parent;
            ChildNode = _child;
            ParentInstanceId = ParentNode.BradazaInstanceId;
            ChildInstanceId = ChildNode.BradazaInstanceId;
        }
    }
}
