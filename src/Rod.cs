/*
 * Runs the fishing rod as a frame-driven state machine that goes Idle, Casting, Waiting, Bite,
 * Reeling, Landed and back to Idle. Held is called each frame the rod is in hand; it records the
 * frame, notes which rod it is and returns the on-screen hint. Update advances the state from
 * click input and then calls Animate, which poses the rod model, bobber and line. Draw paints the
 * bite prompt, the fight panel, the log, the headline and the message line. All of these share the
 * static fields below. Update treats a frame where Held was not called as the rod being put away.
 */
using Il2CppFishNet;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using S1API.GameTime;
using UnityEngine;
using WoodKit;

namespace FishingMod;

/// <summary>
/// Go to the water, pick up the rod, and click to cast.
///
/// The line ends in a bobber, and when a fish bites depends on the rod, the time of day and the
/// weather. A nibble nudges the bobber but isn't a bite; striking on it spooks the fish. When one
/// bites you get a moment to click and hook it, and then the fight: hold to reel while it rests,
/// let go when it runs, and don't pull too hard or you snap the line.
///
/// Rod.Held is called every frame the rod is in hand. This class owns the state, the line, and
/// the draw.
/// </summary>
static class Rod
{
    /// <summary>
    /// Update moves Idle to Casting through TryCast, and Casting to Waiting once the flight time
    /// passes. Waiting goes to Bite when _biteAt arrives, and a click during Bite goes to Reeling
    /// through Hook. Fight goes to Landed at 1.6 m, and Landed goes back to Idle after 2.8 s
    /// through FinishLanding. Stop drops any state to Idle, and a missed Bite falls back to
    /// Waiting.
    /// </summary>
    enum State { Idle, Casting, Waiting, Bite, Reeling, Landed }

    /// <summary>
    /// Starts as Idle, the enum's default value.
    /// </summary>
    static State _state;
    /// <summary>
    /// Set by Held every frame. It decides reach, bite wait, the hook window, tension gain and reel
    /// speed, so it must not change under a live cast.
    /// </summary>
    static bool _pro;

    // The rig on screen. It comes up when the rod is actually in hand and goes when it isn't, so
    // putting it away or walking off mid-fight loses the fish.
    static int   _heldFrame = -10;
    /// <summary>
    /// Records which rod _view was built for; EnsureView rebuilds the model when this differs from
    /// _pro.
    /// </summary>
    static bool  _viewPro;
    static Camera            _cam;
    static GameObject        _view;
    static GameObject        _bobber;
    static GameObject        _shown;     // whatever came out of the water, dangling for a moment
    /// <summary>
    /// The child named "Tip" in the rod model, where the line starts. When it is null, Animate
    /// still poses the rod but draws no line or bobber.
    /// </summary>
    static Transform         _tip;
    static LineRenderer      _line;
    /// <summary>
    /// The Water.Aim result kept from the cast. Point is where the bobber lands, Kind feeds
    /// Catch.Roll and the place name, and Surface, when present, gives the water height.
    /// </summary>
    static Water.Target _target;
    /// <summary>
    /// _feet is the player's position at the cast, used both for the 5 m walk-off check and as the
    /// origin the fish is reeled toward. _flyFrom is where the bobber's flight starts, and _bob is
    /// where it landed.
    /// </summary>
    static Vector3    _feet, _flyFrom, _bob;
    /// <summary>
    /// _stateAt is the unscaled time the current state began, and every state timer measures from
    /// it. _biteAt is an absolute time, and _flyTime is a duration in seconds.
    /// </summary>
    static float  _stateAt, _biteAt, _flyTime;
    /// <summary>
    /// The bobber dips while now is before _nibbleUntil. _nibbleAt is when the next nibble may
    /// start, and _spookUntil keeps the spooked hint up.
    /// </summary>
    static float  _nibbleAt, _nibbleUntil, _spookUntil;
    static Species _fish;
    static float   _kg;
    static bool    _night;

    // The fishing log, and the aim hint, which is refreshed a few times a second.
    static bool   _log;
    /// <summary>
    /// The next unscaled time Hint may recompute the aim; until then it returns the cached
    /// _aimHint.
    /// </summary>
    static float   _aimAt;
    static string  _aimHint;

    // The fight.
    static float _dist, _tension, _slack, _stamina;
    /// <summary>
    /// _phaseEnd is when the fish switches between running and resting, and _runAt is when the
    /// current run began. _side is the fish's sideways offset in metres, and _sideVel is its drift
    /// rate during a run.
    /// </summary>
    static float _phaseEnd, _runAt, _side, _sideVel;
    /// <summary>
    /// _winding mirrors whether the button is held this frame; the reel sound and the fight panel's
    /// advice both read it.
    /// </summary>
    static bool _running, _winding;
    /// <summary>
    /// The camera-local rest position of the rod model; Animate pulls it back from here by tension.
    /// </summary>
    static readonly Vector3 HoldPos = new Vector3(0.3f, -0.34f, 0.45f);

    // What's on screen for a moment, after it happens.
    static string  _say;
    /// <summary>
    /// The headline title, subtitle and optional note, set through Title with their own colour and
    /// expiry.
    /// </summary>
    static string  _title;
    static string  _sub;
    static string  _note;
    static float   _sayUntil;
    static float   _titleUntil;
    static Color _sayCol;
    static Color _titleCol;
    /// <summary>
    /// The palette for the fight panel and the log.
    /// </summary>
    static readonly Color Bg   = new Color(0.05f, 0.08f, 0.10f, 0.92f), Track = new Color(0.16f, 0.20f, 0.22f),
                                Sub = new Color(0.72f, 0.78f, 0.80f), Teal = new Color(0.30f, 0.75f, 0.80f),
                                Green = new Color(0.30f, 0.75f, 0.35f), Amber = new Color(0.90f, 0.65f, 0.20f),
                                Red   = new Color(0.90f, 0.25f, 0.20f);

    /// <summary>
    /// True only in the Bite and Reeling states.
    /// </summary>
    public static bool Busy => _state == State.Reeling || _state == State.Bite;

    /// <summary>
    /// Draw computes _scale for each frame. Each panel sets _left and _top before calling R, so the
    /// order of those assignments matters.
    /// </summary>
    static float _scale;
    static float _left, _top;

    // The pro rod casts further.
    static float Reach => _pro ? 32f : 22f;

