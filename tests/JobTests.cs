/*
 * Tests drive the example host scene through text commands and check what the plug-in does: it
 * places a cabinet beside the chest, draws a shelf, sets up colliders and an aim point, saves and
 * reloads an edited pose in a config file, and moves stacks between cabinet and player. Each test
 * builds a fresh scene in a new temporary directory through Scene. Parallel runs are disabled for
 * the assembly, because one test swaps the static Shader.Known and others count objects across the
 * whole scene.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using OilCabinet.Example;
using PerfectRandom.Sulfur.Core.World;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OilCabinet.Tests;

// Un test par tâche, à travers le plug-in tel que l'hôte d'exemple le crée.
public sealed class JobTests
{
    /// <summary>
    /// Six item entries are passed in, and the first carries a count of 4. Any command that returns
    /// a non-empty reply fails the test before the scene is returned.
    /// </summary>
    private static HostScene Scene(params string[] commands)
    {
        HostScene scene = new HostScene(Directory.CreateTempSubdirectory().FullName, new[] { "OilSmall:4", "OilMedium", "OilLarge", "OilFire", "OilPoison", "OilHoly" });
        foreach (string command in commands) Assert.Equal("", scene.Run(command));
        return scene;
    }
    /// <summary>
    /// Compares vectors by distance rather than exact equality, to absorb float rounding; the
    /// message prints both values.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} {actual}");
    /// <summary>
    /// Cell 6 starts with the four OilSmall and cell 0 starts empty, as the middle-click test
    /// shows.
    /// </summary>
    private static string[] Counts(HostScene scene) => new[] { scene.Cells[0].Count.text, scene.Cells[6].Count.text };

    [Fact]
    public void PlacementReadsItsPoseFromTheConfigFile()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "pose.cfg");
        // A tilted chest: offsets still run along its level forward.
        Quaternion tilted = Quaternion.AngleAxis(-20, Vector3.right);
        CabinetPlacement Place(string pose)
        {
            // A pose is x y z offset plus an angle in degrees.
            File.WriteAllText(path, "[Placement.T]\nPose_41 = " + pose);
            return new CabinetPlacement(new ConfigFile(path, false), new StackableStash("T", null, new()), "A", Vector3.one, tilted);
        }
        // The tilt is about x, so the level forward stays world forward: (1,1,1) + (0,0,1).
        Near(Vector3.one + Vector3.forward, Place("0 0 1 90").Position);
        Near(Quaternion.AngleAxis(90, Vector3.up) * tilted * Vector3.forward, Place("0 0 1 90").Rotation * Vector3.forward);
        // A missing angle or a non-numeric token leaves the chest's own position and rotation
        // unchanged.
        foreach (CabinetPlacement malformed in new[] { Place("0 0 1"), Place("0 0 un 90") })
        { Near(Vector3.one, malformed.Position); Near(tilted * Vector3.forward, malformed.Rotation * Vector3.forward); }
    }

    [Fact]
    public void StartAddsOneCabinetBesideTheChest()
    {
        Near(new Vector3(1.2f, 0, 0), Scene("frame 3").Cabinet.transform.position);
        // Two chests: the original and the cabinet's own StashChest.
        Assert.Equal(2, Object.FindObjectsByType<StashChest>(FindObjectsSortMode.None).Length);
    }

    [Fact]
    public void ShelfPutsPicturesOnRowsAndHidesTheChest()
    {
        Renderer[] parts = Scene("frame 30").Cabinet.GetComponentsInChildren<Renderer>();
        Assert.Equal(5, parts.Count(r => r.name == "Planche"));
        // Six pictures grouped by height give rows of 3, 2 and 1.
        Assert.Equal(new[] { 3, 2, 1 }, parts.Where(r => r.name.StartsWith("Oil")).GroupBy(r => r.transform.localPosition.y).Select(row => row.Count()));
        Assert.True(parts[0].forceRenderingOff);
        // With no opaque shader there is no shelf and the chest keeps its model.
        var known = Shader.Known;
        Shader.Known = new();
        // The finally block restores the shaders so later tests still get a shelf.
        try { Assert.False(Scene("frame 30").Cabinet.GetComponentsInChildren<Renderer>().Single().forceRenderingOff); }
        finally { Shader.Known = known; }
    }

    [Fact]
    public void HitBoxAndAimPointFollowTheShelf()
    {
        CabinetShelfModel cabinet = Scene("frame 30").Cabinet;
        Assert.False(cabinet.GetComponent<MeshCollider>().enabled);
        Near(new Vector3(1.08f, 0.658f, 0.3f), cabinet.GetComponent<BoxCollider>().size);
        // The camera's centre ray runs through x = 1.3, y = 0.5 and meets the shelf's front at z = 0.15.
        Near(new Vector3(1.3f, 0.5f, 0.15f), cabinet.GetComponent<StashChest>().aimPoint.position);
        Material[] wood = cabinet.GetComponentsInChildren<MeshRenderer>()[1].sharedMaterials;
        Object.Destroy(cabinet.gameObject);
        // Unity's overloaded == reports destroyed objects as null, which Assert.Null would not
        // see.
        Assert.All(wood, material => Assert.True(material == null));
    }

    [Fact]
    public void EditingSavesThePoseAndF10ReloadsIt()
    {
        HostScene scene = Scene("frame 30", "key F6", "key UpArrow", "key F8", "key F9", "key F6", "key UpArrow");
        Assert.Contains("= 1.20 0.00 0.20 15.0", File.ReadAllText(scene.ConfigPath));
        // The file keeps z 0.20 while the cabinet reaches 0.4 after the second UpArrow; F10
        // returns it to the saved pose.
        Near(new Vector3(1.2f, 0, 0.4f), scene.Cabinet.transform.position);
        scene.Run("key F10");
        Near(new Vector3(1.2f, 0, 0.2f), scene.Cabinet.transform.position);
    }

    [Fact]
    public void StashWindowMovesStacksBetweenCabinetAndPlayer()
    {
        HostScene scene = Scene("frame 30");
        scene.Chest.Interact();
        // Calling Interact directly opens no window; only the host's interact command does.
        Assert.Empty(scene.Cells);
        scene.Run("interact"); scene.Run("click 6 left");
        Assert.Equal(new[] { "4", "0" }, Counts(scene));
        Assert.Contains("OilSmall = 4", File.ReadAllText(scene.ConfigPath));
        // A right click followed by entering 1 moves a single item, leaving 3 and 1.
        scene.Run("click 0 right"); scene.Run("enter 1");
        Assert.Equal(new[] { "3", "1" }, Counts(scene));
        Assert.Equal("OilMedium", Object.FindFirstObjectByType<Text>().text);
        scene.Run("key Escape");
        Assert.Empty(scene.Cells);
    }

    [Fact]
    public void MiddleClicksAndDragReleasesMoveNothing() =>
        Assert.Equal(new[] { "0", "4" }, Counts(Scene("frame 30", "interact", "click 6 middle", "click 6 left drag")));
}
