/*
 * Drives the game from standard input. Main boots once, then feeds each line to Execute until
 * input ends or Engine.quitRequested turns true. Boot must run before Execute, because Execute
 * sizes its pad table from s_pads, and the levels must be registered before LoadLevel(0). A
 * numbered command sets both gamepads' controls for its whole run. Then, on each frame, it holds
 * the keyboard keys, updates InputManager and advances Engine one frame. Show prints a text
 * snapshot, and the remaining helpers build objects, colliders, clips, cues and states for the
 * scene builders, with s_spriteCount giving every new clip its own sprite index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using InControl;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The start: what Unity's player and scenes would be. Boots both levels, the keyboard (from the
/// game's own profile) and two gamepads, then runs an input script a line at a time.
/// </summary>
public static class Program
{
    /// <summary>
    /// The two gamepads in pad1, pad2 order. Execute writes every control of each one before a
    /// command's frames run.
    /// </summary>
    private static InputDevice[] s_pads;
    /// <summary>
    /// Counter shared by every clip from NewClip. It is pre-incremented, so the first clip gets
    /// index 1 and no two clips share an index.
    /// </summary>
    private static int s_spriteCount;

    public static void Main()
    {
        Boot();
        string line;
        // quitRequested is tested before the next line is read, so a quit during a command stops
        // the loop without consuming more input.
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            Execute(line);
        }
    }

    public static void Boot()
    {
        Engine.Reset(0);
        InputManager.Reset();
        InputManager.AttachDevice(new UnityInputDevice(new InControlProfileKeyboardC()));
        // pad1 in a script maps to index 0 here and pad2 to index 1.
        s_pads = new InputDevice[] { new InputDevice("Gamepad 1"), new InputDevice("Gamepad 2") };
        foreach (InputDevice pad in s_pads)
        {
            InputManager.AttachDevice(pad);
        }
        // Registration order sets the level indices: the menu is 0 and the arena is 1, so
        // LoadLevel(0) starts at the menu.
        Engine.AddLevel("SceneMenuMain", SceneMenuMain.Build);
        Engine.AddLevel("SceneGame", SceneGame.Build);
        Engine.LoadLevel(0);
    }

    /// <summary>
    /// "N [key ...]" runs N frames holding those keys (KeyCode names, or gamepad controls such as
    /// pad1.Action1 and pad2.LeftStickX=-1); "show" prints the scene; "#" starts a comment.
    /// </summary>
    public static void Execute(string line)
    {
        // Runs of spaces or tabs act as one separator, and an all-blank line gives no words.
        string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        int frames;
        // Only the first word can start a comment. A # later in the line is read as a key and
        // fails.
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return;
        }
        if (words[0] == "show")
        {
            Show();
            return;
        }
        // A zero or negative count is accepted. It runs no frames but still sets the pads below.
        if (!int.TryParse(words[0], out frames))
        {
            Console.WriteLine("unknown command: " + words[0]);
            return;
        }

        List<KeyCode> keys = new List<KeyCode>();
        // One value per pad and control, indexed by (int)type. Controls not named on this line
        // stay 0, so each command releases whatever the last one held.
        float[,] padValues = new float[s_pads.Length, Enum.GetValues(typeof(InputControlType)).Length];
        for (int i = 1; i < words.Length; ++i)
        {
            // A limit of 3 splits pad2.LeftStickX=-1 into pad2, LeftStickX and -1, and
            // pad1.Action1 into two parts; a plain key such as Space stays whole.
            string[] control = words[i].Split(new char[] { '.', '=' }, 3);
            KeyCode key;
            InputControlType type;
            int pad;
            float value = 1.0f;
            if (control.Length == 1 && Enum.TryParse(words[i], out key))
            {
                keys.Add(key);
            }
            else if (control.Length >= 2 && control[0].StartsWith("pad") && int.TryParse(control[0].Substring(3), out pad)
                && pad >= 1 && pad <= s_pads.Length && Enum.TryParse(control[1], out type)
                && (control.Length == 2 || float.TryParse(control[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value)))
            {
                // This branch needs a pad number from 1 to the pad count after "pad", a known
                // control and, if a third part is present, an invariant-culture float; without one
                // the value is 1. For example, pad2.LeftStickX=-1 stores -1 at [1, LeftStickX]. If
                // a control is repeated, the last value wins.
                padValues[pad - 1, (int)type] = value;
            }
            else
            {
                // One bad word aborts the whole line before any pad is set or frame is run, so
                // valid words earlier on the line have no effect.
                Console.WriteLine("unknown key: " + words[i]);
                return;
            }
        }

        // Zeros are written too, so each pad holds exactly this line's values for all of its
        // frames.
        for (int p = 0; p < s_pads.Length; ++p)
        {
            foreach (InputControlType type in Enum.GetValues(typeof(InputControlType)))
            {
                s_pads[p].SetValue(type, padValues[p, (int)type]);
            }
        }
        // The keys are handed over again each frame, before InputManager.Update reads the devices
        // and Engine.Frame runs the scene.
        for (int f = 0; f < frames && !Engine.quitRequested; ++f)
        {
            Engine.HoldKeys(keys);
            InputManager.Update();
            Engine.Frame();
        }
    }

    /// <summary>
    /// The scene as text, in place of the screen: the camera with its position and size, and each
    /// active object that shows a sprite or text or runs a state machine, with its position,
    /// playing clip, state, text and flips.
    /// </summary>
    public static void Show()
    {
        foreach (GameObject go in (GameObject[])Object.FindObjectsOfType(typeof(GameObject)))
        {
            exSprite sprite = go.GetComponent<exSprite>();
            exSpriteAnimation anim = go.GetComponent<exSpriteAnimation>();
            AnimStateMachine animStates = go.GetComponent<AnimStateMachine>();
            MenuStateMachine menuStates = go.GetComponent<MenuStateMachine>();
            TextMesh text = go.GetComponent<TextMesh>();
            Camera camera = go.GetComponent<Camera>();
            // An object with only an exSpriteAnimation does not qualify and is left out.
            if (sprite == null && animStates == null && menuStates == null && text == null && camera == null)
            {
                continue;
            }

            // The cast to Vector2 drops z, so the camera's depth of -10 is not printed.
            string line = go.name + " " + (Vector2)go.transform.position;
            if (camera != null)
            {
                // The invariant culture and one decimal make a size of 30 print as 30.0 on any
                // locale.
                line += " size=" + camera.orthographicSize.ToString("0.0", CultureInfo.InvariantCulture);
            }
            // With nothing playing, clip= is simply omitted.
            if (anim != null && anim.GetCurrentAnimation() != null)
            {
                line += " clip=" + anim.GetCurrentAnimation().name;
            }
            if (animStates != null)
            {
                line += " state=" + animStates.GetStateName();
            }
            // An object with both machines prints two state= fields, the AnimStateMachine's first.
            if (menuStates != null)
            {
                line += " state=" + menuStates.GetStateName();
            }
            if (text != null)
            {
                line += " text=\"" + text.text + "\"";
            }
            if (sprite != null && !sprite.enabled)
            {
                line += " hidden";
            }
            if (sprite != null && sprite.isHFlipped)
            {
                line += " hflip";
            }
            if (sprite != null && sprite.isVFlipped)
            {
                line += " vflip";
            }
            Console.WriteLine(line);
        }
    }

    //-------------------------------------------------------------------------
    // Helpers for the scenes

    public static GameObject NewObject(string name, Transform parent, float x, float y)
    {
        GameObject go = new GameObject(name);
        // The parent is set before localPosition, so x and y are relative to it. With a null
        // parent they are world coordinates, and z is always 0.
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, 0.0f);
        return go;
    }

    public static GameObject NewSprite(string name, Transform parent, float x, float y)
    {
        GameObject go = NewObject(name, parent, x, y);
        go.AddComponent<exSprite>();
        return go;
    }

    public static GameObject NewPrefab(string name)
    {
        return Engine.Prefab(new GameObject(name));
    }

    public static BoxCollider AddBox(GameObject go, float width, float height, float centerY, bool trigger)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        // Depth is fixed at 1 and centerY shifts the box upward, so AddBox(go, 1, 2, 1, true)
        // spans from the origin to 2 above it.
        box.size = new Vector3(width, height, 1.0f);
        box.center = new Vector3(0.0f, centerY, 0.0f);
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>
    /// A blank clip: a name, a length and one sprite index of its own.
    /// </summary>
    public static exSpriteAnimClip NewClip(string name, float length, bool loop)
    {
        exSpriteAnimClip clip = ScriptableObject.CreateInstance<exSpriteAnimClip>();
        clip.name = name;
        clip.length = length;
        clip.wrapMode = loop ? WrapMode.Loop : WrapMode.Once;
        // The counter is not reset by Boot, so indices keep climbing across both scene builds.
        clip.frameInfos.Add(new exSpriteAnimClip.FrameInfo { index = ++s_spriteCount });
        return clip;
    }

    /// <summary>
    /// A cue prefab with one silent sound.
    /// </summary>
    public static AudioCue NewCue(string name, string clipName, float seconds)
    {
        AudioCue cue = NewPrefab(name).AddComponent<AudioCue>();
        // The clip has seconds × 1000 samples at 1000 Hz, mono, truncated to whole samples, so 0.3
        // s gives 300. No data is written to it.
        cue.m_sounds.Add(AudioClip.Create(clipName, (int)(seconds * 1000), 1, 1000, false));
        return cue;
    }

    public static AnimState NewState(string name, exSpriteAnimClip clip, string next, float time, bool onFinish)
    {
        // Every list starts empty rather than null. The time is a single-value MinMaxRange, so
        // GetRandom returns it unchanged.
        return new AnimState
        {
            m_name = name,
            m_animation = clip,
            m_nextState = next,
            m_transitionOnTime = new MinMaxRange(time),
            m_transitionOnFinish = onFinish,
            m_turnOn = new List<GameObject>(),
            m_turnOff = new List<GameObject>(),
            m_animate = new List<AnimStateActionAnimate>(),
        };
    }

    public static AnimStateMachine AddStates(GameObject go, params AnimState[] states)
    {
        // The exSpriteAnimation is added only when missing, but a new AnimStateMachine is added on
        // every call.
        if (go.GetComponent<exSpriteAnimation>() == null)
        {
            go.AddComponent<exSpriteAnimation>();
        }
        AnimStateMachine machine = go.AddComponent<AnimStateMachine>();
        // The states keep the order they were passed in.
        machine.m_states.AddRange(states);
        return machine;
    }

    public static MenuState NewMenuState(string name, float time, string next)
    {
        // Unlike NewState, the time is assigned directly and not wrapped in a MinMaxRange.
        return new MenuState
        {
            m_name = name,
            m_transitionOnTime = time,
            m_nextState = next,
            m_turnOn = new List<GameObject>(),
            m_turnOff = new List<GameObject>(),
            m_animate = new List<MenuStateActionAnimate>(),
        };
    }
}