    /// <summary>
    /// Counts as raining when rain plus storm exceeds 0.3. Any exception, or a missing weather
    /// manager, reads as dry.
    /// </summary>
    static bool Raining
    {
        get
        {
            try
            {
                var c = Il2CppScheduleOne.DevUtilities.NetworkSingleton<Il2CppScheduleOne.Weather.EnvironmentManager>.Instance?._currentWeatherConditions;
                return c != null && (c.Rainy + c.Stormy) > 0.3f;
            }
            catch { return false; }
        }
    }

    /// <summary>
    /// One-line debug summary of the fight values; the fish name is blank when no fish is rolled.
    /// </summary>
    public static string DevState =>
        $"{_state} dist {_dist:0.0} tension {_tension:0.00} running {_running} fish {_fish?.Name}";

    /// <summary>
    /// Replaces whatever message is showing. It expires on the unscaled clock, so it runs out even
    /// while game time is scaled.
    /// </summary>
    public static void Say(string s, Color c, float secs = 3.5f)
    {
        _say = s; _sayCol = c; _sayUntil = Time.unscaledTime + secs;
    }

    /// <summary>Called every frame the rod is in hand.</summary>
    public static bool Held(ItemSpec s, Camera cam, Player pl, out string hint)
    {
        // Update compares this against the frame count to tell whether the rod is still in hand.
        _heldFrame = Time.frameCount;
        // The pro rod is recognised only by its item id.
        var pro = s.Id == FishCore.ProRodId;
        // Switching between the two rods with a line out ends the cast silently, because reach,
        // bite times and the hook window all depend on _pro. A catch already landed is kept.
        if (pro != _pro && _state == State.Landed) FinishLanding();
        else if (pro != _pro && _state != State.Idle) Stop(null);
        _pro  = pro;
        _cam  = cam;
        // The hint is recomputed every frame from the current state.
        hint  = Hint(pl);

        // Handled by us.
        return true;
    }

    /// <summary>
    /// Only Idle and Waiting produce a hint. Idle reuses the cached aim text between 0.15 s
    /// refreshes, and Waiting shows the spooked warning until _spookUntil.
    /// </summary>
    static string Hint(Player pl)
    {
        switch (_state)
        {
            case State.Idle:
                if (Time.unscaledTime >= _aimAt)
                {
                    _aimAt   = Time.unscaledTime + 0.15f;
                    _aimHint = Water.Aim(_cam, pl.transform.position, Reach, out var t, out var why)
                        ? "[Click] Cast into " + Water.NameAt(t.Kind, t.Point) + "    [R] Fishing log"
                        : why + "    [R] Fishing log";
                }
                return _aimHint;
            case State.Casting:
                return null;
            case State.Waiting:
                return Time.unscaledTime < _spookUntil
                    ? "Too early, you spooked it. Wait for the bobber to go right under."
                    : "Waiting for a bite...    [Click] Reel in";
            default:
                return null;
        }
    }

    /// <summary>
    /// Held may run before or after Update in a frame: the check only trips when Held was skipped
    /// on both this frame and the previous one.
    /// </summary>
    public static void Update()
    {
        // Held is called every frame the rod is in hand; if it wasn't called last frame, the rod
        // was put away.
        if (_heldFrame < Time.frameCount - 1 || _cam == null)
        {
            // Only a fight in progress loses the fish with a message; a cast, wait or bite ends
            // quietly. Landed is excluded, so the next line can still hand over the catch.
            if (_state != State.Idle && _state != State.Landed)
                Stop(_state == State.Reeling ? "You put the rod away and the fish got off." : null);
            if (_state == State.Landed) FinishLanding();
            HideView();
            _log = false;
            // Silences the reel sound, since the per-frame sound call at the end is skipped on
            // this path.
            FishSound.Reel(null, false);
            return;
        }

        var pl = Player.Local;
        // With no local player nothing advances, and Animate is not called either.
        if (pl == null) return;
        EnsureView();

        var now = Time.unscaledTime;
        var dt  = Time.deltaTime;
        // fire is the press edge used for casting, striking and hooking; hold is the held state
        // and drives only the fight.
        var fire  = Il2CppScheduleOne.GameInput.GetButtonDown(Il2CppScheduleOne.GameInput.ButtonCode.PrimaryClick);
        var hold  = Il2CppScheduleOne.GameInput.GetButton(Il2CppScheduleOne.GameInput.ButtonCode.PrimaryClick);

        if (_state != State.Idle && _state != State.Landed)
        {
            // Walking off with the line out reels in, or loses the fish mid-fight.
            var p = pl.transform.position;
            // The distance is measured on the ground plane only, so climbing or dropping does not
            // count. The radius is 5 m around where the cast was made.
            if (Vector2.Distance(new Vector2(p.x, p.z), new Vector2(_feet.x, _feet.z)) > 5f)
            { Stop(_state == State.Reeling ? "You walked off and the fish got away." : "You walked off and reeled in."); return; }
        }

        switch (_state)
        {
            case State.Idle:
                // The log toggles only while Idle, and the cast on the same frame closes it again.
                if (FybCommon.FortifyApi.KeyDown(KeyCode.R)) _log = !_log;
                if (fire) TryCast(pl);
                break;

            case State.Casting:
                // Lands the bobber at the aimed point once the flight time computed in TryCast has
                // passed, then schedules the first bite.
                if (now - _stateAt >= _flyTime)
                {
                    _state = State.Waiting; _stateAt = now; _bob = _target.Point;
                    FishSound.Plop(_bob);
                    NextBite(spooked: false);
                }
                break;

            case State.Waiting:
                // Checks run in priority order: a click first, then the bite time, then nibble
                // scheduling.
                if (fire)
                {
                    // Reeling in before anything here is fine; the bait's still down there.
                    if (now >= _nibbleUntil) { Stop("Reeled in."); return; }

                    // Striking on a nibble spooks the fish.
                    _spookUntil = now + 2.5f;
                    // Reschedules the bite with a 3 s penalty; the spooked hint stays up for 2.5
                    // s.
                    NextBite(spooked: true);
                }
                else if (now >= _biteAt)
                {
                    Bite();
                }
                else if (now >= _nibbleAt && now > _nibbleUntil + 0.5f && _biteAt - now > 1.2f)
                {
                    // Each nibble dips the bobber for 0.25 s, and the next one comes 1.5 to 4 s
                    // later.
                    _nibbleUntil = now + 0.25f;
                    _nibbleAt    = now + UnityEngine.Random.Range(1.5f, 4f);
                }
                break;

            case State.Bite:
                // The hook window is 1.5 s with the pro rod and 1.15 s otherwise. Missing it
                // returns to Waiting with a fresh wait, and the fish is rolled again at the next
                // bite.
                if (fire)
                {
                    Hook();
                }
                else if (now - _stateAt > (_pro ? 1.5f : 1.15f))
                {
                    Say("It took the bait and swam off. Wait for the next one.",
                        new Color(0.95f, 0.75f, 0.45f), 3f);
                    _state = State.Waiting; _stateAt = now;
                    NextBite(spooked: false);
                }
                break;

            case State.Reeling:
                Fight(hold, dt);
                break;

            case State.Landed:
                // The catch stays on show for 2.8 s before it is handed over.
                if (now - _stateAt > 2.8f) FinishLanding();
                break;
        }

        // Called every frame, so the reel sound stops as soon as winding stops or the state leaves
        // Reeling. The last argument is 0.7 while the fish runs and 1.1 otherwise.
        FishSound.Reel(_cam.transform, _state == State.Reeling && _winding, _running ? 0.7f : 1.1f);
        // Runs on every held frame, Idle included, so the idle sway and hidden line stay up to
        // date.
        Animate(now);
    }

