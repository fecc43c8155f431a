/*
 * Enters the game level and checks Effect objects, projectile puffs, parallax layers and the pause
 * rule. NewEffect builds an effect by hand on an object that also has a sprite and a sprite
 * animation. It sets Effect's private clip fields and lifetime through the Set helper, using clips
 * from Program.NewClip. Clip reads back the name of the clip that the animation is playing now, so
 * each assert ties a rotation or moment to the clip chosen.
 */
using UnityEngine;
using Xunit;

public class EffectTests : GameTest
{
    public EffectTests()
    {
        ToGame();
    }

    private static GameObject NewEffect(float angle)
    {
        // The angle is part of the name, so the effect can be found again with GameObject.Find, as
        // Effect10 is below.
        GameObject go = new GameObject("Effect" + angle);
        go.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
        go.AddComponent<exSprite>();
        go.AddComponent<exSpriteAnimation>();
        go.AddComponent<Effect>()
            .Set("m_animationDefault", Program.NewClip("Side", 0.5f, false))
            .Set("m_animationFront", Program.NewClip("Front", 0.5f, false))
            .Set("m_animationBack", Program.NewClip("Back", 0.5f, false))
            .Set("m_animationLeft", Program.NewClip("Left", 0.5f, false))
            .Set("m_destroyAfterTime", 0.2f);
        return go;
    }

    private static string Clip(GameObject go)
    {
        return go.GetComponent<exSpriteAnimation>().GetCurrentAnimation().name;
    }

    [Fact]
    public void AJoinEffectSpawnsItsCompanionAndGoesAtItsClipsEnd()
    {
        // The keyboard join spawns JoinEffect and JoinRing at once. JoinSmoke appears only once
        // the join effect has gone, 30 lines later.
        Run("1 U", "1");
        GameObject join = GameObject.Find("JoinEffect(Clone)");
        Assert.Equal("Join", Clip(join));
        Assert.Equal("JoinRing", Clip(GameObject.Find("JoinRing(Clone)")));
        Assert.Null(GameObject.Find("JoinSmoke(Clone)"));

        Run("30");
        Assert.Null(GameObject.Find("JoinEffect(Clone)"));
        Assert.Equal("JoinSmoke", Clip(GameObject.Find("JoinSmoke(Clone)")));
    }

    [Fact]
    public void TheClipAndFlipsFollowTheRotation()
    {
        // One angle per case: 10 keeps the side clip, 100 and -100 give back and front, and 170
        // lies on the opposite side.
        GameObject side = NewEffect(10.0f);
        GameObject back = NewEffect(100.0f);
        GameObject front = NewEffect(-100.0f);
        GameObject opposite = NewEffect(170.0f);
        Run("1");
        Assert.Equal("Side", Clip(side));
        Assert.Equal("Back", Clip(back));
        Assert.Equal("Front", Clip(front));
        // Back and front are also turned over by a negative y scale.
        Assert.True(back.transform.localScale.y < 0.0f && front.transform.localScale.y < 0.0f);

        // The opposite side plays the left clip, mirrored by scale and flipped back by the sprite.
        Assert.Equal("Left", Clip(opposite));
        Assert.True(opposite.transform.localScale.x < 0.0f);
        // With the x scale negative, the 170 rotation reads as 350, that is -10.
        Assert.Equal(350.0f, opposite.transform.eulerAngles.z, 2);
        Assert.True(opposite.GetComponent<exSprite>().isHFlipped);
        Assert.False(opposite.GetComponent<exSprite>().isVFlipped);

        // The lifetime is shorter than the clip.
        Run("12");
        // The lifetime of 0.2 s is set against a clip of 0.5 s, so Effect10 is gone 13 lines after
        // creation while its clip would still be running.
        Assert.Null(GameObject.Find("Effect10"));
    }

    [Fact]
    public void ProjectilesFlyDropTrailsAndGoOutOfRange()
    {
        // The puff prefab is the object argument of the first event in the clip of the first state
        // of the mech's jet effects, the object that event sends.
        Object prefab = SystemGame.GetMech1().m_jetEffects.GetComponent<AnimStateMachine>().m_states[0].m_animation.eventInfos[0].objectParam;
        GameObject puff = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        Run("20");
        Assert.True(puff.transform.position.x > 5.0f);
        Assert.NotNull(GameObject.Find("PuffTrail(Clone)"));

        // A copy placed at x 500 is out of range and is no longer found two lines later.
        GameObject far = Object.Instantiate(puff, new Vector3(500.0f, 0.0f, 0.0f), Quaternion.identity) as GameObject;
        Run("2");
        Assert.Null(GameObject.Find(far.name));
    }

    [Fact]
    public void BackgroundLayersFollowTheCameraByTheirParallax()
    {
        // Still keeps the default multiplier and High gets 0.5; the background layers come with
        // their own values.
        GameObject still = new GameObject("Still");
        still.transform.position = new Vector3(0.0f, 20.0f, 0.0f);
        still.AddComponent<Parallax>();
        GameObject high = new GameObject("High");
        high.transform.position = new Vector3(0.0f, 20.0f, 0.0f);
        high.AddComponent<Parallax>().Set("m_parralaxMultiplier", 0.5f);
        Run("1");
        Transform far = GameObject.Find("BackgroundFar").transform;
        Transform near = GameObject.Find("BackgroundNear").transform;
        Transform camera = Find<CameraGame>().transform;
        camera.position += new Vector3(10.0f, -5.0f, 0.0f);
        Run("2");
        // The camera moved by (10, -5): far ends at (8, -4) and near at (4, -2), Still stays at
        // (0, 20), and High moves by half, to (0 + 5, 20 - 2.5) = (5, 17.5).
        Assert.Equal(new Vector2(8.0f, -4.0f), (Vector2)far.position);
        Assert.Equal(new Vector2(4.0f, -2.0f), (Vector2)near.position);
        Assert.Equal(new Vector2(0.0f, 20.0f), (Vector2)still.transform.position);
        Assert.Equal(new Vector2(5.0f, 17.5f), (Vector2)high.transform.position);
    }

    [Fact]
    public void PauseHoldsAtTimeScaleZeroAndLayerFiveIgnoresTheGamePause()
    {
        GameObject obj = new GameObject("Obj");
        // An object is not paused by default and is paused under SystemTime.Paused, except on
        // layer 5. At time scale 0 it is paused even on layer 5.
        Assert.False(obj.Paused());
        SystemTime.Paused = true;
        Assert.True(obj.Paused());
        obj.layer = 5;
        Assert.False(obj.Paused());
        SystemTime.Paused = false;
        Time.timeScale = 0.0f;
        Assert.True(obj.Paused());
    }
}
