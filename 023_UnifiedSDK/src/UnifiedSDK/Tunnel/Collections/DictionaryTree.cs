/*
 * Stores values in a tree where each level is a dictionary from key to child node, so lookups,
 * adds and removals act only on the direct children of one level. The outer class delegates every
 * operation to a hidden root level. Each node derives from the level type, so it is itself a level
 * with its own children dictionary. The comparer given at construction is passed down to every
 * node created, so key matching is the same at all depths.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnifiedSDK.Tunnel.Collections.Abstractions;

namespace UnifiedSDK.Tunnel.Collections
{
    internal sealed class DictionaryTree<TKey, TValue> : ITree<TKey, TValue>
    {
        private readonly TreeLevel root;

        public DictionaryTree(IEqualityComparer<TKey> comparer)
        {
            this.root = new TreeLevel(comparer);
        }

        /// <summary>
        /// Returns the internal root level, not this object; top-level nodes report that same level
        /// as their Parent.
        /// </summary>
        public ITree<TKey, TValue> Root
        {
            get { return this.root; }
        }

        public IEnumerable<ITreeNode<TKey, TValue>> Children
        {
            get { return this.root.Children; }
        }

        public void Clear()
        {
            this.root.Clear();
        }

        public ITreeNode<TKey, TValue> Add(TKey key, TValue value)
        {
            return this.root.Add(key, value);
        }

        public bool Remove(TKey key)
        {
            return this.root.Remove(key);
        }

        public bool TryGetValue(TKey key, out ITreeNode<TKey, TValue> node)
        {
            return this.root.TryGetValue(key, out node);
        }

        /// <summary>
        /// One level of the tree; keys are unique per level, so the same key may appear under
        /// different parents.
        /// </summary>
        private class TreeLevel : ITree<TKey, TValue>
        {
            private readonly Dictionary<TKey, TreeNode> children;

            public TreeLevel(IEqualityComparer<TKey> comparer)
            {
                this.children = new Dictionary<TKey, TreeNode>(comparer);
            }

            /// <summary>
            /// Enumerates in dictionary order, which is not guaranteed to match insertion order.
            /// </summary>
            public IEnumerable<ITreeNode<TKey, TValue>> Children
            {
                get { return this.children.Values; }
            }

            public void Clear()
            {
                this.children.Clear();
            }

            /// <summary>
            /// Dictionary.Add throws ArgumentException for a key already at this level, so an
            /// existing node is never replaced. The new node inherits this level's comparer and
            /// records this level as its parent.
            /// </summary>
            public ITreeNode<TKey, TValue> Add(TKey key, TValue value)
            {
                var node = new TreeNode(this, this.children.Comparer, key, value);
                this.children.Add(key, node);
                return node;
            }

            /// <summary>
            /// Dropping a node also drops its whole subtree from this tree. Returns false when the
            /// key is not at this level.
            /// </summary>
            public bool Remove(TKey key)
            {
                return this.children.Remove(key);
            }

            /// <summary>
            /// Searches this level only, not descendants; node is null on a miss.
            /// </summary>
            public bool TryGetValue(TKey key, out ITreeNode<TKey, TValue> node)
            {
                TreeNode found;
                if (this.children.TryGetValue(key, out found))
                {
                    node = found;
                    return true;
                }
                node = null;
                return false;
            }
        }

        /// <summary>
        /// A child entry that is also a level holding its own children; its key, value and parent
        /// are fixed at creation.
        /// </summary>
        [DebuggerDisplay("{Key}")]
        private sealed class TreeNode : TreeLevel, ITreeNode<TKey, TValue>, ITree<TKey, TValue>
        {
            private readonly ITree<TKey, TValue> parent;
            private readonly TKey key;
            private readonly TValue value;

            public TreeNode(ITree<TKey, TValue> parent, IEqualityComparer<TKey> comparer, TKey key, TValue value)
                : base(comparer)
            {
                this.parent = parent;
                this.key = key;
                this.value = value;
            }

            public ITree<TKey, TValue> Parent
            {
                get { return this.parent; }
            }

            public TKey Key
            {
                get { return this.key; }
            }

            public TValue Value
            {
                get { return this.value; }
            }
        }
    }
}