    // Casts only when the aim lands on water within reach.
    static void TryCast(Player me)
    {
        // When the aim fails, the reason Water.Aim gives is shown for 2 s and nothing changes.
        if (!Water.Aim(_cam, me.transform.position, Reach, out var t, out var why))
        { Say(why, new Color(0.95f, 0.75f, 0.45f), 2f); return; }

        _log = false;
        _target     = t;
        _feet       = me.transform.position;
        _state      = State.Casting;
        _stateAt    = Time.unscaledTime;

        var d = Vector2.Distance(new Vector2(t.Point.x, t.Point.z), new Vector2(_feet.x, _feet.z));
        // The flight lasts 0.8 s plus 0.025 s per metre: 20 m gives 1.3 s, and 32 m gives 1.6 s.
        _flyTime = 0.8f + d * 0.025f;
        // The flight starts at the rod tip when the model has one, otherwise at the camera.
        _flyFrom = _tip != null ? _tip.position : _cam.transform.position;

        if (_bobber != null) _bobber.SetActive(true);
    }

    /// <summary>
    /// The wait starts as 4 to 14 s, scaled by the BiteTime setting with a floor of 0.05. It is cut
    /// to 75% with the pro rod, another 75% in the listed minute ranges, and 70% in rain. For
    /// example, 10 s with the pro rod, in range and raining, gives 10 × 0.75 × 0.75 × 0.7 ≈ 3.9 s;
    /// a spook then adds 3 s.
    /// </summary>
    static void NextBite(bool spooked)
    {
        var now = Time.unscaledTime;
        var wait = UnityEngine.Random.Range(4f, 14f) * Mathf.Max(0.05f, FishCore.BiteTime?.Value ?? 1f);
        if (_pro) wait *= 0.75f;

        try
        {
            int m = TimeManager.GetMinutesFrom24HourTime(TimeManager.CurrentTime);
            // Both minute ranges include their end values.
            if ((m >= 300 && m <= 450) || (m >= 1080 && m <= 1230)) wait *= 0.75f;
        }
        catch { }

        if (Raining) wait *= 0.7f;

        // A spooked fish takes longer to come back.
        if (spooked) wait += 3f;

        // With a 10 s wait the first nibble falls 1.5 to 8.5 s in. With a 2.2 s wait the floor
        // gives 1.5 to 1.6 s, and Update's 1.2 s guard then blocks it, because the bite is only
        // about 0.6 s away.
        _biteAt    = now + wait;
        // The first nibble comes between 1.5 s from now and 1.5 s before the bite. The 1.6 floor
        // keeps the range valid when the wait is short. Resetting _nibbleUntil means a click before
        // the first nibble just reels in.
        _nibbleAt  = now + UnityEngine.Random.Range(1.5f, Mathf.Max(1.6f, wait - 1.5f));
        _nibbleUntil = 0f;
    }

    /// <summary>
    /// The species and weight are rolled at the moment of the bite, from the water kind, the rod
    /// and whether it is night then.
    /// </summary>
    static void Bite()
    {
        _state   = State.Bite;
        _stateAt = Time.unscaledTime;

        // An error reading the time counts as day.
        try { _night = TimeManager.IsNight; } catch { _night = false; }
        _fish = Catch.Roll(_target.Kind, _pro, _night);
        _kg   = Catch.RollKg(_fish);

        FishSound.Bite(_bob);
    }

    /// <summary>
    /// Hook starts the fight from the horizontal distance between the cast spot and the bobber. It
    /// resets every fight value and starts in a rest phase of 1 to 2.2 s, so the first switch is
    /// always into a run.
    /// </summary>
    static void Hook()
    {
        _state   = State.Reeling;
        _stateAt = Time.unscaledTime;

        _dist    = new Vector2(_bob.x - _feet.x, _bob.z - _feet.z).magnitude;
        _tension = 0.2f; _slack = 0; _stamina = 1; _running = false; _side = 0; _sideVel = 0;
        _phaseEnd = Time.unscaledTime + UnityEngine.Random.Range(1f, 2.2f);

        FishSound.Splash(_bob);
    }

    /// <summary>
    /// A null reason ends the cast without a message, and snapped picks the red colour. The fight
    /// values are left as they are, because Hook resets them.
    /// </summary>
    static void Stop(string why, bool snapped = false)
    {
        // With dev keys on, logs the state change and its reason, or "quietly" when there is none.
        if (FybCommon.FortifyApi.DevKeys)
            WoodKit.Kit.Log?.Msg($"Fishing: {_state} -> Idle ({why ?? "quietly"}).");
        if (why != null)
            Say(why, snapped ? new Color(1f, 0.45f, 0.4f) : new Color(0.95f, 0.75f, 0.45f));
        _state = State.Idle;
        _fish  = null;
        if (_bobber != null) _bobber.SetActive(false);
        if (_line   != null) _line.enabled = false;
        FishSound.Reel(null, false);
    }

