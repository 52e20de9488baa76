/*
 * Keeps a cabinet's offset and yaw, measured from a fixed origin pose, in a BepInEx config entry,
 * and lets the user nudge and save them from an IMGUI overlay. The constructor binds one setting
 * per anchor and parses it right away. Begin turns on Editing. Each Draw call shows the current
 * values, applies one key press and moves the given transform at once. F9 writes the values to the
 * config and saves it, and F10 reloads them. Both keys end editing. Position and Rotation combine
 * the origin with the offset and yaw.
 */
using System;
using System.Globalization;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace OilCabinet;

// Ajustement manuel des coordonnées conservées dans la configuration BepInEx.
// Les flèches déplacent le meuble, PageUp/PageDown règlent la hauteur, F7/F8
// le font pivoter, F9 sauvegarde, F10 recharge la configuration.
internal sealed class CabinetPlacement
{
    private readonly Vector3 origin;
    private readonly Quaternion orientation;
    private readonly Quaternion axes;
    private readonly ConfigFile config;
    private readonly ConfigEntry<string> setting;
    private Vector3 offset;
    private float yaw;

    internal CabinetPlacement(ConfigFile config, StackableStash definition, string anchor,
        Vector3 origin, Quaternion rotation)
    {
        this.config = config;
        this.origin = origin;
        this.orientation = rotation;
        Anchor = anchor;
        Vector3 flat = Vector3.ProjectOnPlane(rotation * Vector3.forward, Vector3.up);
        // Keeps only the heading of the origin rotation, so pitch and roll never tilt the offset
        // axes. For example, a rotation facing +X and pitched down 30° gives a flat forward of +X,
        // so offset.z moves along world X. If forward is almost vertical, world axes are used
        // instead.
        axes = flat.sqrMagnitude > 0.00001f ? Quaternion.LookRotation(flat) : Quaternion.identity;
        // Hex-encodes the anchor's UTF-8 bytes, so "A" becomes "Pose_41". Any anchor text gives a
        // key of hex digits and dashes, and different anchors give different keys.
        string key = "Pose_" + BitConverter.ToString(Encoding.UTF8.GetBytes(anchor));
        setting = config.Bind("Placement." + definition.Id, key, definition.DefaultPlacement(anchor),
            "X Y Z in metres from the test position, followed by yaw in degrees.");
        Load();
    }

    internal readonly string Anchor;
    internal bool Editing { get; private set; }

    private void Load()
    {
        // Offset and yaw are reset first. Any value that is not exactly four space-separated
        // finite invariant-culture floats leaves both at zero. A failure on a later number also
        // leaves zeros, because the parsed values are only copied after all four pass.
        string[] parts = setting.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        float[] values = new float[4];
        offset = Vector3.zero;
        yaw = 0;
        if (parts.Length != values.Length) return;

        for (int i = 0; i < values.Length; i++)
        {
            if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])
                || float.IsNaN(values[i]) || float.IsInfinity(values[i])) return;
        }

        offset = new Vector3(values[0], values[1], values[2]);
        yaw = values[3];
    }

    /// <summary>
    /// The offset is expressed in the flattened heading frame, so offset.y always stays
    /// world-vertical.
    /// </summary>
    internal Vector3 Position => origin + axes * offset;
    /// <summary>
    /// Yaw turns about world up, applied on top of the stored orientation.
    /// </summary>
    internal Quaternion Rotation => Quaternion.AngleAxis(yaw, Vector3.up) * orientation;

    internal void Begin() { Editing = true; }

    internal void Draw(Transform cabinet)
    {
        // Uses the same invariant, space-separated layout that Load parses. F9 saves this text, so
        // saved values are rounded to 2 and 1 decimals.
        string text = FormattableString.Invariant($"{offset.x:F2} {offset.y:F2} {offset.z:F2} {yaw:F1}");
        GUI.Box(new Rect(14, 14, 465, 92), CabinetText.PlacementTitle);
        GUI.Label(new Rect(24, 37, 448, 65), CabinetText.Controls + "\n" + text);

        Event input = Event.current;
        if (input.type != EventType.KeyDown) return;
        // Holding Shift switches to fine steps of 2 cm and 1°.
        float distance = input.shift ? 0.02f : 0.2f;
        float angle = input.shift ? 1f : 15f;
        switch (input.keyCode)
        {
            case KeyCode.LeftArrow: offset.x -= distance; break;
            case KeyCode.RightArrow: offset.x += distance; break;
            case KeyCode.DownArrow: offset.z -= distance; break;
            case KeyCode.UpArrow: offset.z += distance; break;
            case KeyCode.PageDown: offset.y -= distance; break;
            case KeyCode.PageUp: offset.y += distance; break;
            case KeyCode.F7: yaw -= angle; break;
            case KeyCode.F8: yaw += angle; break;
            case KeyCode.F9:
                setting.Value = text;
                config.Save();
                Debug.Log("[OilCabinet.Placement] ancre='" + Anchor + "' | pose=" + text);
                Editing = false;
                break;
            case KeyCode.F10:
                Load();
                Editing = false;
                break;
            // Unhandled keys return without moving the cabinet and leave the event unconsumed.
            default: return;
        }
        // Wraps yaw into the range -180 to 180, so 195 becomes -165.
        yaw = Mathf.DeltaAngle(0, yaw);
        // Also runs after F10, snapping the cabinet back to the reloaded pose.
        cabinet.SetPositionAndRotation(Position, Rotation);
        input.Use();
    }
}
