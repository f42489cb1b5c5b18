using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using Object = UnityEngine.Object;

namespace FishingMod;

/// <summary>The little sounds of fishing: the cast, the snap, the bite, the slap, the reel.
/// Made out of noise on first use, so there's nothing to pack. A missing sound
/// shouldn't lose a catch, so every path swallows its errors and is skipped.</summary>
internal static class FishSound
{
	private static AudioClip _plop, _bite, _snap, _splash, _reel;
	private static AudioSource _reelSrc;

	/// <summary>Deterministic noise, so the sounds are the same every run.</summary>
	private static uint _seed = 12345;

	/// <summary>
	/// An xorshift step on a shared seed. The clips are always made in the same order, so each gets
	/// the same noise every run. Output is in [-1, 1): 0 gives -1 and 65535 gives about 0.99997.
	/// </summary>
	private static float Noise()
	{
		_seed ^= _seed << 13; _seed ^= _seed >> 17; _seed ^= _seed << 5;
		return ((_seed & 0xFFFF) / 32768f) - 1f;
	}

	/// <summary>Sets the recipe down on a 22050 Hz mono clip.</summary>
	private static AudioClip Make(string name, float seconds, System.Func<float, float> w, bool smooth = false)
	{
		// 0.35 s gives 7717 samples, with the fraction dropped.
		int n = (int)(seconds * 22050);
		var buf = new float[n];
		float prev = 0f;
		for (int i = 0; i < n; i++)
		{
			float t = i / 22050f;
			float v = w(t);
			// A one-pole low-pass that moves a quarter of the way to each new sample, dulling the
			// noise.
			if (smooth) { prev += (v - prev) * 0.25f; v = prev; }
			buf[i] = Mathf.Clamp(v, -1f, 1f);
		}
		var c = AudioClip.Create(name, n, 1, 22050, false);
		c.SetData(new Il2CppStructArray<float>(buf), 0);
		// Keeps the cached clips from being freed when unused assets are unloaded.
		c.hideFlags = HideFlags.DontUnloadUnusedAsset;
		return c;
	}

	/// <summary>Makes the clips now, so a catch doesn't wait on them. Called on load.</summary>
	public static void Prewarm()
	{
		try { Ensure(); } catch { }
	}

	private static void Ensure()
	{
		// All clips are made together, so one null check covers them all.
		if (_plop != null) return;
		// the cast and the fish breaking the surface: a muffled plop under a falling chirp
		_plop = Make("FI_Plop", 0.35f, t => Mathf.Exp(-t * 22f) * (Noise() * 0.5f + Mathf.Sin(Mathf.PI * 2f * (420f - 500f * t) * t) * 0.5f), true);
		// the bite: a burst of noise that wobbles as it fades
		_bite = Make("FI_Bite", 0.5f, t => Mathf.Exp(-t * 9f) * Noise() * 0.6f * (0.6f + 0.4f * Mathf.Sin(t * 70f)), true);
		// the landing: noise that comes in fast and falls away
		_splash = Make("FI_Splash", 0.9f, t => Mathf.Exp(-t * 4.5f) * Noise() * 0.7f * (t < 0.03f ? t / 0.03f : 1f), true);
		// the snap: two high tones over a short crack
		_snap = Make("FI_Snap", 0.45f, t => Mathf.Exp(-t * 14f) * (Mathf.Sin(2500f * Mathf.PI * t) * 0.35f + Mathf.Sin(3780f * Mathf.PI * t) * 0.2f) + (t < 0.02f ? Noise() * 0.6f : 0f));
		// the reel: a quick click each time the spool clicks round, looped while you reel
		_reel = Make("FI_Reel", 1f, t => { float u = t * 20f % 1f; return u < 0.06f ? Mathf.Exp(-u * 90f) * Noise() * 0.5f : 0f; });
	}

	private static void At(Vector3 p, AudioClip c, float v, float spatial = 0.8f)
	{
		try
		{
			var go = new GameObject("FI_Sound") { transform = { position = p } };
			var src = go.AddComponent<AudioSource>();
			src.spatialBlend = spatial; src.minDistance = 3f; src.maxDistance = 40f;
			// Every sound plays at half its given volume.
			src.volume = v * 0.5f;
			src.PlayOneShot(c);
			// Destroyed shortly after the clip ends, so each sound leaves nothing behind.
			Object.Destroy(go, c.length + 0.1f);
		}
		catch { }
	}

	public static void Plop(Vector3 p) { try { Ensure(); At(p, _plop, 0.7f); } catch { } }
	public static void Bite(Vector3 p) { try { Ensure(); At(p, _bite, 0.9f, 0.5f); } catch { } }
	public static void Splash(Vector3 p) { try { Ensure(); At(p, _splash, 0.8f, 0.4f); } catch { } }
	public static void Snap(Vector3 p) { try { Ensure(); At(p, _snap, 0.6f, 0f); } catch { } }  // heard on you, not around the line

	/// <summary>Starts or stops the reel click, which is yours, so it's a 2D sound that follows
	/// you and runs while you reel.</summary>
	public static void Reel(Transform cam, bool on, float speed = 1f)
	{
		try
		{
			if (!on) { if (_reelSrc != null && _reelSrc.isPlaying) _reelSrc.Stop(); return; }
			Ensure();
			if (_reelSrc == null)
			{
				var go = new GameObject("FI_ReelSound");
				// One reel source is kept across scene loads and reused.
				Object.DontDestroyOnLoad(go);
				_reelSrc = go.AddComponent<AudioSource>();
				_reelSrc.clip = _reel; _reelSrc.loop = true; _reelSrc.spatialBlend = 0f; _reelSrc.volume = 0.35f * 0.5f;
			}
			if (cam != null) _reelSrc.transform.position = cam.position;
			// Reel speed sets pitch, held between 0.5 and 1.6.
			_reelSrc.pitch = Mathf.Clamp(speed, 0.5f, 1.6f);
			if (!_reelSrc.isPlaying) _reelSrc.Play();
		}
		catch { }
	}
}