    /// <summary>
    /// The fish's pull is str = Fight × (0.4 + 0.6 × stamina). A fresh fish with Fight 0.8 pulls at
    /// 0.8, and a fully tired one at 0.32.
    /// </summary>
    static void Fight(bool reel, float dt)
    {
        var now = Time.unscaledTime;
        var s   = _fish.Fight;
        var str = s * (0.4f + 0.6f * _stamina);

        // The Difficulty setting, floored at 0.1, scales only tension gained while reeling.
        var diff = Mathf.Max(0.1f, FishCore.Difficulty?.Value ?? 1f);

        // Runs last 0.7 to 1.6 s × (0.4 + str), and rests 1.2 to 2.8 s × (1.3 − 0.7 str). At str
        // 0.8 that is about 1 to 1.9 s of running and 0.9 to 2.1 s of rest; at str 0.2, 0.4 to 1 s
        // and 1.4 to 3.3 s.
        if (now >= _phaseEnd)
        {
            _running = !_running;
            if (_running)
            {
                _runAt   = now;
                // Each run picks a random sideways drift of up to 1 + 3 × str metres per second,
                // in either direction.
                _sideVel = UnityEngine.Random.Range(-1f, 1f) * (1f + 3f * str);
            }
            _phaseEnd = now + (_running
                ? UnityEngine.Random.Range(0.7f, 1.6f) * (0.4f + str)
                : UnityEngine.Random.Range(1.2f, 2.8f) * (1.3f - str * 0.7f));
        }

        _winding = reel;

        if (_running)
        {
            // Tension from reeling against a run ramps from zero to full over the first 0.7 s, so
            // a late release is partly forgiven.
            var ramp = Mathf.Min(1f, (now - _runAt) / 0.7f);
            if (reel)
            {
                // Reeling into a run gains tension fast. With str 0.5, the standard rod,
                // difficulty 1 and full ramp, that is 2.6 per second, so tension goes from 0.2 to
                // a snap in about 0.3 s. The line comes in at only a fifth of the resting rate.
                _tension += (1.6f + 2f * str) * ramp * dt * (_pro ? 0.8f : 1f) * diff;
                _dist    -= 0.2f * (3.4f - 1.6f * s + (_pro ? 0.5f : 0)) * dt;
            }
            else
            {
                // Letting a fish run pays out 0.8 + 2.4 × str metres per second, while tension
                // eases toward 0.3 + 0.25 × str.
                _dist    += (0.8f + 2.4f * str) * dt;
                _tension += (0.3f + 0.25f * str - _tension) * Mathf.Min(1f, 2.5f * dt);
            }
            // Stamina drains 0.05 per second while the fish runs and 0.1 per second while it is
            // reeled at rest; it does not recover.
            _stamina -= 0.05f * dt;
            _side   += _sideVel * dt;
        }
        else
        {
            if (reel)
            {
                _tension += (0.12f + 0.3f * str) * dt * (_pro ? 0.8f : 1f) * diff;
                // The reel speed uses the species' Fight, not str, so tiring the fish doesn't
                // speed the reel. Fight 0.5 reels at 2.6 m/s, or 3.1 m/s with the pro rod.
                _dist    -= (3.4f - 1.6f * s + (_pro ? 0.5f : 0)) * dt;
                _stamina -= 0.1f * dt;
            }
            else
            {
                // Resting without reeling sheds 0.6 tension per second; the floor below stops it
                // going negative.
                _tension -= 0.6f * dt;
            }
            // During a rest the fish drifts back to centre at 0.6 m/s.
            _side = Mathf.MoveTowards(_side, 0f, 0.6f * dt);
        }

        _tension = Mathf.Max(0f, _tension);
        _stamina = Mathf.Max(0f, _stamina);
        // The sideways offset is kept within 35% of the line out, so the fish stays in a cone
        // toward the player.
        _side    = Mathf.Clamp(_side, -_dist * 0.35f, _dist * 0.35f);

        // Slack builds only when not reeling, with tension under 0.06, and after the first 1.5 s
        // of the fight; any reeling clears it.
        if (reel) _slack = 0f;
        else if (_tension < 0.06f && now - _stateAt > 1.5f) _slack += dt;

        // Checks run in a fixed order: snap, slack, run-out, then landing. The first one that
        // matches ends the step.
        if (_tension >= 1f)
        { FishSound.Snap(_cam.transform.position); Stop("Snap! The line broke and it got away.", true); return; }
        if (_slack > 3.5f)
        { Stop("The line went slack and it shook the hook loose."); return; }
        // The run-out limit is Reach + 12: 34 m with the standard rod and 44 m with the pro rod.
        // The Line out bar uses the same limit.
        if (_dist > Reach + 12f)
        { FishSound.Snap(_cam.transform.position); Stop("It ran out all your line and snapped it.", true); return; }
        if (_dist <= 1.6f) Land();
    }

    /// <summary>
    /// Land switches to Landed, shows the catch in front of the camera, and then either tosses
    /// junk, pays cash, or records a fish. The item itself is handed over later, in FinishLanding.
    /// </summary>
    static void Land()
    {
        _state   = State.Landed;
        _stateAt = Time.unscaledTime;
        FishSound.Splash(_bob);
        if (_bobber != null) _bobber.SetActive(false);

        var f = _fish;
        try
        {
            // Removes any catch still on display before showing the new one.
            if (_shown != null) Object.Destroy(_shown);

            // Shows the 3D model the item uses in your inventory and on the ground, and seats it in
            // front of you, scaled to its size and turned to face you.
            _shown = FishModels.Show(FishCore.Template(f));
            if (_shown != null)
            {
                _shown.transform.SetParent(_cam.transform, worldPositionStays: false);

                foreach (var r in _shown.GetComponentsInChildren<Renderer>(true))
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                var radius = f.IsFish ? 0.49f * f.Scale : 0.4f;
                // A fish with Scale 1 has radius 0.49 and sits about 0.99 m out, 0.17 m down.
                // Anything else uses radius 0.4 and sits 0.91 m out.
                var dist   = Mathf.Clamp(0.55f + radius * 0.9f, 0.7f, 2.4f);
                _shown.transform.localPosition = new Vector3(0.05f, f.IsFish ? -0.05f - 0.12f * f.Scale : -0.2f, dist);
                _shown.transform.localRotation = f.IsFish
                    ? Quaternion.Euler(0, 20, 90)          // belly toward you, head up
                    : Quaternion.Euler(10, 150, 0);        // a boot turned to face you
            }
        }
        catch (System.Exception e) { WoodKit.Kit.Log?.Warning($"Fishing: couldn't show the catch ({e.Message})."); }

        var nearby = Water.NameAt(_target.Kind, _target.Point);

        // Junk returns before Records, so it never reaches the log or the records.
        if (f.Kind == Haul.Junk)
        {
            Title(f.Name, "Not much use to anyone. You toss it back.", null, new Color(0.8f, 0.78f, 0.72f));
            WoodKit.Kit.Log?.Msg($"Fishing: pulled an {f.Name} out of {nearby}.");
            return;
        }
        if (f.Kind == Haul.Cash)
        {
            // Cash is picked between MinCash and Value and rounded to the nearest 10, so 137.4
            // becomes 140. A failed balance change is ignored, but the amount is still recorded as
            // earned.
            var cash = Mathf.Round(UnityEngine.Random.Range(f.MinCash, f.Value) / 10f) * 10f;
            try { S1API.Money.Money.ChangeCashBalance(cash, true, true); } catch { }
            Records.AddEarned(cash);
            Title(f.Name, $"${cash:N0} inside. Finders keepers.", null, new Color(0.55f, 0.95f, 0.55f));
            FybCommon.FortifyApi.Notify("Fishing", $"You fished a {f.Name} out of {nearby} with ${cash:N0} in it.");
            WoodKit.Kit.Log?.Msg($"Fishing: {f.Name} with ${cash:N0} from {nearby}.");
            return;
        }

        // Records.Add reports whether this is the first of its kind and whether it is a new best
        // weight.
        Records.Add(f, _kg, out var first, out var best);
        // The shown value is the species value times the FishValue setting, with a negative
        // setting treated as 0.
        var value = f.Value * Mathf.Max(0f, FishCore.FishValue?.Value ?? 1f);
        // A first catch takes the note ahead of a new best.
        var note  = first ? "First one! Added to your fishing log."
                  : best  ? "New personal best!" : null;
        var flair = f.Rarity == Rarity.Rare ? "RARE CATCH!  "
                  : f.Rarity == Rarity.Uncommon ? "Nice one!  " : "";

        Title(f.Name, $"{flair}{_kg:0.0} kg, worth ${value:N0}", note,
            f.Rarity == Rarity.Rare ? new Color(1f, 0.82f, 0.3f) : Color.white);

        if (f.Rarity == Rarity.Rare)
            FybCommon.FortifyApi.Notify("Fishing", $"You caught a {f.Name}! {_kg:0.0} kg.");

        WoodKit.Kit.Log?.Msg($"Fishing: caught a {f.Name}, {_kg:0.0} kg, in {nearby}{(first ? " (first)" : best ? " (best)" : "")}.");
    }

