/*
 * Replaces the game's stash for cabinets. A Harmony prefix on StashChest.Interact lets ordinary
 * chests through and, for objects carrying this component, calls Open instead. Open builds a
 * canvas with a caption and two rows of cells, one cell per shelf item the database has. It also
 * binds one config entry per item that holds the count kept in the cabinet. A click moves all, or
 * one, of an item between that entry and the player's Inventory, saves the config and rewrites
 * every count. Escape destroys the canvas and restores the cursor. Config must be set before the
 * first Interact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.World;
using UnityEngine;
using UnityEngine.UI;

namespace OilCabinet;

// Fenêtre ouverte en utilisant l'armoire : une rangée de cases pour ses piles, une pour celles du joueur.
[HarmonyPatch(typeof(StashChest), nameof(StashChest.Interact))]
public sealed class StashWindow : MonoBehaviour
{
    internal ConfigFile Config;
    private Dictionary<ItemDefinition, ConfigEntry<int>> kept;
    /// <summary>
    /// Shelf items present in the database, in slot order; a cell's Index points into this array,
    /// with the same index used in both rows.
    /// </summary>
    private ItemDefinition[] items;
    private Inventory inventory;
    private GameObject canvas;
    private Text caption;
    private (CursorLockMode, bool) cursor;

    // Harmony prefix: a cabinet opens this window instead of the game's stash.
    private static bool Prefix(StashChest __instance)
    {
        StashWindow window = __instance.GetComponent<StashWindow>();
        // Ordinary chests return true so the game's own Interact runs, while false skips it.
        if (window == null) return true;
        window.Open();
        return false;
    }

    internal void Open()
    {
        // While the window is open, a second Interact does nothing. After Escape, the destroyed
        // canvas compares equal to null, so the window can open again.
        if (canvas != null) return;
        StackableStash definition = GetComponent<CabinetShelfModel>().Definition;
        inventory = FindFirstObjectByType<Inventory>();
        // Items the database lacks get no cell.
        items = definition.ShelfItems(FindFirstObjectByType<AsyncAssetLoading>().itemDatabase.GetRawList()).Where(item => item != null).ToArray();
        // A name listed twice in the definition would give the same item twice and make
        // ToDictionary throw.
        kept = items.ToDictionary(item => item, item => Config.Bind("Stash." + definition.Id, item.name, 0, "Count kept in the cabinet."));
        // The cursor is freed while the window is open.
        cursor = (Cursor.lockState, Cursor.visible);
        Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
        canvas = new GameObject("OilCabinetStash");
        canvas.AddComponent<Canvas>(); canvas.AddComponent<GraphicRaycaster>(); canvas.AddComponent<VerticalLayoutGroup>();
        caption = Label(canvas.transform, CabinetText.StashTitle);
        // The cabinet's row first, then the player's.
        foreach (bool cabinet in new[] { true, false })
        {
            Transform row = Child<HorizontalLayoutGroup>(canvas.transform, "Rangée").transform;
            for (int i = 0; i < items.Length; i++)
            {
                StackCell cell = Child<StackCell>(row, items[i].name);
                cell.Index = i; cell.Icon = cell.gameObject.AddComponent<Image>(); cell.Icon.sprite = items[i].artwork;
                cell.Count = Label(cell.transform, "");
                cell.Enter = c => caption.text = items[c.Index].name;
                cell.Leave = c => caption.text = CabinetText.StashTitle;
                cell.Click = (c, one) => Move(items[c.Index], cabinet, one);
            }
        }
        Refresh();
    }

    private static T Child<T>(Transform parent, string name) where T : Component, new()
    { T part = new GameObject(name).AddComponent<T>(); part.transform.SetParent(parent, false); return part; }

    private static Text Label(Transform parent, string text)
    { Text label = Child<Text>(parent, "Texte"); label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); label.text = text; return label; }

    private void Move(ItemDefinition item, bool fromCabinet, bool one)
    {
        int available = fromCabinet ? kept[item].Value : inventory.Count(item);
        // With 5 in the cabinet, a full move takes 5 and a single move takes 1. A count of 0, or a
        // negative one from an edited file, moves nothing.
        int moved = one ? Math.Min(1, available) : available;
        if (moved <= 0) return;
        kept[item].Value += fromCabinet ? -moved : moved;
        inventory.Add(item, fromCabinet ? moved : -moved);
        Config.Save(); Refresh();
    }

    private void Refresh()
    {
        StackCell[] cells = canvas.transform.GetComponentsInChildren<StackCell>();
        for (int i = 0; i < cells.Length; i++)
        {
            ItemDefinition item = items[cells[i].Index];
            // Cells come depth-first, the cabinet's row before the player's. With six items,
            // indices 0 to 5 show config counts and 6 to 11 show the inventory.
            cells[i].Count.text = (i < items.Length ? kept[item].Value : inventory.Count(item)).ToString();
        }
    }

    private void OnGUI()
    {
        Event input = Event.current;
        if (canvas == null || input.type != EventType.KeyDown || input.keyCode != KeyCode.Escape) return;
        Destroy(canvas);
        (Cursor.lockState, Cursor.visible) = cursor;
        // Marks the event used so later OnGUI handlers ignore the same Escape.
        input.Use();
    }
}
