/*
 * Builds the arena in dependency order. Effects, cues and the puff prefab come first, then the
 * mechs that take them, then the player prefab that takes the teleport effects. SystemGame and
 * SystemCommentator come last, because they are handed references to everything made before them.
 * Named fields are filled with chained Set calls, each returning the component it was called on,
 * so a result can be kept in a typed variable. NewEffect, NewControl and NewMech package the
 * repeated shapes, and each mech and the player get a Sampled component that is told their sprite
 * and the components that move them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level 1, the arena, built in code in place of the Unity scene: the game, commentary and replay
/// systems, the ground, two mechs with their switches, two targets, the ball, the camera, the
/// player and effect prefabs, teleport switches, background layers and a moving platform. Clips
/// and sounds are blank placeholders.
/// </summary>
public static class SceneGame
{
    public static void Build()
    {
        // A second SystemMain, which finds the first and destroys itself.
        new GameObject("SystemMain").AddComponent<SystemMain>().Set("m_systems", new List<Component>());

        // Replays slow down towards the end of the recording. Made before any Sampled object, so
        // that it starts first and every object's first sample is the same.
        new GameObject("SystemReplay").AddComponent<SystemReplay>()
            .Set("m_replaySpeedCurve", new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(3.0f, 0.4f)));

        // The box is 10 tall and centred at y = -5, so the ground's top is at y = 0 and it spans x
        // from -200 to 200.
        GameObject ground = Program.NewObject("Ground", null, 0.0f, -5.0f);
        // Ground's layer is looked up by name, while Platform, Floor and Player below use bare
        // layer numbers.
        ground.layer = LayerMask.NameToLayer("Ground");
        Program.AddBox(ground, 400.0f, 10.0f, 0.0f, false);

        GameObject cam = Program.NewObject("Camera", null, 0.0f, 10.0f);
        // Setting the world position afterwards moves the camera to z = -10, in front of sprites
        // at z = 0, while x and y stay at 0 and 10.
        cam.transform.position = new Vector3(0.0f, 10.0f, -10.0f);
        cam.AddComponent<Camera>().orthographicSize = 30.0f;
        // Set returns the CameraGame, so it is kept for the public field assignments that follow.
        CameraGame cameraGame = cam.AddComponent<CameraGame>().Set("m_shakeFalloffMult", 4.0f);
        cameraGame.m_ballDistShowTarget = 40.0f;
        cameraGame.m_offset = new Vector2(0.0f, 5.0f);
        cameraGame.m_zoomOutRadius = 10.0f;
        cameraGame.m_zoomInRadius = 20.0f;
        // The zoom radii are the same in play and replay.
        cameraGame.m_zoomOutRadiusReplay = 10.0f;
        cameraGame.m_zoomInRadiusReplay = 20.0f;

        // The far layer gets a multiplier of 0.8 and the near layer 0.4.
        Program.NewSprite("BackgroundFar", null, 0.0f, 0.0f).AddComponent<Parallax>().Set("m_parralaxMultiplier", 0.8f);
        Program.NewSprite("BackgroundNear", null, 0.0f, 0.0f).AddComponent<Parallax>().Set("m_parralaxMultiplier", 0.4f);

        GameObject platform = Program.NewSprite("Platform", null, 0.0f, 6.0f);
        platform.layer = 15;
        // With gravity off, the body does not fall from its height of 6.
        platform.AddComponent<Rigidbody>().useGravity = false;
        // The 1-tall box is centred 0.5 below the origin, so it spans y from 5 to 6 and its top is
        // level with the platform's position.
        Program.AddBox(platform, 10.0f, 1.0f, -0.5f, false);
        MovingPlatform moving = platform.AddComponent<MovingPlatform>();
        moving.m_speed = 3.0f;
        moving.m_flipTime = 4.0f;

        // The ball floats (no gravity); its detector pushes it out of the ground.
        GameObject ball = Program.NewSprite("Ball", null, 0.0f, 14.0f);
        // The ball also sits at y = 14, the same height as both targets.
        ball.AddComponent<Rigidbody>().useGravity = false;
        ball.AddComponent<SphereCollider>().radius = 1.0f;
        ball.AddComponent<RigidBodyCenter>();
        // There are two bands, soft for velocities of 50 to 500 and hard for 500 to 3000, and only
        // the hard band sets a screen shake. Each band has its own repeat time of 0.2 or 0.5,
        // besides the component's 0.1.
        ball.AddComponent<VelocitySound>().Set("m_minRepeatTime", 0.1f).Set("m_data", new object[]
        {
            Engine.Make(typeof(VelocitySound), "SoundData", "cue", Program.NewCue("SoundBallSoft", "SoundBallSoft", 0.3f),
                "m_minVelocity", 50.0f, "m_maxVelocity", 500.0f, "m_minVolume", 0.2f, "m_minPitch", 0.8f, "m_maxPitch", 1.2f, "m_minRepeatTime", 0.2f),
            Engine.Make(typeof(VelocitySound), "SoundData", "cue", Program.NewCue("SoundBallHard", "SoundBallHard", 0.5f),
                "m_minVelocity", 500.0f, "m_maxVelocity", 3000.0f, "m_minRepeatTime", 0.5f, "m_screenShakeIntensity", 1.0f),
        });
        // Sampled is told which exSprite to record. The player and the mechs pass theirs the same
        // way.
        ball.AddComponent<Sampled>().Set("m_sprite", ball.GetComponent<exSprite>());
        // The detector is a child at the ball's centre with the same radius of 1. As a trigger, it
        // reports overlaps without colliding.
        GameObject groundDetector = Program.NewObject("GroundDetector", ball.transform, 0.0f, 0.0f);
        groundDetector.AddComponent<SphereCollider>().isTrigger = true;
        groundDetector.GetComponent<SphereCollider>().radius = 1.0f;
        groundDetector.AddComponent<BallThroughGroundDetector>();

        // Target 1 is team 0's goal to hit, on team 1's side.
        Target[] targets = new Target[2];
        for (int i = 0; i < 2; ++i)
        {
            // Target1 is at x = 90, on the right, where team 1 spawns at x = 30 and beyond;
            // Target2 is at x = -90.
            GameObject target = Program.NewSprite("Target" + (i + 1), null, (i == 0) ? 90.0f : -90.0f, 14.0f);
            // The trigger box is 6 by 6 and centred on the target, so Target1 covers x from 87 to
            // 93.
            Program.AddBox(target, 6.0f, 6.0f, 0.0f, true);
            targets[i] = target.AddComponent<Target>();
        }

        // Effects and their clips.
        GameObject trail = NewEffect("PuffTrail", Program.NewClip("Trail", 0.3f, false));
        // The trail must exist before JetPuff, which is handed it. Both ranges are single values:
        // a speed of 20 and a drop distance of 2.
        GameObject puff = NewEffect("JetPuff", Program.NewClip("Puff", 0.6f, false));
        puff.AddComponent<ParticleMotion>()
            .Set("m_speed", new MinMaxRange(20.0f))
            .Set("m_trailObject", trail)
            .Set("m_trailDropDistance", new MinMaxRange(2.0f));
        // The side clip becomes the default. GetComponent pulls out the Effect that NewEffect
        // added, so the three direction clips can be set, and .gameObject goes back to the object.
        GameObject teleportOut = NewEffect("TeleportOut", Program.NewClip("TeleportOutSide", 0.5f, false))
            .GetComponent<Effect>()
            .Set("m_animationFront", Program.NewClip("TeleportOutFront", 0.5f, false))
            .Set("m_animationBack", Program.NewClip("TeleportOutBack", 0.5f, false))
            .Set("m_animationLeft", Program.NewClip("TeleportOutLeft", 0.5f, false))
            .gameObject;
        GameObject teleportIn = NewEffect("TeleportIn", Program.NewClip("TeleportIn", 0.5f, false));
        GameObject enemyOut = NewEffect("TeleportEnemyOut", Program.NewClip("TeleportEnemyOut", 0.5f, false));
        GameObject join = NewEffect("JoinEffect", Program.NewClip("Join", 0.5f, false));
        // JoinRing and JoinSmoke are built inline as effect prefabs of their own.
        join.GetComponent<Effect>()
            .Set("m_alsoSpawn", NewEffect("JoinRing", Program.NewClip("JoinRing", 0.5f, false)))
            .Set("m_spawnOnDestroy", NewEffect("JoinSmoke", Program.NewClip("JoinSmoke", 0.5f, false)));

        // One set of jet cues and one puff prefab are shared by both mechs.
        AudioCue jetStart = Program.NewCue("SoundJetStart", "SoundJetStart", 0.5f);
        AudioCue jetLoop = Program.NewCue("SoundJetLoop", "SoundJetLoop", 30.0f);
        AudioCue jetEnd = Program.NewCue("SoundJetEnd", "SoundJetEnd", 0.5f);
        // The mechs are mirrored. Mech1 is at x = -60 with arm angle 0, and Mech2 is at 60 with
        // arm angle 180, so each hand faces the centre.
        Mech mech1 = NewMech("Mech1", -60.0f, 0.0f, puff, jetStart, jetLoop, jetEnd);
        Mech mech2 = NewMech("Mech2", 60.0f, 180.0f, puff, jetStart, jetLoop, jetEnd);

        // Teleport switches on the ground, by each team's spawn.
        for (int i = 0; i < 2; ++i)
        {
            // Teleport1 is at x = -25 and Teleport2 at 25, both at ground level and with no
            // parent.
            NewControl((i == 0) ? Control.eType.Teleport1 : Control.eType.Teleport2, null, (i == 0) ? -25.0f : 25.0f, 0.0f);
        }

        // The player: a body, a trigger child that other players and switches see, and a sprite
        // child with its states.
        GameObject player = Program.NewPrefab("Player");
        player.layer = 9;
        // The body's gravity is off, while PlayerWelvavel is given its own m_gravity of 60.
        player.AddComponent<Rigidbody>().useGravity = false;
        PlayerWelvavel welvavel = player.AddComponent<PlayerWelvavel>()
            .Set("m_gravity", 60.0f)
            .Set("m_jumpMinHoldTime", 0.1f)
            .Set("m_jumpMaxHoldTime", 0.4f)
            .Set("m_teleportEffectAppear", teleportIn)
            .Set("m_teleportEffectDisappear", teleportOut)
            .Set("m_teleportEffectEnemyDisappear", enemyOut);
        // The trigger is 1 wide and 2 tall, centred 1 up, so it spans from the player's origin to
        // 2 above it.
        Program.AddBox(Program.NewObject("PlayerTrigger", player.transform, 0.0f, 0.0f), 1.0f, 2.0f, 1.0f, true);
        GameObject playerSprite = Program.NewSprite("PlayerSprite", player.transform, 0.0f, 0.0f);
        // Only Land moves on, to Idle when its clip finishes. The clips are left null here, while
        // the team setups below carry per-team clips.
        Program.AddStates(playerSprite,
            Program.NewState("Idle", null, "", 0.0f, false),
            Program.NewState("Run", null, "", 0.0f, false),
            Program.NewState("Jump", null, "", 0.0f, false),
            Program.NewState("Fall", null, "", 0.0f, false),
            Program.NewState("Land", null, "Idle", 0.0f, true));
        // The movement components are PlayerWelvavel and the sprite child's exSpriteAnimation,
        // which AddStates just ensured.
        player.AddComponent<Sampled>()
            .Set("m_sprite", playerSprite.GetComponent<exSprite>())
            .Set("m_movementComponents", new MonoBehaviour[] { welvavel, playerSprite.GetComponent<exSpriteAnimation>() });

        PlayerWelvavel.TeamSetup[] teams = new PlayerWelvavel.TeamSetup[2];
        for (int i = 0; i < 2; ++i)
        {
            GameObject teleportBall = Program.NewPrefab("TeleportBall" + i);
            teleportBall.AddComponent<exSprite>();
            teleportBall.AddComponent<ParticleSystem>();
            // Each team gets its own teleport ball prefab and five clips. Idle, run and fall loop,
            // while jump and land play once.
            teams[i] = new PlayerWelvavel.TeamSetup
            {
                m_idleAnim = Program.NewClip("Team" + i + "Idle", 1.0f, true),
                m_runAnim = Program.NewClip("Team" + i + "Run", 0.5f, true),
                m_jumpAnim = Program.NewClip("Team" + i + "Jump", 0.3f, false),
                m_fallAnim = Program.NewClip("Team" + i + "Fall", 0.5f, true),
                m_landAnim = Program.NewClip("Team" + i + "Land", 0.2f, false),
                m_teleportEffectBall = teleportBall,
            };
        }

        // Even ids are team 0 on the left, odd ids team 1 on the right.
        PlayerWelvavel.PlayerSetup[] setups = new PlayerWelvavel.PlayerSetup[4];
        for (int i = 0; i < setups.Length; ++i)
        {
            // x is ±30 plus ±4 for each earlier player on the same team. Ids 0 to 3 get -30, 30,
            // -34 and 34, all at y = 0.
            setups[i] = new PlayerWelvavel.PlayerSetup { m_team = i % 2, m_spawnPos = new Vector2(((i % 2 == 0) ? -30.0f : 30.0f) + ((i % 2 == 0) ? -4.0f : 4.0f) * (i / 2), 0.0f) };
        }

        // The marker starts at -30, the spawn of id 0.
        GameObject joinMarker = Program.NewSprite("JoinMarker", null, -30.0f, 0.0f);
        GameObject winMech1 = Program.NewSprite("WinMech1", null, -60.0f, 30.0f);
        GameObject winMech2 = Program.NewSprite("WinMech2", null, 60.0f, 30.0f);
        // The win sprites sit above each mech's x at y = 30 and start inactive.
        winMech1.SetActive(false);
        winMech2.SetActive(false);
        GameObject replaySkip = Program.NewObject("ReplaySkip", null, 0.0f, 25.0f);
        replaySkip.AddComponent<TextMesh>().text = "Hold to skip";

        // The match flow. SystemGame queues Countdown, GameComplete, WinScoreboardIn, EndWait and
        // EndWipe; timers move on the rest.
        GameObject game = new GameObject("SystemGame");
        // Every next state is empty, so no state here names its successor.
        game.AddComponent<MenuStateMachine>().m_states = new List<MenuState>
        {
            Program.NewMenuState("Init", 0.1f, ""),
            Program.NewMenuState("Intro", 1.0f, ""),
            Program.NewMenuState("Join", 0.0f, ""),
            Program.NewMenuState("Countdown", 1.0f, ""),
            Program.NewMenuState("Countdown1", 1.0f, ""),
            Program.NewMenuState("CountdownZero", 1.0f, ""),
            Program.NewMenuState("Game", 0.0f, ""),
            Program.NewMenuState("GameComplete", 0.0f, ""),
            Program.NewMenuState("WinScoreboardIn", 1.0f, ""),
            Program.NewMenuState("WinTeamsIn", 1.0f, ""),
            Program.NewMenuState("WinWait", 2.0f, ""),
            Program.NewMenuState("Rewinding", 1.0f, ""),
            Program.NewMenuState("Replaying", 0.0f, ""),
            Program.NewMenuState("EndWait", 0.0f, ""),
            Program.NewMenuState("EndWipe", 1.0f, ""),
            Program.NewMenuState("End", 0.0f, ""),
        };
        // SystemGame is added after the menu machine on the same object and after every piece it
        // is handed, so each Set receives an object that already exists.
        game.AddComponent<SystemGame>()
            .Set("m_teamSetup", teams)
            .Set("m_playerSetup", setups)
            .Set("m_mech1", mech1)
            .Set("m_mech2", mech2)
            .Set("m_target1", targets[0])
            .Set("m_target2", targets[1])
            .Set("m_winSpriteMech1", winMech1)
            .Set("m_winSpriteMech2", winMech2)
            .Set("m_textReplaySkip", replaySkip)
            .Set("m_prefabPlayer", player)
            .Set("m_prefabPlayerJoinEffect", join)
            .Set("m_playerJoinFlashingThing", joinMarker.transform)
            .Set("m_music", Program.NewCue("MusicGame", "MusicGame", 60.0f))
            .Set("m_musicReplay", Program.NewCue("MusicReplay", "MusicReplay", 60.0f))
            .Set("m_soundGameStart", Program.NewCue("SoundGameStart", "SoundGameStart", 1.0f))
            .Set("m_soundGoal", Program.NewCue("SoundGoal", "SoundGoal", 1.0f))
            .Set("m_soundAmbient", Program.NewCue("SoundAmbient", "SoundAmbient", 600.0f))
            .Set("m_soundControlOn", Program.NewCue("SoundControlOn", "SoundControlOn", 0.2f))
            .Set("m_soundControlOff", Program.NewCue("SoundControlOff", "SoundControlOff", 0.2f));

        // A cue for each comment type, commentator and team focus, named as
        // Comment.VerifyAudioCue reads them. A clip's last digit picks the other commentator's
        // reply; the replies' own clips end in 0, so a reply gets none.
        List<GameObject> cues = new List<GameObject>();
        // Type 0 is skipped. Each remaining type makes commentators × 3 cues, named
        // type_commentator plus a focus digit from 0 to 2.
        for (int type = 1; type < Comment.CommentTypeNames.Length; ++type)
        {
            // A type counts as a reply when it lies between CTReplyAgree and CTReplyMisc, both
            // ends included.
            bool reply = type >= (int)Comment.eCommentType.CTReplyAgree && type <= (int)Comment.eCommentType.CTReplyMisc;
            for (int commentator = 0; commentator < Comment.CommentatorNames.Length; ++commentator)
            {
                for (int focus = 0; focus < 3; ++focus)
                {
                    string name = Comment.CommentTypeNames[type] + "_" + Comment.CommentatorNames[commentator] + focus;
                    // For a non-reply the digit runs from 1 to 7. For example, type 2, commentator
                    // 1 and focus 0 give 1 + (3 % 7) = 4, so the clip ends in _4.
                    int digit = reply ? 0 : 1 + (type + commentator + focus) % 7;
                    // Each cue is 2 seconds long, and the list stores the cues' GameObjects, not
                    // their AudioCue components.
                    cues.Add(Program.NewCue(name, name + "_" + digit, 2.0f).gameObject);
                }
            }
        }
        new GameObject("SystemCommentator").AddComponent<SystemCommentator>().Set("m_audioCues", cues);
    }

    /// <summary>
    /// An effect prefab that plays its clip once and goes.
    /// </summary>
    private static GameObject NewEffect(string name, exSpriteAnimClip clip)
    {
        GameObject effect = Program.NewPrefab(name);
        effect.AddComponent<exSprite>();
        effect.AddComponent<exSpriteAnimation>();
        // Only the default clip is set; callers add any other fields afterwards through
        // GetComponent<Effect>.
        effect.AddComponent<Effect>().Set("m_animationDefault", clip);
        return effect;
    }

    private static Control NewControl(Control.eType type, Transform parent, float x, float y)
    {
        // The object is named after its type, such as Teleport1.
        GameObject obj = Program.NewSprite(type.ToString(), parent, x, y);
        // The trigger is 1.5 wide and 3 tall, centred 1.5 up, so it spans from the switch's origin
        // to 3 above it.
        Program.AddBox(obj, 1.5f, 3.0f, 1.5f, true);
        // Off is first in the list and On second. Both clips loop, and neither state moves on by
        // itself.
        Program.AddStates(obj,
            Program.NewState("Off", Program.NewClip("SwitchOff", 1.0f, true), "", 0.0f, false),
            Program.NewState("On", Program.NewClip("SwitchOn", 1.0f, true), "", 0.0f, false));
        Control control = obj.AddComponent<Control>();
        control.m_type = type;
        return control;
    }

    /// <summary>
    /// A mech: a body players stand on, a trigger around its cabin holding a switch of each kind,
    /// wheels, a thruster with its jet, and a magnet arm facing the given angle.
    /// </summary>
    private static Mech NewMech(string name, float x, float armAngle, GameObject puff, AudioCue jetStart, AudioCue jetLoop, AudioCue jetEnd)
    {
        // At rest on its wheels: at the start ratio they sit 4.3 below the body, and hold their
        // centres 4 (suspension and radius) above the ground.
        GameObject mech = Program.NewSprite(name, null, x, 8.3f);
        // The body starts at y = 8.3, the wheel centres' height of 4 plus the 4.3 gap.
        mech.AddComponent<Rigidbody>().mass = 100.0f;

        GameObject floor = Program.NewObject("Floor", mech.transform, 0.0f, 0.0f);
        floor.layer = 8;
        Program.AddBox(floor, 46.0f, 1.0f, 0.0f, false);
        // MechTrigger sits 3 up with a 6-tall box centred on it, so it spans local y from 0 to 6
        // across the floor's full width of 46.
        Program.AddBox(Program.NewObject("MechTrigger", mech.transform, 0.0f, 3.0f), 46.0f, 6.0f, 0.0f, true);
        // The teleporter is at local x = -21, inside the floor's span of -23 to 23.
        GameObject teleporter = Program.NewObject("Teleporter", mech.transform, -21.0f, 1.0f);
        Transform switches = Program.NewObject("Switches", mech.transform, 0.0f, 0.5f).transform;
        // This covers every type from WheelsRight up to, but not including, Teleport1, so the two
        // teleport switches stay outside. x = -18 + 3 × the type's value, so a value of 2 gives
        // -12.
        for (Control.eType type = Control.eType.WheelsRight; type < Control.eType.Teleport1; ++type)
        {
            NewControl(type, switches, -18.0f + 3.0f * (int)type, 0.0f);
        }

        // The wheel group sits 4 below the body. Each wheel has a radius of 2 and a suspension
        // distance of 2.
        GameObject wheels = Program.NewObject("Wheels", mech.transform, 0.0f, -4.0f);
        List<WheelCollider> wheelColliders = new List<WheelCollider>();
        List<Transform> wheelVisuals = new List<Transform>();
        for (int i = 0; i < 2; ++i)
        {
            WheelCollider wheel = Program.NewObject((i == 0) ? "WheelL" : "WheelR", wheels.transform, (i == 0) ? -15.0f : 15.0f, 0.0f).AddComponent<WheelCollider>();
            wheel.radius = 2.0f;
            wheel.suspensionDistance = 2.0f;
            wheelColliders.Add(wheel);
            // Each visual takes its collider's local x of ±15, so m_wheels and m_wheelVisuals line
            // up by index.
            wheelVisuals.Add(Program.NewSprite((i == 0) ? "WheelVisualL" : "WheelVisualR", wheels.transform, wheel.transform.localPosition.x, 0.0f).transform);
        }

        // The thruster points up and its jet, pointing down, drops puffs through a clip event.
        GameObject thruster = Program.NewObject("Thruster", mech.transform, 0.0f, -2.0f);
        thruster.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
        // With the thruster turned 90°, its local x of -3 lies 3 below it. The extra 180° turns
        // the jet's own x axis downward.
        GameObject jet = Program.NewSprite("Jet", thruster.transform, -3.0f, 0.0f);
        jet.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
        jet.AddComponent<Jet>();
        exSpriteAnimClip jetClip = Program.NewClip("JetLoop", 0.2f, true);
        // At 0.1 s into each 0.2 s loop, the clip calls AnimJetSpawn with the puff prefab, once
        // per loop.
        jetClip.eventInfos.Add(new exSpriteAnimClip.EventInfo { time = 0.1f, methodName = "AnimJetSpawn", objectParam = puff });
        Program.AddStates(jet, Program.NewState("On", jetClip, "", 0.0f, false));
        // The jet starts inactive and is handed to Mech as m_jetEffects.
        jet.SetActive(false);

        GameObject arm = Program.NewObject("Arm", mech.transform, 0.0f, 6.0f);
        arm.transform.localEulerAngles = new Vector3(0.0f, 0.0f, armAngle);
        // The hand sits 8 along the turned arm: at local (8, 6) for angle 0 and (-8, 6) for 180.
        GameObject hand = Program.NewSprite("Hand", arm.transform, 8.0f, 0.0f);
        // The detector shares the hand's position, with a trigger radius of 3.
        GameObject detector = Program.NewObject("BallDetector", arm.transform, 8.0f, 0.0f);
        detector.AddComponent<SphereCollider>().isTrigger = true;
        detector.GetComponent<SphereCollider>().radius = 3.0f;
        detector.AddComponent<BallDetector>();

        Mech m = mech.AddComponent<Mech>();
        m.m_thrusterForceCurveSpeed = 0.02f;
        m.m_armTopSpeed = 60.0f;
        m.m_armAcceleration = 240.0f;
        m.m_armDeceleration = 10.0f;
        m.m_magnetForce = 60.0f;
        m.m_magnetThrowImpulse = 40.0f;
        m.m_wheelBrakeTorque = 3000.0f;
        // The curve holds 10000 from -50 to 0, then drops to 0 at 30.
        m.m_wheelTorqueCurve = new AnimationCurve(new Keyframe(-50.0f, 10000.0f), new Keyframe(0.0f, 10000.0f), new Keyframe(30.0f, 0.0f));
        m.m_bodyHeightCurve = new AnimationCurve(new Keyframe(0.0f, 4.0f), new Keyframe(1.0f, 7.0f));
        m.m_thrustPowerCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
        m.m_thrustHeightCurve = new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(100.0f, 0.2f));
        m.m_thrustSpeedCurve = new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(40.0f, 0.0f));
        // Both fields point to one curve object, so editing it in place changes both.
        m.m_thrustSpeedVertCurve = m.m_thrustSpeedCurve;
        m.m_magnetAngleMult = new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(180.0f, 0.8f));
        m.m_magnetDistanceMult = new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(30.0f, 0.0f));
        // With a single key, this curve returns 6 at every input.
        m.m_magnetAngleOffsetY = new AnimationCurve(new Keyframe(0.0f, 6.0f));
        m.m_wheels = wheelColliders;
        m.m_wheelVisuals = wheelVisuals;
        m.m_thrusterObject = thruster.transform;
        m.m_armObject = arm.transform;
        m.m_handObject = hand.transform;
        m.m_jetEffects = jet;
        m.m_teleporter = teleporter.transform;
        m.Set("m_soundJetStart", jetStart).Set("m_soundJetLoop", jetLoop).Set("m_soundJetEnd", jetEnd);
        mech.AddComponent<Sampled>()
            .Set("m_sprite", mech.GetComponent<exSprite>())
            .Set("m_movementComponents", new MonoBehaviour[] { m });
        return m;
    }
}
