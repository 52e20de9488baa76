using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using PerfectRandom.Sulfur.Core.World;
using UnityEngine;

namespace OilCabinet;

// Point d'entrée BepInEx : ajoute une armoire à côté de chaque coffre de réserve du jeu.
[BepInPlugin(Guid, "Oil Cabinet", "1.0.0")]
public sealed class Plugin : BaseUnityPlugin
{
    internal const string Guid = "oilcabinet";
    // Items fill the rows bottom-up (3, 2, 1); poses are "X Y Z yaw" per chest name.
    private readonly StackableStash definition = new StackableStash("OilCabinet",
        new[] { "OilSmall", "OilMedium", "OilLarge", "OilFire", "OilPoison", "OilHoly" },
        new Dictionary<string, string> { ["StashChest"] = "1.2 0 0 0" });
    private readonly HashSet<StashChest> seen = new HashSet<StashChest>();
    private readonly Dictionary<Transform, CabinetPlacement> cabinets = new Dictionary<Transform, CabinetPlacement>();
    private Transform edited;

    private void Awake()
    {
        // One process may create the plug-in more than once (tests); the hook must not run twice.
        if (!Harmony.HasAnyPatches(Guid)) new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
    }

    private void Update()
    {
        // Chests come with scenes, so each frame looks for new ones. A cabinet is never copied.
        foreach (StashChest chest in FindObjectsByType<StashChest>(FindObjectsSortMode.None))
        {
            if (chest.GetComponent<CabinetShelfModel>() != null || !seen.Add(chest)) continue;
            CabinetPlacement placement = new CabinetPlacement(Config, definition, chest.name, chest.transform.position, chest.transform.rotation);
            StashChest cabinet = Instantiate(chest);
            cabinet.transform.SetPositionAndRotation(placement.Position, placement.Rotation);
            // Set before the shelf's Start, which runs on the next frame.
            cabinet.gameObject.AddComponent<CabinetShelfModel>().Definition = definition;
            cabinet.gameObject.AddComponent<StashWindow>().Config = Config;
            cabinets.Add(cabinet.transform, placement);
        }
    }

    private void OnGUI()
    {
        Event input = Event.current;
        if (input.type == EventType.KeyDown && input.keyCode == KeyCode.F6 && Camera.main != null)
        {
            Vector3 eye = Camera.main.transform.position;
            edited = cabinets.Keys.Where(c => c != null).OrderBy(c => (c.position - eye).sqrMagnitude).FirstOrDefault();
            if (edited != null) cabinets[edited].Begin();
        }
        if (edited != null && cabinets[edited].Editing) cabinets[edited].Draw(edited);
    }
}
