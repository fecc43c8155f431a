/*
 * Builds the menu level. SystemMain is made first with the two system prefabs. Next come the
 * camera, four items with lit and unlit states, the selector, wipe, balls, info text, controls
 * picture, and an info panel with slide-in and slide-out transitions. The menu's states reference
 * that panel directly. MenuMain is added last and receives every piece through chained Set calls,
 * each returning the component. The arrays filled in one loop share an index, so items[i] and
 * texts[i] both belong to names[i].
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level 0, the main menu, built in code in place of the Unity scene: SystemMain with its systems,
/// the menu and its states, four items, the selector, the wipe, the info panel and text, the
/// controls picture and the menu's sounds. Clips and sounds are blank placeholders.
/// </summary>
public static class SceneMenuMain
{
    public static void Build()
    {
        // Systems, cloned under SystemMain when it wakes and kept across scenes.
        GameObject players = Program.NewPrefab("SystemPlayers");
        // SystemPlayers is capped at four players, matching the four player setups in the arena.
        players.AddComponent<SystemPlayers>().Set("m_maxPlayers", 4);
        GameObject audio = Program.NewPrefab("SystemAudio");
        audio.AddComponent<SystemAudio>();
        // Here m_systems is a two-element array, while the arena's SystemMain gets an empty List.
        new GameObject("SystemMain").AddComponent<SystemMain>()
            .Set("m_systems", new Component[] { players.GetComponent<SystemPlayers>(), audio.GetComponent<SystemAudio>() });

        GameObject cam = Program.NewObject("Camera", null, 0.0f, 0.0f);
        cam.transform.position = new Vector3(0.0f, 0.0f, -10.0f);
        cam.AddComponent<Camera>().orthographicSize = 30.0f;
        cam.AddComponent<CameraMenu>();

        // Items, in the order of MenuMain.eItems, each lit "On" or unlit "Off".
        string[] names = { "Play", "Info", "Website", "Quit" };
        Transform[] items = new Transform[names.Length];
        exSpriteAnimClip[] texts = new exSpriteAnimClip[names.Length];
        for (int i = 0; i < names.Length; ++i)
        {
            // The items are spaced 20 apart from x = -30, giving -30, -10, 10 and 30, and each is
            // scaled to 12 by 4.
            GameObject item = Program.NewSprite("Item" + names[i], null, -30.0f + 20.0f * i, 0.0f);
            item.transform.localScale = new Vector3(12.0f, 4.0f, 1.0f);
            item.AddComponent<Renderer>();
            Program.AddStates(item,
                Program.NewState("Off", Program.NewClip(names[i] + "Off", 1.0f, true), "", 0.0f, false),
                Program.NewState("On", Program.NewClip(names[i] + "On", 1.0f, true), "", 0.0f, false));
            items[i] = item.transform;
            // texts[i] is the caption clip for names[i], kept separate from the item's own Off and
            // On clips.
            texts[i] = Program.NewClip("Text" + names[i], 1.0f, true);
        }

        GameObject itemText = Program.NewSprite("ItemText", null, 0.0f, -8.0f);
        // The selector starts under Play at x = -30, 2 below the items.
        GameObject selector = Program.NewSprite("Selector", null, -30.0f, -2.0f);
        GameObject wipe = Program.NewObject("Wipe", null, 0.0f, 0.0f);
        wipe.AddComponent<Animation>();
        // The wipe starts inactive.
        wipe.SetActive(false);
        GameObject balls = Program.NewObject("Balls", null, 0.0f, 0.0f);
        GameObject ball = Program.NewPrefab("MenuBall");
        ball.AddComponent<exSprite>();
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<SphereCollider>();

        GameObject info = Program.NewObject("TextInfo", null, 0.0f, -14.0f);
        info.AddComponent<TextMesh>().font = new Font();
        info.AddComponent<Renderer>();
        info.AddComponent<FontColor>();
        info.SetActive(false);

        GameObject controls = Program.NewSprite("Controls", null, 0.0f, -20.0f);
        controls.AddComponent<exSpriteAnimation>();

        // The info panel slides in and out.
        GameObject panel = Program.NewSprite("InfoPanel", null, 0.0f, -100.0f);
        // Transition 0 slides the panel from y = -100 up to 0 in 0.5 s, and transition 1 slides it
        // back. These indices are the m_transitionId values that InfoIn and InfoOut use below.
        panel.AddComponent<TransitionLerpPos>().Set("m_data", new object[]
        {
            Engine.Make(typeof(TransitionLerpPos), "TransitionData", "m_startPos", new Vector2(0.0f, -100.0f), "m_endPos", new Vector2(0.0f, 0.0f), "m_time", 0.5f),
            Engine.Make(typeof(TransitionLerpPos), "TransitionData", "m_startPos", new Vector2(0.0f, 0.0f), "m_endPos", new Vector2(0.0f, -100.0f), "m_time", 0.5f),
        });
        // The panel starts inactive at y = -100, the first transition's start point.
        panel.SetActive(false);

        // States below 2 are the intro, which Escape skips.
        MenuState wipeIn = Program.NewMenuState("WipeIn", 0.5f, "");
        wipeIn.m_sound = Program.NewCue("SoundWipe", "SoundWipe", 0.5f);
        MenuState main = Program.NewMenuState("Main", 0.0f, "");
        // Entering Main turns the panel off.
        main.m_turnOff.Add(panel);
        MenuState infoIn = Program.NewMenuState("InfoIn", 0.5f, "");
        infoIn.m_animate.Add(new MenuStateActionAnimate { m_object = panel, m_transitionId = 0 });
        MenuState infoState = Program.NewMenuState("Info", 0.0f, "");
        // From Info, input goes back to InfoOut, which then moves to Main after 0.5 s.
        infoState.m_backTransitionOnInput = true;
        infoState.m_backState = "InfoOut";
        MenuState infoOut = Program.NewMenuState("InfoOut", 0.5f, "Main");
        infoOut.m_animate.Add(new MenuStateActionAnimate { m_object = panel, m_transitionId = 1 });

        GameObject menu = new GameObject("Menu");
        // The list order puts Intro at 0 and WipeIn at 1, the two states below 2. Inserting a
        // state ahead of them changes which states that threshold covers.
        menu.AddComponent<MenuStateMachine>().m_states = new List<MenuState>
        {
            Program.NewMenuState("Intro", 1.0f, ""),
            wipeIn,
            Program.NewMenuState("MainIn", 0.5f, ""),
            main,
            Program.NewMenuState("PlayTransition", 1.0f, ""),
            Program.NewMenuState("Play", 0.0f, ""),
            infoIn,
            infoState,
            infoOut,
        };
        // ItemText's exSpriteAnimation is created inside this Set call, so it exists only from
        // here on.
        menu.AddComponent<MenuMain>()
            .Set("m_menuItems", items)
            .Set("m_menuItemTextAnims", texts)
            .Set("m_menuItemText", itemText.AddComponent<exSpriteAnimation>())
            .Set("m_menuSelector", selector.transform)
            .Set("m_wipe", wipe.GetComponent<Animation>())
            .Set("m_ballContainer", balls.transform)
            .Set("m_prefabPhysicsBall", ball)
            .Set("m_textInfo", info.GetComponent<TextMesh>())
            .Set("m_animControls", controls.GetComponent<exSpriteAnimation>())
            .Set("m_animControlsNonShared", Program.NewClip("ControlsNonShared", 1.0f, true))
            .Set("m_animControlsShared", Program.NewClip("ControlsShared", 1.0f, true))
            .Set("m_music", Program.NewCue("MusicMenu", "MusicMenu", 60.0f))
            .Set("m_soundChangeSelection", Program.NewCue("SoundChangeSelection", "SoundChangeSelection", 0.2f))
            .Set("m_soundSelect", Program.NewCue("SoundSelect", "SoundSelect", 0.3f));
    }
}
