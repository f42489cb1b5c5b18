namespace FishingMod;

using System;
using System.Collections.Generic;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Where the water is: the surfaces of the loaded scene, found by name, and the docks. Aim says
/// where a cast would land, or why it can't.
/// </summary>
internal static class Water
{
    /// <summary>One water surface: the height the bobber floats at, and the area it covers.</summary>
    internal sealed class Surface
    {
        public string Name = "";
        public float Y;
        public float MinX, MaxX, MinZ, MaxZ;

        public bool Holds(Vector3 p) => p.x >= MinX && p.x <= MaxX && p.z >= MinZ && p.z <= MaxZ;
    }

    /// <summary>One aimed spot on the water.</summary>
    internal struct Target
    {
        public Waters Kind;
        public Vector3 Point;
        public Surface? Surface;
    }

    /// <summary>A spot this close to a dock, on the ground plane, is off the docks.</summary>
    const float DockRange = 25f;

    static readonly List<Surface> Surfaces = new();
    static readonly List<Bounds> Docks = new();
    static bool _scanned;

    public static void Reset()
    {
        _scanned = false;
        Surfaces.Clear();
        Docks.Clear();
    }

    /// <summary>Finds the water once per load. Forced, it looks again and logs what it found.</summary>
    public static void Scan(bool force)
    {
        if (_scanned && !force) return;
        Reset();
        _scanned = true;
        foreach (var r in Object.FindObjectsOfType<Renderer>())
        {
            var n = r.gameObject.name;
            if (n.IndexOf("water", StringComparison.OrdinalIgnoreCase) < 0 && n.IndexOf("ocean", StringComparison.OrdinalIgnoreCase) < 0) continue;
            var b = r.bounds;
            Surfaces.Add(new Surface { Name = n, Y = b.center.y, MinX = b.min.x, MaxX = b.max.x, MinZ = b.min.z, MaxZ = b.max.z });
        }
        foreach (var t in Object.FindObjectsOfType<Transform>())
        {
            if (t.name.IndexOf("dock", StringComparison.OrdinalIgnoreCase) < 0) continue;
            // A dock with a renderer counts by its extent, one without by its position.
            var r = t.gameObject.GetComponent<Renderer>();
            Docks.Add(r != null ? r.bounds : new Bounds { min = t.position, max = t.position });
        }
        if (force) WoodKit.Kit.Log?.Msg($"Water: found {Surfaces.Count} surface(s) and {Docks.Count} dock(s).");
    }

    /// <summary>
    /// Where the camera's ray meets the water, if nothing stands in between and it lies within
    /// reach of the feet on the ground plane. Otherwise why says what's wrong.
    /// </summary>
    public static bool Aim(Camera cam, Vector3 feet, float reach, out Target target, out string why)
    {
        Scan(false);
        target = default;
        var o = cam.transform.position;
        var d = cam.transform.forward;
        Surface? hit = null;
        float dist = float.MaxValue;
        foreach (var s in Surfaces)
        {
            // Only a ray going down meets a surface below the eye.
            if (d.y > -0.0001f || o.y <= s.Y) continue;
            var t = (s.Y - o.y) / d.y;
            if (t < dist && s.Holds(o + d * t)) { hit = s; dist = t; }
        }
        if (hit == null || Physics.Raycast(o, d, out _, dist))
        {
            why = "There's no water there.";
            return false;
        }
        var p = o + d * dist;
        if (new Vector2(p.x - feet.x, p.z - feet.z).magnitude > reach)
        {
            why = $"Too far. This rod reaches {reach:0} m.";
            return false;
        }
        why = "";
        target = new Target { Kind = Region(p), Point = p, Surface = hit };
        return true;
    }

    /// <summary>Docks near a dock, else the bay.</summary>
    public static Waters Region(Vector3 p)
    {
        Scan(false);
        foreach (var b in Docks)
        {
            var dx = Mathf.Max(0f, Mathf.Max(b.min.x - p.x, p.x - b.max.x));
            var dz = Mathf.Max(0f, Mathf.Max(b.min.z - p.z, p.z - b.max.z));
            if (dx * dx + dz * dz <= DockRange * DockRange) return Waters.Docks;
        }
        return Waters.Bay;
    }

    /// <summary>The water's name, as the player says it.</summary>
    public static string NameAt(Waters kind, Vector3 point) => kind == Waters.Docks ? "the docks" : "the bay";

    /// <summary>Dev: to the nearest shore, two metres back from the water and facing it.</summary>
    public static void DevGoToWater()
    {
        Scan(false);
        var edge = Shore(Player.Local.transform.position, out var inward, out var s);
        if (s == null) { WoodKit.Kit.Log?.Msg("Dev: there's no water here."); return; }
        Go(edge - inward * 2f, inward, "the shore of " + s.Name);
    }

    /// <summary>Dev: to the end of the nearest dock, facing the water.</summary>
    public static void DevGoToDocks()
    {
        Scan(false);
        var me = Player.Local.transform.position;
        Bounds? dock = null;
        foreach (var b in Docks)
            if (dock == null || (b.center - me).sqrMagnitude < (dock.Value.center - me).sqrMagnitude) dock = b;
        if (dock == null) { WoodKit.Kit.Log?.Msg("Dev: there are no docks here."); return; }

        var c = dock.Value.center;
        Shore(c, out var inward, out _);
        // The far end is half the dock's length out along the way into the water.
        var half = Mathf.Abs(inward.x) * dock.Value.size.x / 2f + Mathf.Abs(inward.z) * dock.Value.size.z / 2f;
        Go(c + inward * Mathf.Max(0f, half - 1f), inward, "the docks");
    }

    /// <summary>The nearest point on the outline of any surface, and the way into the water from it.</summary>
    static Vector3 Shore(Vector3 p, out Vector3 inward, out Surface? surface)
    {
        var at = p;
        inward = Vector3.forward;
        surface = null;
        float best = float.MaxValue;
        foreach (var s in Surfaces)
        {
            float x = Mathf.Clamp(p.x, s.MinX, s.MaxX), z = Mathf.Clamp(p.z, s.MinZ, s.MaxZ);
            var sides = new[]
            {
                (new Vector3(s.MinX, s.Y, z), new Vector3(1, 0, 0)), (new Vector3(s.MaxX, s.Y, z), new Vector3(-1, 0, 0)),
                (new Vector3(x, s.Y, s.MinZ), new Vector3(0, 0, 1)), (new Vector3(x, s.Y, s.MaxZ), new Vector3(0, 0, -1)),
            };
            foreach (var (e, n) in sides)
            {
                var d = new Vector2(e.x - p.x, e.z - p.z).magnitude;
                if (d < best) { best = d; at = e; inward = n; surface = s; }
            }
        }
        return at;
    }

    static void Go(Vector3 at, Vector3 facing, string where)
    {
        // Stands on whatever is under the spot.
        if (Physics.Raycast(at + Vector3.up * 50f, Vector3.down, out var ground, 100f)) at.y = ground.point.y;
        var yaw = Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg;
        Player.Local.transform.position = at;
        Player.Local.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        // Looking a little down, at the water a few metres out.
        var cam = Camera.main;
        if (cam != null) cam.transform.rotation = Quaternion.Euler(15f, yaw, 0f);
        WoodKit.Kit.Log?.Msg($"Dev: went to {where} at {at}.");
    }
}
