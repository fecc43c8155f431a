/*
 * Tests the replay system in a running match. Objects given a Sampled component are recorded as
 * frames run. The tests then call SystemReplay's Rewind, Play and Record and check positions,
 * visibility and sprites during playback. Move drags an object right by 0.1 a frame while
 * recording goes on. RunUntil steps single frames until a condition holds and fails after 900.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ReplayTests : GameTest
{
    public ReplayTests()
    {
        StartMatch();
    }

    private static GameObject NewSampled(string name, bool rewindOnly)
    {
        GameObject go = new GameObject(name);
        // The rewindOnly flag marks the objects that the fourth test expects to be removed when
        // recording resumes from before they began.
        go.AddComponent<Sampled>().Set("m_rewindOnly", rewindOnly);
        return go;
    }

    /// <summary>
    /// Runs frames, moving the object right by 0.1 each frame.
    /// </summary>
    private void Move(GameObject go, int frames)
    {
        for (int i = 0; i < frames; ++i)
        {
            go.transform.position += Vector3.right * 0.1f;
            Run("1");
        }
    }

    private void RunUntil(System.Func<bool> condition)
    {
        // The loop stops early once the condition holds, and the assert afterwards fails the test
        // if it never did.
        for (int i = 0; i < 900 && !condition(); ++i)
        {
            Run("1");
        }
        Assert.True(condition());
    }

    [Fact]
    public void ObjectsArePlayedBackBetweenSamplesAndAppearAtTheirStart()
    {
        // The box is made 60 frames in, so the recording holds a stretch from before it existed.
        Run("60");
        GameObject box = NewSampled("Box", false);
        Move(box, 120);

        // Rewinding eases into its speed, and hides the box before its first sample.
        SystemReplay.Rewind();
        Run("1");
        Assert.True(SystemReplay.deltaTime < 1.0f / 60.0f);
        RunUntil(() => !box.activeSelf);
        RunUntil(SystemReplay.GetReplayAtStart);
        // The box starts at the origin, so its first samples lie near x 0 and it is below 1 at the
        // replay's start.
        Assert.True(box.transform.position.x < 1.0f);

        SystemReplay.Play();
        RunUntil(() => box.activeSelf);
        float x = box.transform.position.x;
        Run("30");
        Assert.True(box.transform.position.x > x);
        // Samples fall on multiples of 0.1, so a fraction away from 0 in x×10 shows the box
        // between samples; for example, x = 3.45 gives 34.5 and a fraction of 0.5.
        Assert.NotEqual(0.0f, Mathf.Repeat(box.transform.position.x * 10.0f, 1.0f), 2);
        RunUntil(SystemReplay.GetReplayAtEnd);
    }

    [Fact]
    public void ARiderKeepsToItsMechAndPlayersShowTheSpritesRecorded()
    {
        // The keyboard's player drives mech 1 from its wheel switch; the gamepad's runs, then stands.
        Mech mech = SystemGame.GetMech1();
        PlayerWelvavel[] players = (PlayerWelvavel[])Object.FindObjectsOfType(typeof(PlayerWelvavel));
        Transform rider = players[0].transform;
        Transform runner = players[1].transform;
        exSprite sprite = runner.GetComponentInChildren<exSprite>();
        rider.position = mech.transform.FindChild("Switches").FindChild("WheelsRight").position;
        // Two frames to settle on the wheel switch, then J turns it on, so the rider is carried
        // along with the mech.
        Run("2", "1 J", "1");
        Run("60 pad1.LeftStickX=1");
        int runIndex = sprite.index;
        float runEnd = runner.position.x;
        Run("60");
        int idleIndex = sprite.index;
        // The running and idle sprite frames must differ, or the playback checks below could not
        // tell them apart.
        Assert.NotEqual(runIndex, idleIndex);
        // This is the rider's offset from the mech at the end of recording, and every playback
        // frame from mid-run to the end must keep it within 0.01.
        Vector2 apart = rider.position - mech.transform.position;

        SystemReplay.Rewind();
        RunUntil(SystemReplay.GetReplayAtStart);
        SystemReplay.Play();
        // Waits until the runner is mid-run in playback: past x 40 and at least 5 short of where
        // it stopped.
        RunUntil(() => runner.position.x > 40.0f && runner.position.x < runEnd - 5.0f);
        Assert.Equal(runIndex, sprite.index);
        for (int i = 0; i < 900 && !SystemReplay.GetReplayAtEnd(); ++i)
        {
            Run("1");
            Assert.True((apart - (Vector2)(rider.position - mech.transform.position)).magnitude < 0.01f);
        }
        Assert.Equal(idleIndex, sprite.index);
    }

    [Fact]
    public void DestroyHidesAnObjectThatTheReplayShowsUntilItsEnd()
    {
        GameObject box = NewSampled("Box", false);
        Move(box, 60);
        // Destroy only hides the box, so the replay can still show it for the 60 frames it was
        // sampled.
        SystemReplay.Instance.Destroy(box.transform);
        Assert.False(box.activeSelf);
        Run("120");

        SystemReplay.Rewind();
        // Rewinding shows the box again, then hides it again before its first sample while the
        // replay is still running.
        RunUntil(() => box.activeSelf);
        RunUntil(() => !box.activeSelf);
        Assert.True(SystemReplay.GetReplaying());
    }

    [Fact]
    public void OldSamplesAreDroppedAndRecordingAgainTrimsRewindOnlyObjects()
    {
        // "Dropped" ends before the oldest samples go, "Ended" before the point that recording
        // resumes from.
        SystemReplay.Instance.Set("m_maxSampleTime", 3.0f);
        GameObject early = NewSampled("Early", true);
        GameObject dropped = NewSampled("Dropped", true);
        Move(early, 30);
        SystemReplay.Instance.Destroy(dropped.transform);
        Move(early, 150);
        GameObject ended = NewSampled("Ended", true);
        Move(early, 30);
        SystemReplay.Instance.Destroy(ended.transform);
        Move(early, 30);
        GameObject late = NewSampled("Late", true);
        Move(late, 60);
        // m_times is read as the list of sample times held by SystemReplay.
        List<float> times = Get<List<float>>(SystemReplay.Instance, "m_times");
        Assert.True(times[0] > 1.5f && times[times.Count - 1] - times[0] < 3.5f);
        Assert.DoesNotContain("error:", Output);

        // The replay still follows the recording once the oldest samples are gone. Recording
        // again from before "Late" began drops it.
        SystemReplay.Rewind();
        RunUntil(() => !late.activeSelf);
        Assert.True(early.transform.position.x < 29.0f);
        SystemReplay.Record();
        Run("1");
        Assert.Null(GameObject.Find("Late"));
        Assert.NotNull(GameObject.Find("Early"));
        Assert.False(ended.activeSelf);
    }

    [Fact]
    public void AReplayStartedInTheFirstSecondOfRecordingWaitsForItsSamples()
    {
        // Reloads SceneGame and rewinds after only 20 frames of recording, and the next 30 frames
        // must log no error.
        SystemMain.LoadLevel("SceneGame");
        Run("1");
        SystemReplay.Record();
        Run("20");
        SystemReplay.Rewind();
        Assert.DoesNotContain("error:", Run("30"));
    }
}