    /// <summary>
    /// Runs only after a Landed display or when the rod is put away mid-display. It clears the
    /// display and returns to Idle, then gives the item for fish only.
    /// </summary>
    static void FinishLanding()
    {
        var f = _fish;
        if (_shown != null) { Object.Destroy(_shown); _shown = null; }
        _state = State.Idle;
        _fish  = null;
        if (_line != null) _line.enabled = false;
        // Junk and cash are already settled in Land, so only fish go on to the inventory.
        if (f == null || !f.IsFish) return;

        // Full pockets don't lose the fish outright: it goes in a nearby cooler if there is one.
        try
        {
            // Builds one default instance of the fish's item by its id. Without an instance or an
            // inventory it gives nothing and says nothing.
            var def  = Il2CppScheduleOne.Registry.GetItem<Il2CppScheduleOne.ItemFramework.ItemDefinition>(f.Id);
            var inst = def?.GetDefaultInstance(1);
            var inv  = Il2CppScheduleOne.DevUtilities.PlayerSingleton<PlayerInventory>.Instance;
            if (inst == null || inv == null) return;

            // The item goes into the pockets if it fits, otherwise into a cooler near the player,
            // otherwise the fish is let go.
            if (inv.CanItemFitInInventory(inst, 1))
            {
                inv.AddItemToInventory(inst);
            }
            else if (Cooler.PutNearby(Player.Local.transform.position, inst))
            {
                Say($"Your pockets are full, so the {f.Name} went in the cooler.", Color.white);
            }
            else
            {
                Say($"Your pockets are full, so you let the {f.Name} go.", new Color(0.95f, 0.75f, 0.45f));
            }
        }
        catch (System.Exception e) { WoodKit.Kit.Log?.Warning($"Fishing: couldn't keep the catch ({e.Message})."); }
    }

    /// <summary>
    /// Sets the headline; it stays up for 3.2 s.
    /// </summary>
    static void Title(string t, string sub, string note, Color c)
    {
        _title = t; _sub = sub; _note = note; _titleCol = c;
        _titleUntil = Time.unscaledTime + 3.2f;
    }

    // ------------------------------------------------------------------ in your hands

    static void EnsureView()
    {
        // The existing model is reused only if it was built for the same rod and is still parented
        // to this camera; otherwise it is rebuilt, which covers both a rod swap and a camera
        // change.
        if (_view != null && _viewPro == _pro && _view.transform.parent == _cam.transform)
        { if (!_view.activeSelf) _view.SetActive(true); return; }
        if (_view != null) Object.Destroy(_view);

        // The same rod model the item has on the ground.
        _view  = FishModels.Show(WoodKit.Catalog.Get(_pro ? FishCore.ProRodId : FishCore.RodId)?.Template);
        // With no model, _view stays null, Animate does nothing, and the next frame tries again.
        if (_view == null) return;
        _viewPro = _pro;

        _view.name = "FI_RodView";
        _view.transform.SetParent(_cam.transform, worldPositionStays: false);
        _view.transform.localPosition = HoldPos;

        foreach (var r in _view.GetComponentsInChildren<Renderer>(true))
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        // The tip is searched for each time the model is rebuilt, since each rod model has its
        // own.
        _tip = FindDeep(_view.transform, "Tip");

        // The bobber is built once and kept across rod swaps. It is shown at three times scale and
        // stays hidden until a line is out.
        if (_bobber == null)
        {
            _bobber = FishModels.Show(FishCore.BobberTemplate);
            if (_bobber != null) { _bobber.name = "FI_Bobber"; _bobber.transform.localScale = Vector3.one * 3f; _bobber.SetActive(false); }
        }

        if (_line == null)
        {
            // The line has 16 points in world space, so it can span from the camera-parented tip
            // to the bobber out in the world.
            _line = new GameObject("FI_Line").AddComponent<LineRenderer>();
            _line.positionCount = 16;
            _line.startWidth = 0.004f;
            _line.endWidth   = 0.004f;
            _line.useWorldSpace = true;
            _line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Uses the URP unlit shader, falling back to the sprite shader when URP's isn't found.
            var m = new Material(Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Sprites/Default"));
            m.name = "FI_Line";
            var c = new Color(0.62f, 0.65f, 0.64f, 1f);
            m.color = c;
            // URP shaders read _BaseColor rather than the plain colour, so both are set.
            try { if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c); } catch { }
            _line.sharedMaterial = m;
            _line.enabled = false;
        }
    }

