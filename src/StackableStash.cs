using System.Collections.Generic;
using System.Linq;
using PerfectRandom.Sulfur.Core.Items;

namespace OilCabinet;

// Définition d'un meuble : identifiant, objets exposés dans l'ordre des cases et poses par défaut.
internal sealed class StackableStash
{
    private readonly string[] items;
    private readonly Dictionary<string, string> placements;

    internal StackableStash(string id, string[] items, Dictionary<string, string> placements)
    { Id = id; this.items = items; this.placements = placements; }

    internal readonly string Id;

    // "X Y Z yaw"; an anchor without a pose of its own gets the cabinet to the chest's left.
    internal string DefaultPlacement(string anchor) => placements.TryGetValue(anchor, out string pose) ? pose : "-1.2 0 0 0";

    // Items looked up by name in slot order; one the database lacks is null and keeps its slot.
    internal ItemDefinition[] ShelfItems(List<ItemDefinition> definitions) =>
        items.Select(name => definitions.FirstOrDefault(d => d != null && d.name == name)).ToArray();
}
