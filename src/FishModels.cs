using System.Collections.Generic;
using FybCommon;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using WoodKit;
using Object = UnityEngine.Object;

namespace FishingMod;

/// <summary>The tackle and the things caught: the rod, the bobber, the cooler and every fish.</summary>
internal static class FishModels
{
	/// <summary>
	/// Instance IDs of materials already corrected. Materials are shared between loads, and a
	/// second pass would brighten them again: 0.5 becomes about 0.73 once and about 0.87 twice.
	/// </summary>
	private static readonly HashSet<int> Fixed = new HashSet<int>();

	/// <summary>Loads a model out of the mod and moves each of its materials' colours to gamma, once.</summary>
	private static GameObject Load(string name, string file)
	{
		var root = new GameObject(name);
		GltfLoader.LoadEmbedded(file, root.transform).name = "Model";
		foreach (var rend in root.GetComponentsInChildren<Renderer>(true))
			foreach (var m in rend.sharedMaterials)
			{
				if (m == null || !Fixed.Add(m.GetInstanceID())) continue;
				// Written to both color and _BaseColor so shaders using either one get the
				// corrected colour.
				Color c = m.color = m.color.gamma;
				if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
			}
		return root;
	}

	/// <summary>Paints every part whose name starts with the given word.</summary>
	private static void Paint(GameObject root, string part, Material m)
	{
		// This is a prefix match, so every numbered or suffixed part of that name is painted too.
		foreach (var r in root.GetComponentsInChildren<Renderer>(true))
			if (r.gameObject.name.StartsWith(part)) r.sharedMaterial = m;
	}

	/// <summary>The rod in your hand (or on the rack), with a long collider along it
	/// so the mouse finds the rod you're holding.</summary>
	public static GameObject Rod(bool pro)
	{
		var go = Load(pro ? "fi_ProRod" : "fi_Rod", "FI_Rod.glb");
		if (pro)
		{
			Paint(go, "Blank", FortifyApi.Mat("fi_pro_blank", new Color(0.32f, 0.04f, 0.05f), 0.6f, 0.75f));
			Paint(go, "Grip", FortifyApi.Mat("fi_pro_grip", new Color(0.10f, 0.10f, 0.11f), 0f, 0.3f));
			Paint(go, "Fore", FortifyApi.Mat("fi_pro_grip", new Color(0.10f, 0.10f, 0.11f), 0f, 0.3f));
			Paint(go, "ReelBody", FortifyApi.Mat("fi_pro_reel", new Color(0.75f, 0.58f, 0.18f), 0.85f, 0.6f));
		}
		// The box runs 2 m along the rod's local z, from -0.2 m to 1.8 m, and is 12 cm thick.
		var hit = new GameObject("FI_Hit");
		hit.transform.SetParent(go.transform, false);
		hit.transform.localPosition = new Vector3(0f, -0.02f, 0.8f);
		hit.AddComponent<BoxCollider>().size = new Vector3(0.12f, 0.12f, 2f);
		return go;
	}

	/// <summary>Stands the rod up like an umbrella and turns it to catch the light, for the slot strip.</summary>
	public static GameObject RodIcon(bool pro)
	{
		// Copies the catalog template, so this returns null until the catalog has built one.
		var src = WoodKit.Catalog.Get(pro ? FishCore.ProRodId : FishCore.RodId)?.Template;
		if (src == null) return null;
		var wrap = new GameObject("fi_RodIcon");
		var go = Object.Instantiate(src, wrap.transform, false);
		go.SetActive(true);
		// The icon copy keeps no colliders.
		foreach (var c in go.GetComponentsInChildren<Collider>(true)) Object.Destroy(c);
		// The rightmost rotation is applied first: -90° about x stands the rod up, then -45° tilts
		// it, then 20° turns it.
		go.transform.localRotation = Quaternion.Euler(0f, 20f, 0f) * Quaternion.Euler(0f, 0f, -45f) * Quaternion.Euler(-90f, 0f, 0f);
		// Only x and y are scaled, which thickens the rod without lengthening it along z.
		go.transform.localScale = new Vector3(3.5f, 3.5f, 1f);
		return wrap;
	}

	/// <summary>The bobber floating on the water.</summary>
	public static GameObject Bobber()
	{
		return Load("fi_Bobber", "FI_Bobber.glb");
	}

	/// <summary>The cooler in your hand (or on the floor), with a box collider over the body.</summary>
	public static GameObject Cooler()
	{
		var go = Load("fi_Cooler", "FI_Cooler.glb");
		var hit = new GameObject("FI_Box");
		hit.transform.SetParent(go.transform, false);
		// The box is 0.42 m tall and centred at 0.21 m, so its bottom sits at the model's origin.
		hit.transform.localPosition = new Vector3(0f, 0.21f, 0f);
		hit.AddComponent<BoxCollider>().size = new Vector3(0.70f, 0.42f, 0.42f);
		return go;
	}

	/// <summary>One catch, scaled to its real size. What isn't a fish loads its own model.</summary>
	public static GameObject Of(Species s)
	{
		// Non-fish catches use their own file unpainted and at the file's own size.
		if (!s.IsFish) return Load("fi_" + s.Id, s.Model);
		var root = Load("fi_" + s.Id, "FI_Fish.glb");
		Paint(root, "Body", FortifyApi.Mat("fi_" + s.Id + "_body", s.Body, 0.15f, 0.65f));
		Paint(root, "Belly", FortifyApi.Mat("fi_" + s.Id + "_belly", s.Belly, 0.10f, 0.6f));
		Paint(root, "Tail", FortifyApi.Mat("fi_" + s.Id + "_fin", s.Fin, 0f, 0.4f));
		Paint(root, "Dorsal", FortifyApi.Mat("fi_" + s.Id + "_fin", s.Fin, 0f, 0.4f));
		Paint(root, "Anal", FortifyApi.Mat("fi_" + s.Id + "_fin", s.Fin, 0f, 0.4f));
		Paint(root, "Pectoral", FortifyApi.Mat("fi_" + s.Id + "_fin", s.Fin, 0f, 0.4f));
		// Species without a stripe colour hide the stripe parts instead of leaving them in the
		// model's colours.
		if (s.Stripe != null) Paint(root, "Stripe", FortifyApi.Mat("fi_" + s.Id + "_stripe", s.Stripe.Value, 0.1f, 0.6f));
		else foreach (var r in root.GetComponentsInChildren<Renderer>(true))
				if (r.gameObject.name.StartsWith("Stripe")) r.enabled = false;
		var m = root.transform.Find("Model");
		// Only the Model child is scaled, so the root keeps unit scale. Scale is relative to the
		// size of FI_Fish.glb.
		if (m != null) m.localScale = Vector3.one * s.Scale;
		return root;
	}

	/// <summary>Clones a fish on a model and drops the clone's colliders, for rebuilding and the like.</summary>
	public static GameObject Show(GameObject template)
	{
		// A null template gives a null result.
		if (template == null) return null;
		var go = Object.Instantiate(template);
		go.SetActive(true);
		foreach (var c in go.GetComponentsInChildren<Collider>(true)) Object.Destroy(c);
		return go;
	}
}