    /// <summary>
    /// Searches depth first and returns the first match in child order, t itself included; it
    /// returns null when nothing matches.
    /// </summary>
    static Transform FindDeep(Transform t, string name)
    {
        if (t == null) return null;
        if (t.name == name) return t;
        for (int i = 0; i < t.childCount; i++)
        { var r = FindDeep(t.GetChild(i), name); if (r != null) return r; }
        return null;
    }

    /// <summary>
    /// The rod and bobber are only hidden, so EnsureView can show them again. The displayed catch
    /// is destroyed instead.
    /// </summary>
    static void HideView()
    {
        if (_view   != null && _view.activeSelf)   _view.SetActive(false);
        if (_bobber != null && _bobber.activeSelf) _bobber.SetActive(false);
        if (_line   != null) _line.enabled = false;
        if (_shown  != null) { Object.Destroy(_shown); _shown = null; }
    }

    /// <summary>
    /// Ends any cast silently and destroys every object built here. The fields are nulled so
    /// EnsureView rebuilds from scratch.
    /// </summary>
    public static void Unload()
    {
        Stop(null);
        if (_view   != null) Object.Destroy(_view);
        if (_bobber != null) Object.Destroy(_bobber);
        if (_line   != null) Object.Destroy(_line.gameObject);
        if (_shown  != null) Object.Destroy(_shown);
        _shown = null; _bobber = null; _view = null; _line = null; _tip = null;
    }

    /// <summary>
    /// x, y and z are the rod's camera-local Euler angles, resting at (−32, 3, −6). Each state
    /// overrides some of them before the line is laid out.
    /// </summary>
    static void Animate(float now)
    {
        if (_view == null) return;

        var x    = -32f;
        var y    = 3f;
        var z    = -6f;
        var pos  = HoldPos;

        if (_state == State.Casting)
        {
            // Back, over, and the forward flick at release. Going straight down into a cast looks
            // like hitting something.
            var t = now - _stateAt;
            // Over 0.3 s the rod swings back to −78°, then forward to −14° in 0.2 s, then settles
            // to −28° by 0.9 s. At 0.4 s it is halfway forward, at −46°.
            x = t < 0.3f ? Mathf.Lerp(-32f, -78f, t / 0.3f)
              : t < 0.5f ? Mathf.Lerp(-78f, -14f, (t - 0.3f) / 0.2f)
              :            Mathf.Lerp(-14f, -28f, Mathf.Clamp01((t - 0.5f) / 0.4f));
        }
        else if (_state == State.Reeling)
        {
            // Leans back as it pulls, and shudders with the line.
            x = -34f + _tension * 16f + (_running ? Mathf.Sin(now * 38f) * 1.2f * _tension : 0f);
            // The yaw follows the fish sideways: the offset divided by at least 3 m of line,
            // clamped to ±0.35, turns the rod up to ±8.75°.
            y = 3f + Mathf.Clamp(_side / Mathf.Max(3f, _dist), -0.35f, 0.35f) * 25f;
            // Full tension draws the rod 4 cm toward the player.
            pos += new Vector3(0, 0, -_tension * 0.04f);
        }
        else if (_state == State.Bite)
        {
            x = -30f + Mathf.Sin(now * 30f) * 1.5f;
        }
        else if (_state == State.Landed)
        {
            // Raised high while the catch dangles.
            x = -48f;
        }
        else if (_state == State.Idle)
        {
            // A slow sway while nothing's going on, so the rod doesn't look frozen in place.
            x += Mathf.Sin(now * 1.3f) * 0.6f;
        }

        _view.transform.localPosition = pos;
        _view.transform.localRotation = Quaternion.Euler(x, y, z);

        // Line and bobber
        if (_tip == null || _bobber == null || _line == null) return;

        // The tip is read in world space, since the line is drawn in world space.
        var tip = _tip.position;
        // The bobber is visible in exactly these four states.
        var lineOut = _state == State.Casting || _state == State.Waiting || _state == State.Bite || _state == State.Reeling;
        if (_bobber.activeSelf != lineOut) _bobber.SetActive(lineOut);

        var end   = tip;
        var sag   = 0f;
        // Where the water surface is at that spot, if known, so the bobber sits on it; otherwise
        // the height the cast landed at.
        var surf  = _target.Surface != null ? _target.Surface.Y : _bob.y;

        switch (_state)
        {
            case State.Casting:
            {
                // For the first 0.35 s the bobber hangs 25 cm below the tip. After that it arcs to
                // the target with a peak of 1 + 0.22 × distance at the midpoint, so a 20 m cast
                // rises 5.4 m.
                var t = now - _stateAt;
                if (t < 0.35f)
                    end = tip + Vector3.down * 0.25f;           // still on the rod
                else
                {
                    var p = Mathf.Clamp01((t - 0.35f) / Mathf.Max(0.1f, _flyTime - 0.35f));
                    var d = (_target.Point - _flyFrom).magnitude;
                    end = Vector3.Lerp(_flyFrom, _target.Point, p)
                        + Vector3.up * (Mathf.Sin(p * Mathf.PI) * (1f + d * 0.22f));
                }
                sag = 0.02f;
                break;
            }
            case State.Waiting:
            {
                // Sits where it lands, nudging when something's taking a look at the bait, which
                // isn't part of the bite at all, just a fish brushing past, it's what gets you
                // watching the bobber in the first place.
                var nibble = now < _nibbleUntil ? 0.035f : 0f;
                // The bobber rides the surface with a gentle 1.2 cm swell, and a nibble drops it
                // 3.5 cm.
                end = new Vector3(_bob.x, surf + 0.01f + Mathf.Sin(now * 2.1f) * 0.012f - nibble, _bob.z);
                sag = 0.08f;
                break;
            }
            case State.Bite:
                // Down fast and shuddering: the one thing that's unmistakable.
                end = new Vector3(_bob.x + Mathf.Sin(now * 23) * 0.02f,
                                  surf - 0.11f,
                                  _bob.z + Mathf.Cos(now * 19) * 0.02f);
                sag = 0.03f;
                break;
            case State.Reeling:
            {
                // It comes toward you, and fights side to side as it does.
                var o = new Vector3(_bob.x - _feet.x, 0, _bob.z - _feet.z);
                // If the bobber landed at the player's feet there is no direction to reel along,
                // so the camera's forward is used.
                if (o.sqrMagnitude < 0.01f) o = _cam.transform.forward;
                o.y = 0; o.Normalize();
                var side = new Vector3(o.z, 0, -o.x);
                // The fish's drawn position comes from _dist and _side along the cast direction,
                // not from _bob, so it closes in as the line comes in.
                var fishAt = _feet + o * _dist + side * _side;
                end = new Vector3(fishAt.x + Mathf.Sin(now * 17f) * (_running ? 0.05f : 0.02f),
                                  surf - 0.05f + Mathf.Sin(now * 11f) * (_running ? 0.05f : 0.02f),
                                  fishAt.z + Mathf.Cos(now * 13f) * (_running ? 0.05f : 0.02f));
                // The line sags 5% of its length at zero tension and none at full tension.
                sag = (1f - _tension) * 0.05f;
                break;
            }
            case State.Landed:
                if (_shown != null)
                {
                    // The catch swings ±8° and decays by e^(−0.8t); by the 2.8 s mark that is
                    // about a tenth of the swing, under 1°.
                    var wob = Mathf.Sin((now - _stateAt) * 3.2f) * 8f * Mathf.Exp(-(now - _stateAt) * 0.8f);
                    bool fish = _fish != null && _fish.IsFish;
                    _shown.transform.localRotation = fish
                        ? Quaternion.Euler(0, 20 + wob, 90)
                        : Quaternion.Euler(10, 150 + wob, 0);
                    // For a fish the line ends at a point 0.22 × Scale along its local x axis; for
                    // anything else, 20 cm above the model.
                    end = fish
                        ? _shown.transform.TransformPoint(new Vector3(0.22f * _fish.Scale, 0, 0))
                        : _shown.transform.position + _cam.transform.up * 0.2f;
                }
                sag = 0f;
                break;
            default:
                // Idle shows no line.
                _line.enabled = false;
                return;
        }

        // The bobber is moved only while a line is out; when Landed the line ends at the catch
        // instead.
        if (lineOut) _bobber.transform.position = end;
        _line.enabled = true;
        var taut = (end - tip).magnitude;
        // The line's far end widens by 0.0009 per metre within 0.004 to 0.025, so a 20 m line ends
        // 0.018 wide.
        _line.endWidth = Mathf.Clamp(taut * 0.0009f, 0.004f, 0.025f);
        var n = _line.positionCount;
        for (int i = 0; i < n; i++)
        {
            var u = i / (float)(n - 1);
            // The sag follows a sine across the points and is deepest in the middle, at sag ×
            // length; a 20 m line while Waiting dips 1.6 m.
            var q = Vector3.Lerp(tip, end, u) + Vector3.down * (Mathf.Sin(u * Mathf.PI) * sag * taut);
            _line.SetPosition(i, q);
        }
    }

