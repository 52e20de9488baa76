// Stand-in for the game (PerfectRandom.Sulfur.Core, .Items, .World), written for this project from the plug-in's calls.
using System.Collections.Generic;
using PerfectRandom.Sulfur.Core.Items;
using UnityEngine;

namespace PerfectRandom.Sulfur.Core
{
    public sealed class AsyncAssetLoading : MonoBehaviour { public bool loadingDone; public ItemDatabase itemDatabase; }

    // The game calls Interact when the player uses it.
    public class Interactable : MonoBehaviour { public Transform aimPoint; public virtual void Interact() { } }
}

namespace PerfectRandom.Sulfur.Core.Items
{
    public sealed class ItemDefinition : Object { public Sprite artwork; }

    public sealed class ItemDatabase { public readonly List<ItemDefinition> items = new(); public List<ItemDefinition> GetRawList() => items; }

    // The player's inventory: how many of each item they carry.
    public sealed class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemDefinition, int> counts = new();
        public int Count(ItemDefinition item) => counts.TryGetValue(item, out int count) ? count : 0;
        public void Add(ItemDefinition item, int count) => counts[item] = Count(item) + count;
    }
}

namespace PerfectRandom.Sulfur.Core.World
{
    public class StashChest : Interactable { public override void Interact() => Debug.Log("[Jeu] Le coffre de réserve du jeu s'ouvre."); }
}
