/*
 * Builds AnimStateMachine and MenuStateMachine objects in code from Program-made states and steps
 * frames to check how they move between states. The AnimStateMachine tests cover timers, clip
 * ends, ranged timers, transition masks, the queue, enter, exit and update listeners, and the
 * actions a state performs on entry. The MenuStateMachine tests share one machine per test, made
 * after 150 frames, whose listeners log every enter and exit into m_calls. They cover timed,
 * input, back and instant transitions, traversal, and waiting on an animation.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StateMachineTests : GameTest
{
    private static AnimState NewState(string name, exSpriteAnimClip clip, string next, MinMaxRange time, bool onFinish)
    {
        // Zero is passed as the fixed time and then replaced with a range, so a state gets either
        // one fixed timer or a range rolled on each entry.
        AnimState state = Program.NewState(name, clip, next, 0.0f, onFinish);
        state.m_transitionOnTime = time;
        return state;
    }

    [Fact]
    public void AnimStatesMoveOnByTimerAndClipEndAndARangedTimerRollsEachEntry()
    {
        // A loops ClipA and leaves after 0.5 s; B plays its 0.3 s clip once and moves on when it
        // ends; C has no clip and waits 0.2 to 0.6 s before going back to A.
        AnimStateMachine machine = Program.AddStates(new GameObject("Machine"),
            NewState("A", Program.NewClip("ClipA", 1.0f, true), "B", new MinMaxRange(0.5f), false),
            NewState("B", Program.NewClip("ClipB", 0.3f, false), "C", new MinMaxRange(0.0f), true),
            NewState("C", null, "A", new MinMaxRange(0.2f, 0.6f), false));
        exSpriteAnimation anim = machine.GetComponent<exSpriteAnimation>();
        Run("1");
        Assert.Equal("A", machine.GetStateName());
        Assert.Equal("ClipA", anim.GetCurrentAnimation().name);
        // The transition time is A's timer, B's clip length of 0.3, and 0 for a name that is not
        // found.
        Assert.Equal(0.5f, machine.GetStateTransitionTime("A"));
        Assert.Equal(0.3f, machine.GetStateTransitionTime("B"));
        Assert.Equal(0.0f, machine.GetStateTransitionTime("Nope"));

        // Thirty frames, 0.5 s, take A to B with more than 0.2 s of B's clip still left; 20 more
        // frames pass the clip's end and reach C.
        Run("30");
        Assert.Equal("B", machine.GetStateName());
        Assert.True(machine.GetStateTimeRemaining() > 0.2f);
        Run("20");
        Assert.Equal("C", machine.GetStateName());

        // Each stay in C lasts a new roll of 0.2 to 0.6 s.
        HashSet<int> stays = new HashSet<int>();
        for (int i = 0; i < 4; ++i)
        {
            int frames = 0;
            for (; machine.GetStateName() == "C"; ++frames)
            {
                Run("1");
            }
            stays.Add(frames);
            // At 60 frames a second, 0.2 s is 12 frames and 0.6 s is 36, and the upper bound of 37
            // allows one frame of slack.
            Assert.InRange(frames, 12, 37);
            while (machine.GetStateName() != "C")
            {
                Run("1");
            }
        }
        // Only a fresh roll on each entry could give more than one distinct stay length.
        Assert.True(stays.Count > 1);
    }

    [Fact]
    public void AnimStatesKeepToTheirMaskQueueAndTellTheirListeners()
    {
        AnimState a = NewState("A", null, "", new MinMaxRange(0.0f), false);
        a.m_allowedTransitions = AnimState.eStates.State1;
        AnimState b = NewState("B", null, "", new MinMaxRange(0.0f), false);
        b.m_allowedTransitions = AnimState.eStates.State2;
        // A may go only to B and B only to C, as the SetState checks below confirm.
        AnimStateMachine machine = Program.AddStates(new GameObject("Machine"), a, b, NewState("C", null, "", new MinMaxRange(0.0f), false));
        List<string> calls = new List<string>();
        machine.SetDelegateOnEnterState((id, name) => calls.Add("enter from " + name));
        machine.SetDelegateOnExitState((id, name) => calls.Add("exit to " + name + " in " + machine.GetStateName()));
        // A second enter listener is added alongside the first rather than replacing it, so every
        // entry logs "enter from" and then "also from".
        machine.SetDelegateOnEnterState((id, name) => calls.Add("also from " + name));
        machine.SetDelegateUpdateState((id, name) => calls.Add("update " + name));
        Run("1");

        // The first state keeps to its mask too.
        machine.SetState("C");
        Assert.Equal("A", machine.GetStateName());
        machine.SetState("B");
        machine.SetState("A");
        Assert.Equal("B", machine.GetStateName());
        // The captured text holds only what this single SetState logged.
        Assert.Contains("error: Tried to set invalid state name: Nope", CaptureSetState(machine, "Nope"));
        machine.SetStateIfFound("Nope");

        // After queuing C and then Nope, B remains; after QueueStateIfFound with the same pair, C
        // is reached, so an unfound name there leaves the queued C in place.
        machine.QueueState("C");
        machine.QueueState("Nope");
        Run("1");
        Assert.Equal("B", machine.GetStateName());
        machine.QueueStateIfFound("C");
        machine.QueueStateIfFound("Nope");
        Run("1");
        Assert.Equal("C", machine.GetStateName());
        // AnimSetState sent as a message switches state at once, with no frame run.
        machine.SendMessage("AnimSetState", "A");
        Assert.Equal("A", machine.GetStateName());

        // Exit listeners get the state being entered and run before the switch, and enter
        // listeners get the state just left. The first entry logs "exit to A in " with an empty
        // current name and no enter, and update runs once per frame for the current state.
        Assert.Equal(new List<string> { "exit to A in ", "update A", "exit to B in A", "enter from A", "also from A", "update B", "update B",
            "exit to C in B", "enter from B", "also from B", "exit to A in C", "enter from C", "also from C" }, calls);
    }

    private string CaptureSetState(AnimStateMachine machine, string name)
    {
        // The substring from Output's earlier length is exactly what this SetState logged.
        int before = Output.Length;
        machine.SetState(name);
        return Output.Substring(before);
    }

    [Fact]
    public void EnteringAnAnimStateTurnsObjectsOnAndOffDrivesOthersAndSounds()
    {
        GameObject lamp = new GameObject("Lamp");
        GameObject shade = new GameObject("Shade");
        lamp.SetActive(false);
        AnimStateMachine other = Program.AddStates(new GameObject("Other"),
            NewState("Idle", null, "", new MinMaxRange(0.0f), false), NewState("Lit", null, "", new MinMaxRange(0.0f), false));
        GameObject sprite = new GameObject("Sprite");
        sprite.AddComponent<exSpriteAnimation>();
        sprite.SetActive(false);

        AnimState on = NewState("On", null, "", new MinMaxRange(0.0f), false);
        on.m_turnOn.Add(lamp);
        on.m_turnOff.Add(shade);
        on.m_sound = Program.NewCue("SoundOn", "SoundOn", 0.5f);
        on.m_animate.Add(new AnimStateActionAnimate { m_object = other.gameObject, m_state = "Lit" });
        on.m_animate.Add(new AnimStateActionAnimate { m_object = sprite, m_animation = Program.NewClip("Glow", 1.0f, true) });
        // Entering On turns the inactive lamp on and the shade off, sets Other to Lit, activates
        // the sprite and plays Glow on it, and sounds SoundOn.
        AnimStateMachine machine = Program.AddStates(new GameObject("Machine"), NewState("Off", null, "", new MinMaxRange(0.0f), false), on);
        Run("1");
        Assert.Contains("sound: SoundOn", CaptureSetState(machine, "On"));
        Assert.True(lamp.activeSelf);
        Assert.False(shade.activeSelf);
        Assert.Equal("Lit", other.GetStateName());
        Assert.True(sprite.activeSelf);
        Assert.True(sprite.GetComponent<exSpriteAnimation>().IsPlaying("Glow"));

        // A new clip for a state takes the old one's place.
        machine.SetStateAnim(0, Program.NewClip("Dark", 1.0f, true));
        machine.SetState("Off");
        Assert.Equal("Dark", machine.GetComponent<exSpriteAnimation>().GetCurrentAnimation().name);
    }
}

public class MenuStateMachineTests : GameTest
{
    private readonly MenuStateMachine m_machine;
    private readonly List<string> m_calls = new List<string>();

    public MenuStateMachineTests()
    {
        Run("150");
        m_machine = new GameObject("Flow").AddComponent<MenuStateMachine>();
        m_machine.SetDelegateOnEnterState((id, name) => m_calls.Add("from " + name));
        m_machine.SetDelegateOnExitState((id, name) => m_calls.Add("to " + name));
    }

    private MenuState Add(string name, float time, string next)
    {
        MenuState state = Program.NewMenuState(name, time, next);
        // The order of adding sets each state's place: the first is entered on the first frame and
        // SetState(int) counts by it.
        m_machine.m_states.Add(state);
        return state;
    }

    [Fact]
    public void MenuStatesMoveOnByTimeNameInputAndBack()
    {
        // Intro leaves for Menu after 0.25 s, 15 frames, so 16 frames reach Menu; because Intro
        // names Menu, Skipped is passed over.
        Add("Intro", 0.25f, "Menu");
        Add("Skipped", 0.0f, "");
        MenuState menu = Add("Menu", 0.0f, "");
        menu.m_transitionOnInput = true;
        menu.m_backTransitionOnInput = true;
        menu.m_backState = "Intro";
        MenuState timedBack = Add("Timed", 0.0f, "");
        timedBack.m_backTransitionOnTime = 0.25f;
        timedBack.m_transitionOnInput = true;
        timedBack.m_backTransitionOnInput = true;
        Add("Last", 0.0f, "");
        Run("1");
        Assert.Equal("Intro", m_machine.GetStateName());
        Run("16");
        Assert.Equal("Menu", m_machine.GetStateName());

        // The keyboard reads Space/Return forward and Escape/Backspace back.
        Run("1 U", "1");
        Assert.Equal("Menu", m_machine.GetStateName());
        Run("1 Return");
        Assert.Equal("Timed", m_machine.GetStateName());
        Run("16");
        Assert.Equal("Menu", m_machine.GetStateName());
        // Backspace follows Menu's m_backState to Intro.
        Run("1", "1 Backspace");
        Assert.Equal("Intro", m_machine.GetStateName());
        // Each exit entry names the state entered and each enter entry the state left; the first
        // entry logs only "to Intro", as no state was left.
        Assert.Equal(new List<string> { "to Intro", "to Menu", "from Intro", "to Timed", "from Menu", "to Menu", "from Timed", "to Intro", "from Menu" }, m_calls);

        // A gamepad used last is read through its buttons, a press at a time; an assigned player
        // through theirs.
        m_machine.SetState("Menu");
        Run("3 pad2.Action1");
        Assert.Equal("Timed", m_machine.GetStateName());
        Run("3 pad2.Action2");
        Assert.Equal("Menu", m_machine.GetStateName());
        // Player 0 is given Devices[1], and the machine then follows player 0 for the two back
        // presses that reach Intro.
        SystemPlayers.GetPlayer(0).AssignController(InControl.InputManager.Devices[1]);
        m_machine.SetPlayerId(0);
        Run("1", "1 pad2.Action2", "1 pad1.Action2");
        Assert.Equal("Intro", m_machine.GetStateName());
    }

    [Fact]
    public void AnInstantBackStatePassesOnAndTraversalStepsThroughEachState()
    {
        Add("A", 0.0f, "");
        // B goes back instantly on entry, so SetState(1), which selects B by its place, ends on A
        // with the calls "to B", "to A", "from B".
        Add("B", 0.0f, "").m_backTransitionInstant = true;
        MenuState c = Add("C", 0.0f, "");
        c.m_backState = "E";
        Add("D", 0.0f, "").m_backState = "C";
        Add("E", 0.0f, "").m_backState = "D";
        Run("1");
        m_machine.TraverseToState("C");
        Assert.Equal("C", m_machine.GetStateName());
        m_calls.Clear();
        m_machine.SetState(1);
        Assert.Equal("A", m_machine.GetStateName());
        Assert.Equal(new List<string> { "to B", "to A", "from B" }, m_calls);

        // The back states form a loop, C to E to D to C, so going back from D toward A never
        // arrives: a warning is logged and the machine stays on D.
        m_machine.TraverseToState("D");
        m_machine.TraverseBackToState("A");
        Assert.Equal("D", m_machine.GetStateName());
        Assert.Contains("warning: ...Due to infinite state traverse back loop", Output);
        m_machine.TraverseToState("A");
        Assert.Equal("A", m_machine.GetStateName());
    }

    [Fact]
    public void AMenuStateWaitsForItsAnimationAndShowsItsObjects()
    {
        GameObject panel = new GameObject("Panel");
        panel.SetActive(false);
        exSpriteAnimation anim = new GameObject("Anim").AddComponent<exSpriteAnimation>();
        MenuState show = Add("Show", 0.0f, "");
        show.m_turnOn.Add(panel);
        // Show turns the panel on, plays the 0.3 s Open clip once, waits for it to end, and sounds
        // on entry; Shown turns the panel off.
        show.m_animate.Add(new MenuStateActionAnimate { m_object = anim.gameObject, m_animation = Program.NewClip("Open", 0.3f, false) });
        show.m_transitionOnAnimFinishObject = anim;
        show.m_sound = Program.NewCue("SoundShow", "SoundShow", 0.1f);
        Add("Shown", 0.0f, "").m_turnOff.Add(panel);
        // The first frame enters Show, the first state added.
        Assert.Contains("sound: SoundShow", Run("1"));
        Assert.True(panel.activeSelf);
        Assert.True(anim.IsPlaying("Open"));
        // Eleven frames, about 0.18 s, are short of the 0.3 s clip, so Show holds; after 21
        // frames, 0.35 s, the machine has moved to Shown.
        Run("10");
        Assert.Equal("Show", m_machine.GetStateName());
        Run("10");
        Assert.Equal("Shown", m_machine.GetStateName());
        Assert.False(panel.activeSelf);
    }
}