    // ------------------------------------------------------------------ drawing

    static Rect R(float x, float y, float w, float h)
        => new Rect(_left + x * _scale, _top + y * _scale, w * _scale, h * _scale);

    /// <summary>
    /// Font sizes scale with the UI but never go below 9.
    /// </summary>
    static int F(int size) => Mathf.Max(9, Mathf.RoundToInt(size * _scale));

    static void Label(float x, float y, float w, float h, string t, int size, Color c,
                      TextAnchor a = TextAnchor.MiddleLeft, bool bold = true)
        => Ui.Text(R(x, y, w, h), t, F(size), c, a, bold);

    /// <summary>
    /// The scale fits 1920×1080 with a 1.1 boost, clamped to 0.6 to 2; at 2560×1440 it is about
    /// 1.47.
    /// </summary>
    public static void Draw()
    {
        var now = Time.unscaledTime;
        _scale = Mathf.Clamp(Mathf.Min(Screen.height / 1080f, Screen.width / 1920f) * 1.1f, 0.6f, 2f);
        // Allows two frames without Held, one more than Update does, so the panels don't flicker
        // at the edge.
        bool held = _heldFrame >= Time.frameCount - 2;

        if (held && _state == State.Bite)
        {
            // If you don't react, it goes, so the prompt has to be obvious.
            _left = (Screen.width - 420 * _scale) / 2f; _top = Screen.height * 0.3f;
            // The bite banner pulses six times a second, strong for 60% of each pulse.
            var flash = new Color(0.6f, 0.12f, 0.08f, Mathf.Repeat(now * 6f, 1f) < 0.6f ? 0.92f : 0.75f);
            Ui.Fill(R(0, 0, 420, 70), flash);
            Label(0, 0, 420, 70, "BITE!  CLICK!", 34, Color.white, TextAnchor.MiddleCenter);
        }

        if (held && _state == State.Reeling) DrawFight(now);

        // The log only shows while no line is out.
        if (held && _log && _state == State.Idle) DrawLog();

        // Cast / catch headline
        if (_title != null && now < _titleUntil)
        {
            // The headline and message line are not tied to holding the rod, so they stay up after
            // it is put away.
            _left = (Screen.width - 640 * _scale) / 2f; _top = Screen.height * 0.12f;
            Ui.Fill(R(0, 0, 640, _note != null ? 120 : 92), new Color(0, 0, 0, 0.6f));
            Label(0, 6, 640, 44, _title.ToUpperInvariant(), 32, _titleCol, TextAnchor.MiddleCenter);
            Label(0, 50, 640, 30, _sub, 18, Color.white, TextAnchor.MiddleCenter, false);
            if (_note != null)
                Label(0, 82, 640, 30, _note, 18, new Color(1f, 0.85f, 0.35f), TextAnchor.MiddleCenter);
        }

        if (_say != null && now < _sayUntil)
        {
            float sw = Screen.width, sh = Screen.height;
            // The message box is in raw pixels and isn't scaled by _scale.
            var box = new Rect(sw * 0.5f - 420, sh * 0.735f, 840, 34);
            Ui.Fill(box, new Color(0, 0, 0, 0.6f));
            Ui.Text(box, _say, 17, _sayCol, TextAnchor.MiddleCenter, true);
        }
    }

    /// <summary>How a fish feels, for the fight panel.</summary>
    static string Feel(float fight)
    {
        // The thresholds apply to the species' Fight value, not to the current pull.
        if (fight < 0.1f)  return "Heavy, but it isn't fighting";
        if (fight < 0.3f)  return "Feels small";
        if (fight < 0.55f) return "A good fight";
        if (fight < 0.8f)  return "It's heavy!";
        return "It's a monster!";
    }

