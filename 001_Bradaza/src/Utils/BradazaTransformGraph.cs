/*
 * Holds a graph of BradazaTransform nodes twice over: in a serializable dictionary keyed by
 * string, and in a list kept in first-insertion order. The string indexer's setter writes both,
 * appending new keys to the list and overwriting existing ones in their slot. After Unity
 * deserializes the graph, each node is re-linked to its parent through parentId, and Clone repeats
 * that re-linking on fresh copies. Enumeration yields nodes in the dictionary's slot order, while
 * GetBySlot and GetSlotFromId index the list.
 */
using Bradaza.Serialization;
using System.Collections.Generic;
using UnityEngine;
 

namespace Bradaza.Utils
{
    /// <summary>
    /// Bradaza Transform graph
    /// </summary>
    [System.Serializable]
    public class BradazaTransformGraph : ISerializationCallbackReceiver, IEnumerable<BradazaTransform>
    {
        public string id;
        [SerializeField]
        protected SerializableDictionarySBradazaTransform _nodes = new SerializableDictionarySBradazaTransform();

        [SerializeField]
        protected List<BradazaTransform> _nodesInOrder = new List<BradazaTransform>();

        public BradazaTransformGraph() { }

        /// <summary>
        /// No range check here; an index outside 0..Count-1 throws from the List indexer.
        /// </summary>
        public BradazaTransform GetBySlot(int i)
        {
            return _nodesInOrder[i];
        }

        /// <summary>
        /// Linear ordinal match on each node's id field rather than on the dictionary key; logs a
        /// warning and returns -1 when nothing matches.
        /// </summary>
        public int GetSlotFromId(string id)
        {
            var count = _nodesInOrder.Count;

            for (int i = 0; i < count; i++)
            {
                var at = _nodesInOrder[i];

                if (string.CompareOrdinal(at.id, id) == 0)
                {
                    return i;
                }
            }

            Debug.LogWarning("No transform found for id: " + id);

            return -1;
        }

        /// <summary>
        /// Clone this instance.
        /// 
        /// Copies the values of every transform into a new graph and then re-links each copy to its parent.
        /// </summary>
        public BradazaTransformGraph Clone()
        {
            BradazaTransformGraph g = new BradazaTransformGraph();
            g.id = id;

            // The first pass copies every node into g under its own id, so all parents exist
            // before the second pass links them.
            foreach (var v in this)
            {
                BradazaTransform at = new BradazaTransform();
                at.CopyValues(v);
                g[at.id] = at;
            }

            foreach (var v in g)
            {
                if (string.IsNullOrEmpty(v.parentId))
                    continue;

                v.Frozen = true;
                // The parent is looked up in g, so the copies point at other copies and not at
                // nodes of this graph.
                v.parent = g[v.parentId];
                v.Frozen = false;
            }

            return g;
        }

        public BradazaTransform root
        {
            get
            {
                if (Count > 0)
                {
                    var t = _nodes.GetFromSlot(0);

                    // Takes whichever node sits in slot 0 of _nodes and returns that node's root.
                    return t.Second.root;
                }
                return null;
            }
        }

        public BradazaTransform this[string guid]
        {
            get { return _nodes[guid]; }
            set
            {

                // A new key appends to the list; an existing key is replaced in place at the slot
                // holding the old node's id, so re-setting "b" in [a,b,c] keeps it at slot 1. If
                // that id is not in the list, only _nodes changes.
                if (!_nodes.ContainsKey(guid))
                {
                    _nodesInOrder.Add(value);
                }
                else
                {
                    int slot = GetSlotFromId(_nodes[guid].id);
                    if (slot >= 0)
                    {
                        _nodesInOrder[slot] = value;
                    }
                }

                _nodes[guid] = value;
            }
        }

        public int Count => _nodes.Count;

        public bool ContainsKey(string guid) => _nodes.ContainsKey(guid);

        public bool ContainsValue(BradazaTransform node) => _nodes.ContainsValue(node);

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            foreach (var kvp in _nodes)
            {
                BradazaTransform node = kvp.Value;

                // A null or empty parentId marks a root, which has no parent to re-link.
                if (string.IsNullOrEmpty(node.parentId))
                {
                    continue;
                }

                node.SetParentInPlace(_nodes[node.parentId]);
            }
        }

        //
        //Iterators
        //
        System.Collections.IEnumerator GetEnumeratorGeneric() => _nodes.GetEnumerator();

        /// <summary>
        /// Non-generic enumeration yields the dictionary's KeyValuePair items, not the nodes
        /// themselves.
        /// </summary>
        System.Collections.IEnumerator
            System.Collections.IEnumerable.GetEnumerator() => GetEnumeratorGeneric();

        public IEnumerator<BradazaTransform> GetEnumerator() => new GraphEnumerator(_nodes);


        private class GraphEnumerator : IEnumerator<BradazaTransform>
        {
            SerializableDictionarySBradazaTransform _nodes2;
            System.Collections.IEnumerator _enumerator;
            BradazaTransform _current;

            public GraphEnumerator(SerializableDictionarySBradazaTransform nodes2)
            {
                _nodes2 = nodes2;
                _enumerator = _nodes2.GetEnumerator();
            }

            public void Reset() { _enumerator.Reset(); }

            public BradazaTransform Current
            {
                get
                {
                    // Unboxes the KeyValuePair produced by the dictionary's enumerator and exposes
                    // its node.
                    _current = ((KeyValuePair<string, BradazaTransform>)_enumerator.Current).Value;
                    return _current;
                }
            }

            object System.Collections.IEnumerator.Current => _current;

            public bool MoveNext()
            {
                return _enumerator.MoveNext();
            }

            public void Dispose() { }
        }
    }
}
