/*
 * Stores IP addresses under domain names in a tree keyed by domain labels in reverse order, so
 * "a.example.com" sits under com, then example, then a. Adding walks or creates that label path
 * and puts addresses in the last node's set. Lookups walk the same path and gather addresses from
 * that node and all its descendants, so asking for a parent domain also returns its subdomains'
 * addresses. Labels compare case-insensitively with ordinal rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DomainRouting;
using TreeCollections;
using UnifiedSDK.Tunnel.Model.Common;
namespace DomainRouting
{
	internal sealed class DomainAddressMap : IEnumerable<IPAddress>, IEnumerable
	{
		private readonly KeyTree<string, HashSet<IPAddress>> tree;

		public DomainAddressMap()
		{
			tree = new KeyTree<string, HashSet<IPAddress>>(StringComparer.OrdinalIgnoreCase);
		}

		public void Add(string domain, IPAddress address)
		{
			IEnumerable<string> source = domain.Split('.').Reverse();
			ITreeContainer<string, HashSet<IPAddress>> current = tree.Root;
			foreach (string item in source)
			{
				ITreeNode<string, HashSet<IPAddress>> child;
				// Missing intermediate labels get empty sets, so a parent domain exists as soon as
				// any subdomain is added.
				current = (current.TryGetChild(item, out child) ? child : current.AddChild(item, new HashSet<IPAddress>()));
			}
			if (current is ITreeNode<string, HashSet<IPAddress>> node)
			{
				node.Value.Add(address);
			}
		}

		public void Add(string domain, IEnumerable<IPAddress> addresses)
		{
			IEnumerable<string> enumerable = domain.Split('.').Reverse();
			ITreeContainer<string, HashSet<IPAddress>> current = tree.Root;
			foreach (string item in enumerable)
			{
				ITreeNode<string, HashSet<IPAddress>> child;
				current = (current.TryGetChild(item, out child) ? child : current.AddChild(item, new HashSet<IPAddress>()));
			}
			if (current is ITreeNode<string, HashSet<IPAddress>> node)
			{
				foreach (IPAddress item2 in addresses)
				{
					node.Value.Add(item2);
				}
			}
		}

		public bool Remove(string domain)
		{
			if (TryFindNode(domain, out ITreeNode<string, HashSet<IPAddress>> node))
			{
				// Removing through the parent drops the node together with every descendant
				// domain.
				return node.Parent.Remove(node.Key);
			}
			return false;
		}

		public void Clear()
		{
			tree.Clear();
		}

		public IEnumerable<IPAddress> GetAddresses(string domain)
		{
			if (TryFindNode(domain, out ITreeNode<string, HashSet<IPAddress>> node))
			{
				// Distinct is needed because one address can be stored at several levels of the
				// same subtree.
				return CollectAddresses(node).Distinct();
			}
			return Enumerable.Empty<IPAddress>();
		}

		public IEnumerator<IPAddress> GetEnumerator()
		{
			// Whole-map enumeration does not deduplicate, so an address stored under two domains
			// is yielded twice.
			return tree.Children.SelectMany(CollectAddresses).GetEnumerator();
		}

		private static IEnumerable<IPAddress> CollectAddresses(ITreeNode<string, HashSet<IPAddress>> node)
		{
			foreach (IPAddress address in node.Value)
			{
				yield return address;
			}
			// Depth-first: a node's own addresses come before those of its subdomains.
			foreach (IPAddress address in node.Children.SelectMany(CollectAddresses))
			{
				yield return address;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private bool TryFindNode(string domain, out ITreeNode<string, HashSet<IPAddress>> node)
		{
			IEnumerable<string> enumerable = domain.Split('.').Reverse();
			ITreeContainer<string, HashSet<IPAddress>> current = tree.Root;
			foreach (string item in enumerable)
			{
				// Any missing label fails the lookup; there is no fallback to the nearest existing
				// parent.
				if (!current.TryGetChild(item, out ITreeNode<string, HashSet<IPAddress>> child))
				{
					node = null;
					return false;
				}
				current = child;
			}
			// Split always returns at least one label, so the loop moved past the root and this
			// cast holds.
			node = (ITreeNode<string, HashSet<IPAddress>>)current;
			return true;
		}
	}

	/// <summary>
	/// The root and every node share these child operations; nodes add parent, key and value.
	/// </summary>
	internal interface ITreeContainer<TKey, TValue>
	{
		IEnumerable<ITreeNode<TKey, TValue>> Children { get; }

		ITreeNode<TKey, TValue> AddChild(TKey key, TValue value);

		bool Remove(TKey key);

		bool TryGetChild(TKey key, out ITreeNode<TKey, TValue> child);
	}

	internal interface ITreeNode<TKey, TValue> : ITreeContainer<TKey, TValue>
	{
		ITreeContainer<TKey, TValue> Parent { get; }

		TKey Key { get; }

		TValue Value { get; }
	}
}
namespace TreeCollections
{
	internal interface IObservableValue<TValue>
	{
		event ValueEventHandler<TValue> ValueChanged;

		TValue Value { get; set; }
	}
}