    static void DrawFight(float now)
    {
        _left = (Screen.width - 640 * _scale) / 2f; _top = Screen.height - 300 * _scale;
        Ui.Fill(R(0, 0, 640, 170), Bg);
        Ui.Frame(R(0, 0, 640, 170), Teal, Mathf.Max(1, 2f * _scale));

        Label(20, 8, 300, 34, "FISH ON!", 24, Color.white);
        Label(300, 8, 320, 34, Feel(_fish.Fight), 16, Sub, TextAnchor.MiddleRight);

        // Tension
        Label(20, 46, 100, 24, "Tension", 14, Sub);
        float tx = 120, tw = 500;
        Ui.Fill(R(tx, 48, tw, 20), Track);
        // The shaded zones, 0.6 to 0.85 and 0.85 to 1, match the colour thresholds below; the line
        // only breaks at 1.
        Ui.Fill(R(tx + tw * 0.6f, 48, tw * 0.25f, 20), new Color(0.35f, 0.28f, 0.12f));   // the risk zone
        Ui.Fill(R(tx + tw * 0.85f, 48, tw * 0.15f, 20), new Color(0.38f, 0.12f, 0.10f));  // the snap zone
        var c = _tension < 0.6f ? Green : _tension < 0.85f ? Amber : Red;
        // Above 0.85 the bar flashes white eight times a second.
        if (_tension >= 0.85f && Mathf.Repeat(now * 8f, 1f) < 0.5f) c = Color.white;
        Ui.Fill(R(tx, 48, tw * Mathf.Clamp01(_tension), 20), c);

        // Line out
        Label(20, 76, 100, 24, "Line out", 14, Sub);
        Ui.Fill(R(tx, 80, tw, 12), Track);
        // The bar is empty at the 1.6 m landing distance and full at the run-out limit. With the
        // standard rod, 17.8 m fills half.
        Ui.Fill(R(tx, 80, tw * Mathf.Clamp01((_dist - 1.6f) / (Reach + 12 - 1.6f)), 12), Teal);
        Label(tx, 94, tw, 20, $"{_dist:0.0} m", 13, Sub, TextAnchor.MiddleRight, false);

        string say;
        Color sc;
        // The advice follows a fixed priority: running, then too tight, then slack, then winding,
        // then the default.
        if (_running)       { say = "It's running! Let go of the mouse."; sc = Mathf.Repeat(now * 4f, 1f) < 0.6f ? new Color(1f, 0.5f, 0.4f) : Color.white; }
        else if (_tension >= 0.85f) { say = "Too tight! Ease off."; sc = new Color(1f, 0.5f, 0.4f); }
        else if (_slack > 1.0f)     { say = "The line's going slack. Reel!"; sc = Amber; }
        else if (_winding)  { say = "Reeling in...";         sc = new Color(0.6f, 0.95f, 0.6f); }
        else                { say = "Hold left click to reel it in."; sc = Color.white; }

        Label(0, 116, 640, 30, say, 20, sc, TextAnchor.MiddleCenter);
        Label(0, 142, 640, 22, "Reel while it rests. When it runs, let it.", 13, Sub, TextAnchor.MiddleCenter, false);
    }

    static void DrawLog()
    {
        // One column per water, so the panel is as tall as the longer list.
        int bay = 0, docks = 0;
        // Species are counted per water; anything not in the bay counts toward the docks column.
        foreach (var f in Catch.Fish) { if (f.Where == Waters.Bay) bay++; else docks++; }
        var rows = Mathf.Max(bay, docks);

        // The panel is 86 units of header, 26 per row and 50 of footer, so 8 rows make it 344
        // tall.
        float h = 86 + rows * 26 + 50;
        _left = (Screen.width - 720 * _scale) / 2f; _top = (Screen.height - h * _scale) * 0.45f;
        Ui.Fill(R(0, 0, 720, h), Bg);
        Ui.Frame(R(0, 0, 720, h), Teal, Mathf.Max(1, 2f * _scale));

        Label(22, 10, 400, 36, "FISHING LOG", 26, Color.white);
        Label(340, 10, 358, 36, $"{Records.SpeciesCaught} of {Records.SpeciesTotal} kinds    {Records.FishCaught} fish caught", 15, Sub, TextAnchor.MiddleRight);

        float colW = 330;
        for (int col = 0; col < 2; col++)
        {
            // Each column lists the species whose Where equals the Waters value for that column
            // index.
            var w  = (Waters)col;
            float x = 22 + col * (colW + 16);
            float y = 56;
            Label(x, y, colW, 26, col == 0 ? "THE BAY" : "THE DOCKS", 16, Teal);
            y += 30;
            foreach (var f in Catch.Fish)
            {
                if (f.Where != w) continue;
                // A species with no record shows "???" in grey, with its rarity in place of a
                // count.
                var r = Records.Get(f.Id);
                Ui.Fill(R(x, y, colW, 23), new Color(1, 1, 1, 0.04f));
                var nc = r == null ? new Color(0.45f, 0.5f, 0.52f)
                       : f.Rarity == Rarity.Rare ? new Color(1f, 0.82f, 0.3f)
                       : f.Rarity == Rarity.Uncommon ? new Color(0.6f, 0.85f, 1f) : Color.white;
                Label(x + 8, y, colW * 0.55f, 23, r == null ? "???" : f.Name, 14, nc);
                Label(x + colW * 0.5f, y, colW * 0.5f - 8, 23,
                    r != null ? $"x{r.Count}    best {r.BestKg:0.0} kg"
                              : (f.Rarity == Rarity.Rare ? "rare" : f.Rarity == Rarity.Uncommon ? "uncommon" : ""),
                    13, Sub, TextAnchor.MiddleRight, false);
                y += 26;
            }
        }

        Label(0, h - 38, 720, 26,
            $"Earned from fishing: ${Records.Earned:N0}.    Rare fish bite more at night, and everything bites more in the rain.    [R] Close",
            13, Sub, TextAnchor.MiddleCenter, false);
    }

    // ------------------------------------------------------------------ dev

    public static void DevBite()
    {
        // Works only while a line is in the water: from Waiting it rolls a bite first, and in
        // either state it then hooks at once.
        if (_state != State.Waiting && _state != State.Bite) { WoodKit.Kit.Log?.Msg($"Dev: no line in the water ({_state})."); return; }
        if (_state == State.Waiting) Bite();
        Hook();
        WoodKit.Kit.Log?.Msg($"Dev: hooked a {_fish?.Name} ({_kg:0.0} kg, fight {_fish?.Fight:0.00}) at {_dist:0.0} m.");
    }

    public static void DevLand()
    {
        // Putting the line at 1 m lands the fish on the next Fight step, as long as none of the
        // earlier checks in that step fires first.
        if (_state == State.Reeling) { _dist = 1f; WoodKit.Kit.Log?.Msg("Dev: landed."); }
    }
}
