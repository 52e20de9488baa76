/*
 * Replaces a stash chest's visible model with an open wooden shelf of three rows that shows item
 * artwork. Start picks the chest's main visible renderer and builds wood materials and a shared
 * unit-cube mesh. It then creates a "CabinetShelf" child with two side boards and three shelf
 * boards. Next it waits for the asset loader and places up to 3, 2 and 1 sprites on the rows from
 * the bottom up. A parallel coroutine hides the original renderers only once a board reports
 * visible, and first moves the chest's aim point and resizes its colliders to the shelf.
 * shelfBounds is in model-local space and is shared by FitBox and LateUpdate. LateUpdate keeps the
 * aim point where the screen-centre ray meets that box.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.World;
using UnityEngine;
using UnityEngine.Rendering;

namespace OilCabinet;

// Étagère ouverte à trois rangées affichant des objets à la place du modèle du coffre.
public sealed class CabinetShelfModel : MonoBehaviour
{
    private const float Width = 1.08f;
    private const float Height = 0.92f;
    private const float Depth = 0.30f;
    private const float Thickness = 0.045f;
    private const float BottleHeight = 0.19f;
    private const float SideBrightness = 0.84f;
    private const float TopBottomBrightness = 0.65f;
    private const float BottleClearance = 0.002f;
    private static readonly Color WoodColor = new Color(0.6f, 0.37f, 0.19f);
    private static readonly int[] ItemsPerRow = { 3, 2, 1 };
    private Material[] wood;
    private Mesh boardMesh;
    private readonly Dictionary<Texture, Material> bottleMaterials = new Dictionary<Texture, Material>();
    private readonly List<Mesh> bottleMeshes = new List<Mesh>();
    private Shader cutout;
    private Transform shelfAim;
    private Transform shelfFrame;
    private Bounds shelfBounds;
    private Camera playerCamera;
    internal StackableStash Definition { get; set; }

    /// <summary>
    /// Rows are Height/3 ≈ 0.3067 apart. Shelf centres are about -0.4375, -0.1308 and 0.1758 for
    /// rows 0, 1 and 2.
    /// </summary>
    private static float ShelfY(int row) => -Height / 2 + Thickness / 2 + row * Height / 3;

    private IEnumerator Start()
    {
        // Includes inactive children, so renderers that become active later are hidden too.
        Renderer[] originals = GetComponentsInChildren<Renderer>(true)
            .Where(r => r is MeshRenderer or SkinnedMeshRenderer or SpriteRenderer).ToArray();
        Camera view = Camera.main;
        // Keeps renderers that are enabled, not forced off, active and non-empty. Among these it
        // prefers renderers on a layer the main camera draws, then the one with the largest
        // bounds. Null if none qualify.
        Renderer anchor = originals.Where(r => r.enabled && !r.forceRenderingOff
            && r.gameObject.activeInHierarchy && r.bounds.size.sqrMagnitude > 0)
            .OrderByDescending(r => view != null && (view.cullingMask & (1 << r.gameObject.layer)) != 0)
            .ThenByDescending(r => r.bounds.size.sqrMagnitude).FirstOrDefault();

        // Any render pipeline asset being set is treated as URP.
        bool urp = GraphicsSettings.currentRenderPipeline != null;
        // FirstShader returns the first listed name that exists and is supported on this device.
        Shader opaque = FirstShader(urp ? "Universal Render Pipeline/Unlit" : "Unlit/Color",
            urp ? "Universal Render Pipeline/Lit" : "Standard", "Unlit/Color", "Hidden/Internal-Colored");
        // Without an opaque shader nothing is built and the chest keeps its own model.
        if (opaque == null)
        {
            Debug.LogWarning("[OilCabinet.Model] Aucun shader opaque disponible, coffre conservé.");
            yield break;
        }

        // Index 0 is full brightness and indices 1 and 2 are darker. They map to the three
        // submeshes of BuildBoardMesh.
        wood = new[]
        {
            WoodMaterial(opaque, 1f),
            WoodMaterial(opaque, SideBrightness),
            WoodMaterial(opaque, TopBottomBrightness)
        };
        boardMesh = BuildBoardMesh();
        // May stay null, in which case AddBottleArtwork falls back to SpriteRenderer.
        cutout = urp ? FirstShader("Universal Render Pipeline/Unlit", "Universal Render Pipeline/Lit",
            "Unlit/Transparent Cutout") : FirstShader("Unlit/Transparent Cutout", "Standard");

        Transform model = new GameObject("CabinetShelf").transform;
        model.SetParent(transform, false);
        Interactable chest = GetComponent<StashChest>();
        // Falls back from the anchor's bounds centre, to the chest's aim point, to this object's
        // position.
        model.position = anchor != null ? anchor.bounds.center
            : chest.aimPoint != null ? chest.aimPoint.position : transform.position;
        Vector3 facing = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
        model.rotation = facing.sqrMagnitude > 0.0001f
            ? Quaternion.LookRotation(facing, Vector3.up) : Quaternion.identity;

        // Undoes the scale inherited from the chest's model so boards and bottles keep their size.
        Vector3 s = model.lossyScale;
        // Example: a lossy scale of 2 gives a local scale of 0.5, so the world size stays 1.
        model.localScale = new Vector3(InverseSize(s.x), InverseSize(s.y), InverseSize(s.z));
        int layer = anchor != null ? anchor.gameObject.layer : gameObject.layer;
        // If the camera skips the chosen layer but draws layer 0, the shelf moves to layer 0 so it
        // can be seen.
        if (view != null && (view.cullingMask & (1 << layer)) == 0
            && (view.cullingMask & 1) != 0) layer = 0;
        model.gameObject.layer = layer;

        // bottomY = -0.46 and topY ≈ 0.1983, so the frame is about 0.658 tall and centred at
        // plateY ≈ -0.1308.
        float bottomY = ShelfY(0) - Thickness / 2, topY = ShelfY(ItemsPerRow.Length - 1) + Thickness / 2;
        float plateY = (bottomY + topY) / 2f;

        // side takes -1 and +1, which puts the side boards at x = ±0.5175 and makes them span the
        // full frame height.
        for (int side = -1; side <= 1; side += 2)
            Board(model, new Vector3(side * (Width - Thickness) / 2, plateY, 0), new Vector3(Thickness, topY - bottomY, Depth));
        // Shelf boards are 0.99 wide so they fit between the side boards.
        for (int row = 0; row < ItemsPerRow.Length; row++)
            Board(model, new Vector3(0, ShelfY(row), 0), new Vector3(Width - 2 * Thickness, Thickness, Depth));
        // Model-local box around the whole frame, used for the colliders and for aiming.
        shelfBounds = new Bounds(Vector3.up * plateY, new Vector3(Width, topY - bottomY, Depth));

        MeshRenderer[] boards = model.GetComponentsInChildren<MeshRenderer>();
        // Runs alongside the rest of Start, so hiding the chest does not wait for the item
        // loading.
        StartCoroutine(ReplaceWhenVisible(originals, boards, model));

        AsyncAssetLoading loader;
        // Polls every 0.25 s of real time, with no timeout, until a loader exists, reports
        // loadingDone and has an item database.
        do { yield return new WaitForSecondsRealtime(0.25f);
            loader = Object.FindFirstObjectByType<AsyncAssetLoading>();
        } while (loader == null || !loader.loadingDone || loader.itemDatabase == null);
        List<ItemDefinition> definitions = loader.itemDatabase.GetRawList();
        if (definitions == null) yield break;
        // Definition must already be set at this point.
        ItemDefinition[] bottles = Definition.ShelfItems(definitions);

        int index = 0;
        // Items fill the rows from the bottom up, 3 then 2 then 1, so at most six are used. Null
        // or artless entries still use up a slot and leave a gap.
        for (int row = 0; row < ItemsPerRow.Length; row++)
            for (int shelfItems = ItemsPerRow[row], shelfSlot = 0; shelfSlot < shelfItems && index < bottles.Length; shelfSlot++)
            {
                ItemDefinition definition = bottles[index++];
                if (definition == null || definition.artwork == null) continue;
                // Slot centre across the inner width. With 3 items this gives -0.33, 0 and +0.33.
                float x = ((shelfSlot + 0.5f) / shelfItems - 0.5f) * (Width - 2 * Thickness);
                Sprite sprite = definition.artwork;
                Bounds art = sprite.bounds;
                if (art.size.y <= 0 || art.size.x <= 0) continue;
                // Caps the height at 0.19 and the width at 85% of the slot. Example: a 1×2-unit
                // sprite in a 3-item row gives min(0.095, 0.2805) = 0.095.
                float scale = Mathf.Min(BottleHeight / art.size.y, (Width - 2 * Thickness) / shelfItems * 0.85f / art.size.x);
                GameObject bottle = new GameObject(definition.name);
                bottle.layer = model.gameObject.layer; bottle.transform.SetParent(model, false);
                bottle.transform.localScale = Vector3.one * scale;
                // Subtracting the art centre x and minimum y puts the sprite's bottom edge just
                // above the shelf surface, centred on its slot, whatever the sprite's pivot.
                bottle.transform.localPosition = new Vector3(x - art.center.x * scale,
                    ShelfY(row) + Thickness / 2 + BottleClearance - art.min.y * scale, 0);
                AddBottleArtwork(bottle, sprite);
            }
    }

    /// <summary>
    /// Scales near zero give 1, which avoids a huge inverse. A negative scale keeps its sign.
    /// </summary>
    private static float InverseSize(float value) => Mathf.Abs(value) > 0.00001f ? 1 / value : 1f;

    /// <summary>
    /// Checks every frame until any board is visible. After 5 s it logs once and keeps waiting, so
    /// the original model stays drawn until the shelf is actually rendered.
    /// </summary>
    private IEnumerator ReplaceWhenVisible(Renderer[] originals, MeshRenderer[] boards, Transform model)
    {
        bool reported = false;
        float deadline = Time.realtimeSinceStartup + 5f;
        while (!boards.Any(board => board != null && board.isVisible))
        {
            if (!reported && Time.realtimeSinceStartup >= deadline)
            {
                Debug.LogWarning("[OilCabinet.Model] Aucune planche signalée visible après 5 s. Le modèle source reste actif en attendant.");
                reported = true;
            }
            yield return null;
        }

        // Colliders and the aim point are refitted before the original renderers are hidden.
        FitInteraction(model);
        // forceRenderingOff only stops drawing, so the original objects and their colliders stay
        // active.
        foreach (Renderer original in originals) if (original != null) original.forceRenderingOff = true;
    }

    private static Shader FirstShader(params string[] names)
    {
        foreach (string name in names)
        {
            Shader shader = Shader.Find(name);
            if (shader != null && shader.isSupported) return shader;
        }
        return null;
    }

    private static Material WoodMaterial(Shader shader, float brightness)
    {
        Material material = new Material(shader);
        Color color = new Color(WoodColor.r * brightness, WoodColor.g * brightness, WoodColor.b * brightness);
        // URP shaders expose _BaseColor, and built-in shaders use _Color.
        material.SetColor(material.HasProperty("_BaseColor") ? "_BaseColor" : "_Color", color);
        // Geometry queue. The blend, depth and gloss values are only set where the shader exposes
        // them.
        material.renderQueue = 2000;
        SetIfPresent(material, "_ZWrite", 1); SetIfPresent(material, "_ZTest", 4); SetIfPresent(material, "_SrcBlend", 1);
        SetIfPresent(material, "_DstBlend", 0); SetIfPresent(material, "_Glossiness", 0); SetIfPresent(material, "_Smoothness", 0);
        return material;
    }

    private static void SetIfPresent(Material material, string property, float value)
    { if (material.HasProperty(property)) material.SetFloat(property, value); }

    /// <summary>
    /// Unit cube centred on the origin with 24 vertices, four per face, so each face has its own
    /// flat normal.
    /// </summary>
    private static Mesh BuildBoardMesh()
    {
        Mesh mesh = new Mesh { name = "CabinetShelfBoard" };
        List<Vector3> vertices = new List<Vector3>(24), normals = new List<Vector3>(24);
        // The face normal is u × v. The corners at (n ± u ± v)/2 place the face half a unit along
        // n.
        void Face(Vector3 u, Vector3 v)
        {
            Vector3 n = Vector3.Cross(u, v);
            vertices.Add((n - u - v) * 0.5f); vertices.Add((n + u - v) * 0.5f);
            vertices.Add((n + u + v) * 0.5f); vertices.Add((n - u + v) * 0.5f);
            for (int i = 0; i < 4; i++) normals.Add(n);
        }
        // Faces are added in pairs: ±X uses vertices 0-7, ±Y uses 8-15 and ±Z uses 16-23.
        Face(Vector3.right, Vector3.up); Face(Vector3.left, Vector3.up);
        Face(Vector3.up, Vector3.forward); Face(Vector3.down, Vector3.forward);
        Face(Vector3.forward, Vector3.right); Face(Vector3.back, Vector3.right);
        mesh.SetVertices(vertices); mesh.SetNormals(normals);
        mesh.colors32 = Enumerable.Repeat(new Color32(255, 255, 255, 255), vertices.Count).ToArray();
        mesh.subMeshCount = 3;
        // Submesh i takes both faces of pair i. So wood[0] colours the ±X faces, wood[1] the ±Y
        // faces and wood[2] the ±Z faces.
        for (int face = 0; face < 3; face++)
        {
            int side = face * 8, topBottom = side + 4;
            mesh.SetTriangles(new[] { side, side + 1, side + 2, side, side + 2, side + 3,
                topBottom, topBottom + 1, topBottom + 2, topBottom, topBottom + 2, topBottom + 3 }, face);
        }
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// Scales the shared unit cube to size. Mesh and materials are shared, so OnDestroy frees each
    /// of them once.
    /// </summary>
    private void Board(Transform parent, Vector3 position, Vector3 size)
    {
        GameObject plate = new GameObject("Planche") { layer = parent.gameObject.layer };
        plate.transform.SetParent(parent, false); plate.transform.localPosition = position;
        plate.transform.localScale = size;
        plate.AddComponent<MeshFilter>().sharedMesh = boardMesh;
        MeshRenderer renderer = plate.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = wood; renderer.shadowCastingMode = ShadowCastingMode.Off;
    }

    private void AddBottleArtwork(GameObject bottle, Sprite sprite)
    {
        // Sprites with an alpha split texture, or the case of no cutout shader, use a plain
        // SpriteRenderer.
        if (cutout == null || sprite.associatedAlphaSplitTexture != null)
        {
            bottle.AddComponent<SpriteRenderer>().sprite = sprite;
            return;
        }
        // One material per texture, so sprites on the same atlas share it.
        if (!bottleMaterials.TryGetValue(sprite.texture, out Material material))
        {
            material = new Material(cutout); material.mainTexture = sprite.texture;
            SetIfPresent(material, "_Mode", 1); SetIfPresent(material, "_AlphaClip", 1);
            SetIfPresent(material, "_Cutoff", 0.15f); SetIfPresent(material, "_ZWrite", 1); SetIfPresent(material, "_ZTest", 4);
            material.EnableKeyword("_ALPHATEST_ON"); material.SetOverrideTag("RenderType", "TransparentCutout");
            // Alpha-test queue, drawn after the opaque wood.
            material.renderQueue = 2450;
            bottleMaterials.Add(sprite.texture, material);
        }
        Vector2[] sourceVertices = sprite.vertices;
        ushort[] sourceTriangles = sprite.triangles;
        Vector2[] sourceUvs = sprite.uv;
        int count = sourceVertices.Length;
        Vector3[] vertices = new Vector3[count * 2];
        Vector2[] uvs = new Vector2[count * 2];
        int[] triangles = new int[sourceTriangles.Length * 2];
        // The second copy of the vertices is for the back face.
        for (int i = 0; i < count; i++) { vertices[i] = vertices[i + count] = sourceVertices[i]; uvs[i] = uvs[i + count] = sourceUvs[i]; }
        // The back triangles swap their last two indices to reverse the winding, so the art is
        // visible from both sides. Example with count 4: (0,1,2) becomes (4,6,5).
        for (int i = 0; i < sourceTriangles.Length; i += 3)
        {
            int reverse = i + sourceTriangles.Length;
            triangles[i] = sourceTriangles[i]; triangles[i + 1] = sourceTriangles[i + 1]; triangles[i + 2] = sourceTriangles[i + 2];
            triangles[reverse] = count + sourceTriangles[i]; triangles[reverse + 1] = count + sourceTriangles[i + 2];
            triangles[reverse + 2] = count + sourceTriangles[i + 1];
        }
        Mesh bottleMesh = new Mesh { name = sprite.name, vertices = vertices, uv = uvs, triangles = triangles };
        // Front and back use separate vertices, so each side gets its own normal.
        bottleMesh.RecalculateNormals(); bottleMesh.RecalculateBounds();
        // Tracked so that OnDestroy can free it.
        bottleMeshes.Add(bottleMesh);
        bottle.AddComponent<MeshFilter>().sharedMesh = bottleMesh;
        MeshRenderer renderer = bottle.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material; renderer.shadowCastingMode = ShadowCastingMode.Off;
    }

    /// <summary>
    /// Keeps only enabled colliders outside the shelf model whose nearest Interactable is this
    /// chest. Each non-box collider gets a BoxCollider with the same material and trigger flag, and
    /// the original is disabled. If no collider is found, one box is added on this object.
    /// </summary>
    private void FitInteraction(Transform model)
    {
        StashChest chest = GetComponent<StashChest>();
        shelfFrame = model;
        shelfAim = new GameObject("CabinetShelfAim").transform;
        shelfAim.SetParent(model, false); shelfAim.localPosition = shelfBounds.center;
        chest.aimPoint = shelfAim;
        Collider[] colliders = GetComponentsInChildren<Collider>().Where(c => c.enabled
            && !c.transform.IsChildOf(model) && c.GetComponentInParent<Interactable>() == chest).ToArray();
        foreach (Collider collider in colliders)
        {
            if (collider is not BoxCollider box)
            {
                box = collider.gameObject.AddComponent<BoxCollider>();
                box.sharedMaterial = collider.sharedMaterial; box.isTrigger = collider.isTrigger;
                collider.enabled = false;
            }
            FitBox(box, model);
        }
        if (colliders.Length == 0) FitBox(gameObject.AddComponent<BoxCollider>(), model);
    }

    private void FitBox(BoxCollider box, Transform model)
    {
        // Moves all eight corners of shelfBounds from model space into the collider's space and
        // encapsulates them, starting from the centre. The box therefore holds the whole shelf
        // even when the two frames differ in rotation or scale.
        Bounds local = new Bounds(box.transform.InverseTransformPoint(model.TransformPoint(shelfBounds.center)), Vector3.zero);
        for (int corner = 0; corner < 8; corner++)
        {
            // Bits 0, 1 and 2 of corner choose min or max for x, y and z. For example, 5 gives max
            // x, min y and max z.
            Vector3 point = new Vector3((corner & 1) == 0 ? shelfBounds.min.x : shelfBounds.max.x,
                (corner & 2) == 0 ? shelfBounds.min.y : shelfBounds.max.y,
                (corner & 4) == 0 ? shelfBounds.min.z : shelfBounds.max.z);
            local.Encapsulate(box.transform.InverseTransformPoint(model.TransformPoint(point)));
        }
        box.center = local.center; box.size = local.size;
    }

    private void LateUpdate()
    {
        // shelfAim stays null until FitInteraction runs, so nothing happens before the shelf
        // replaces the chest.
        if (shelfAim == null) return;
        if (playerCamera == null || !playerCamera.isActiveAndEnabled) playerCamera = Camera.main;
        if (playerCamera == null) return;
        Ray world = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        // The direction is renormalised because InverseTransformVector includes the model's scale.
        Ray local = new Ray(shelfFrame.InverseTransformPoint(world.origin), shelfFrame.InverseTransformVector(world.direction).normalized);
        // Aims at the point where the centre ray hits the box, or at the shelf centre when it
        // misses.
        shelfAim.localPosition = shelfBounds.IntersectRay(local, out float distance)
            ? local.GetPoint(distance) : shelfBounds.center;
    }

    private void OnDestroy()
    {
        // Frees only the assets created here. The bottle and board objects are children and go
        // with this object.
        if (wood != null) foreach (Material material in wood) Destroy(material);
        if (boardMesh != null) Destroy(boardMesh);
        foreach (Material material in bottleMaterials.Values) Destroy(material);
        foreach (Mesh mesh in bottleMeshes) Destroy(mesh);
    }
}
