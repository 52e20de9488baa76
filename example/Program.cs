/*
 * Runs the plug-in outside the game from the command line. The constructor resets the engine and
 * builds a chest with a box mesh, a camera and a player inventory. It fills an item database from
 * the item arguments, points the config folder at args[0] and then adds the Plugin as a component.
 * Main passes each standard-input line to Run, which turns it into frames, key presses, an
 * Interact call or pointer events on StackCells. Only Show and errors produce output. The cabinet
 * exists only after a first "frame", when Plugin.Update copies the chest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.World;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace OilCabinet.Example;

// Hôte d'exemple : la scène du jeu, le plug-in créé comme BepInEx le fait, puis une commande par ligne.
internal sealed class HostScene
{
    internal readonly StashChest Chest;
    internal readonly Inventory Inventory;
    /// <summary>
    /// This is the database's own list, so anything added to it later is seen by both.
    /// </summary>
    internal readonly List<ItemDefinition> Items;
    /// <summary>
    /// The folder's oilcabinet.cfg, the same file the plug-in's ConfigFile reads and writes.
    /// </summary>
    internal readonly string ConfigPath;

    /// <summary>
    /// args[0] is the config folder, and each further argument is an item given as name or
    /// name:count.
    /// </summary>
    private static void Main(string[] args)
    { HostScene scene = new HostScene(args[0], args.Skip(1)); for (string line; (line = Console.ReadLine()) != null;) Console.Write(scene.Run(line)); }

    internal HostScene(string folder, IEnumerable<string> items)
    {
        // Destroys every object left by an earlier scene and rewinds the clock, so each HostScene
        // in one process starts alike.
        Engine.Reset();
        Chest = new GameObject("StashChest").AddComponent<StashChest>(); Inventory = new GameObject("Player").AddComponent<Inventory>();
        // Faces the chest's front from 2.5 m, level with the cabinet beside it.
        new GameObject("Main Camera").AddComponent<Camera>().transform.SetPositionAndRotation(
            new Vector3(1.3f, 0.5f, 2.5f), Quaternion.AngleAxis(180, Vector3.up));
        // Two opposite corners are enough: RecalculateBounds encapsulates them into a box centred
        // at (0, 0.4, 0) of size (1, 0.8, 0.6), and Renderer.bounds reads that box through the
        // MeshFilter.
        Mesh box = Chest.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-0.5f, 0, -0.3f), new Vector3(0.5f, 0.8f, 0.3f) } };
        box.RecalculateBounds();
        Chest.gameObject.AddComponent<MeshRenderer>(); Chest.gameObject.AddComponent<MeshCollider>();
        Chest.aimPoint = new GameObject("AimPoint").transform;
        Chest.aimPoint.SetParent(Chest.transform, false); Chest.aimPoint.localPosition = new Vector3(0, 0.4f, 0);
        AsyncAssetLoading loader = new GameObject("AsyncAssetLoading").AddComponent<AsyncAssetLoading>();
        // StashWindow.Open finds the item list through this component's database.
        loader.itemDatabase = new ItemDatabase(); loader.loadingDone = true;
        foreach (string[] part in items.Select(entry => entry.Split(':')))
        {
            // The pivot is at the bottom centre, and at 100 pixels per unit the sprite measures
            // 0.32 by 0.64.
            ItemDefinition item = new() { name = part[0], artwork = Sprite.Create(new Texture2D(32, 64), new Rect(0, 0, 32, 64), new Vector2(0.5f, 0)) };
            // "OilSmall:3" gives the player 3 and a bare name adds 0. An empty or non-numeric
            // count throws here, outside Run's catch.
            loader.itemDatabase.items.Add(item); Inventory.Add(item, part.Length > 1 ? int.Parse(part[1]) : 0);
        }
        Items = loader.itemDatabase.items;
        // Set before the Plugin is added, because the plug-in's constructor builds its ConfigFile
        // path from Paths.ConfigPath.
        ConfigPath = Path.Combine(Paths.ConfigPath = folder, Plugin.Guid + ".cfg");
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>
    /// Null until a frame has let Plugin.Update create the cabinet, so commands that use it before
    /// then end in the catch.
    /// </summary>
    internal CabinetShelfModel Cabinet => Object.FindFirstObjectByType<CabinetShelfModel>();
    // The cabinet's row first, then the player's.
    internal StackCell[] Cells => Object.FindObjectsByType<StackCell>(FindObjectsSortMode.None);

    internal string Run(string line)
    {
        // A blank line yields no words and falls to the null case, printing nothing.
        string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (word.FirstOrDefault())
            {
                case null: break;
                // "frame 3" runs three frames, and a count of 0 or less runs none.
                case "frame": for (int i = word.Length > 1 ? int.Parse(word[1]) : 1; i > 0; i--) Engine.Frame(); break;
                // Key names are case-sensitive KeyCode members, e.g. "key F6". Only a third word
                // "shift" sets the shift flag.
                case "key": Engine.Key(Enum.Parse<KeyCode>(word[1]), word.Length > 2 && word[2] == "shift"); break;
                case "show": return Show();
                // Goes through StashChest.Interact, so StashWindow's Harmony prefix decides
                // whether the window opens.
                case "interact": Cabinet.GetComponent<StashChest>().Interact(); break;
                // An index outside Cells throws, and the catch reports it.
                case "enter": Cells[int.Parse(word[1])].OnPointerEnter(new()); break;
                case "leave": Cells[int.Parse(word[1])].OnPointerExit(new()); break;
                // The button name is parsed ignoring case, so "right" works. A fourth word "drag"
                // marks the event as a drag.
                case "click": Cells[int.Parse(word[1])].OnPointerClick(new() { button = Enum.Parse<PointerEventData.InputButton>(word[2], true),
                    dragging = word.Length > 3 && word[3] == "drag" }); break;
                default: return "commande inconnue : " + line + "\n";
            }
        }
        catch (Exception e) { return "erreur : " + e.Message + "\n"; }
        // Every command except show prints nothing when it succeeds.
        return "";
    }

    private string Show()
    {
        StringBuilder s = new StringBuilder();
        CabinetShelfModel cabinet = Cabinet;
        s.AppendLine($"armoire : {cabinet.transform.position} vers {cabinet.transform.forward}");
        // The cabinet's own renderer (no parent) reports whether it is drawn. Child renderers
        // report their local position, labelled as the board when named Planche.
        foreach (Renderer r in cabinet.GetComponentsInChildren<Renderer>())
            s.AppendLine(r.transform.parent == null ? "coffre dessiné : " + (r.enabled && !r.forceRenderingOff ? "oui" : "non")
                : (r.name == "Planche" ? "planche " : "image " + r.name + " ") + r.transform.localPosition);
        foreach (BoxCollider b in cabinet.GetComponentsInChildren<BoxCollider>()) s.AppendLine($"boîte : {b.center} taille {b.size}");
        s.AppendLine("visée : " + cabinet.GetComponent<StashChest>().aimPoint.position);
        // Holds the texts of the last OnGUI pass: either the Repaint that ends a frame or a key's
        // KeyDown. Newlines are flattened so each text stays on one line.
        foreach (string text in GUI.Drawn) s.AppendLine("écran : " + text.Replace("\n", " | "));
        // First Text in creation order; Open creates the window's caption before its count labels.
        if (Object.FindFirstObjectByType<Text>() is Text caption) s.AppendLine("fenêtre : " + caption.text);
        foreach (StackCell cell in Cells) s.AppendLine($"case {cell.name} : {cell.Count.text}");
        foreach (ItemDefinition item in Items) s.AppendLine($"joueur {item.name} : {Inventory.Count(item)}");
        // The config text appears once the file exists, e.g. after a move has called Config.Save.
        return s + (File.Exists(ConfigPath) ? "config :\n" + File.ReadAllText(ConfigPath) : "");
    }
}
