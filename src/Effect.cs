/*
 * Plays a one-shot effect. On Start it registers its clips, then chooses a clip and a mirroring
 * from the object's z rotation. It may also spawn a companion object and replace the clip with a
 * random one. Each frame it destroys the object once its clip stops (when m_destroyOnAnimEnd is
 * set) or once m_destroyAfterTime has elapsed, spawning m_spawnOnDestroy first. Spawned objects
 * copy this object's position, rotation and local scale.
 */
using UnityEngine;

public class Effect : MonoBehaviour
{
    [SerializeField]
    private float m_destroyAfterTime = 0.0f;

    [SerializeField]
    private GameObject m_alsoSpawn = null;

    [SerializeField]
    private GameObject m_spawnOnDestroy = null;

    [SerializeField]
    private bool m_destroyOnAnimEnd = true;
    [SerializeField]
    private bool m_randomAnimation = false;
    [SerializeField]
    private exSpriteAnimClip m_animationDefault = null;
    [SerializeField]
    private exSpriteAnimClip m_animationFront = null;
    [SerializeField]
    private exSpriteAnimClip m_animationBack = null;
    [SerializeField]
    private exSpriteAnimClip m_animationLeft = null;

    /// <summary>
    /// When false, the rotation snaps to the sector's base angle instead of keeping the exact z
    /// angle.
    /// </summary>
    [SerializeField]
    private bool m_freeRotate = true;
    /// <summary>
    /// When false, the scale and the sprite's own flips are left as they are.
    /// </summary>
    [SerializeField]
    private bool m_canFlip = true;

    /// <summary>
    /// Added to the final z angle after sector handling.
    /// </summary>
    [SerializeField]
    private MinMaxRange m_startAngle = new MinMaxRange(0.0f);
    /// <summary>
    /// Truncated to an int frame index when a clip starts.
    /// </summary>
    [SerializeField]
    private MinMaxRange m_startFrame = new MinMaxRange(0.0f);

    private exSpriteAnimation m_animComponent;
    private exSprite m_spriteComponent;
    /// <summary>
    /// Seconds since the object started, compared against m_destroyAfterTime.
    /// </summary>
    private float m_timeSinceSpawn = 0.0f;

    private void Start()
    {
        m_animComponent = GetComponent<exSpriteAnimation>();
        m_spriteComponent = GetComponent<exSprite>();
        // Orientation runs first, so the companion spawned below copies the final rotation and
        // scale.
        InitialiseOrientation();

        if (m_alsoSpawn)
        {
            GameObject spawnedFx = (GameObject)Instantiate(m_alsoSpawn, transform.position, transform.rotation);
            spawnedFx.transform.localScale = transform.localScale;
        }

        if (m_randomAnimation)
        {
            // Picks among every clip on the component, including those InitialiseOrientation
            // added. InitialiseOrientation skips playing when this flag is set.
            m_animComponent.Play(m_animComponent.animations[Random.Range(0, m_animComponent.animations.Count)].name, (int)(float)m_startFrame);
        }
    }

    private void Update()
    {
        bool bDestroy = false;

        // Both conditions are checked every frame, and either one alone is enough to destroy.
        if (m_destroyOnAnimEnd && !m_animComponent.IsPlaying())
        {
            bDestroy = true;
        }

        m_timeSinceSpawn += Time.deltaTime;

        if ((m_destroyAfterTime > 0.0f) && (m_timeSinceSpawn >= m_destroyAfterTime))
        {
            bDestroy = true;
        }

        if (bDestroy)
        {
            if (m_spawnOnDestroy)
            {
                GameObject spawnedFx = (GameObject)Instantiate(m_spawnOnDestroy, transform.position, transform.rotation);
                spawnedFx.transform.localScale = transform.localScale;
            }

            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Chooses a clip for the z rotation and sets mirroring and rotation to match. The sectors are
    /// side (-45, 45], opposite side beyond ±135, back (45, 135] and front (-135, -45].
    /// </summary>
    private void InitialiseOrientation()
    {
        bool bHasSomeAnimation = false;

        if (m_animationDefault)
        {
            m_animComponent.AddAnimation(m_animationDefault);
            bHasSomeAnimation = true;
        }

        if (m_animationFront)
        {
            m_animComponent.AddAnimation(m_animationFront);
            bHasSomeAnimation = true;
        }

        if (m_animationBack)
        {
            m_animComponent.AddAnimation(m_animationBack);
            bHasSomeAnimation = true;
        }

        if (m_animationLeft)
        {
            m_animComponent.AddAnimation(m_animationLeft);
            bHasSomeAnimation = true;
        }

        // When no clip fields are set, the first clip already on the component serves as the
        // default.
        if (!bHasSomeAnimation && (m_animComponent.animations.Count > 0))
        {
            m_animationDefault = m_animComponent.animations[0];
            bHasSomeAnimation = true;
        }

        float angle = transform.eulerAngles.z;
        Vector3 scale = transform.localScale;

        // Normalises the angle to (-180, 180]. For example, 270 becomes -90, which falls in the
        // front sector.
        while (angle > 180.0f)
        {
            angle -= 360.0f;
        }

        while (angle <= -180.0f)
        {
            angle += 360.0f;
        }

        exSpriteAnimClip animClip = null;
        // Only the back and front sectors use this. It splits them near ±90, so 100 counts as
        // facing left.
        bool bFacingRight = ((angle >= -91.0f) && (angle <= 91.0f));
        // bHFlipped and bVFlipped set the scale signs, while bIsHFlipped and bIsVFlipped set the
        // sprite's own flip.
        bool bHFlipped = false;
        bool bVFlipped = false;
        bool bIsHFlipped = false;
        bool bIsVFlipped = false;

        if ((angle > -45) && (angle <= 45))
        {       // side
            // Without a default clip, the left clip is used and mirrored by scale.
            if (m_animationDefault || !bHasSomeAnimation)
            {
                animClip = m_animationDefault;
            }
            else
            {
                animClip = m_animationLeft;
                bHFlipped = true;
            }

            angle = m_freeRotate ? angle : 0.0f;
        }
        else if ((angle > 135) || (angle <= -135))
        {  // side
            // On the opposite side, the left clip plays with a sprite flip, or else the default
            // clip plays. Either way the scale is mirrored and 180 is added, so 170 becomes 350 to
            // match the mirroring.
            if (m_animationLeft)
            {
                animClip = m_animationLeft;
                bIsHFlipped = true;
            }
            else
            {
                animClip = m_animationDefault;
            }

            bHFlipped = true;
            angle = m_freeRotate ? angle + 180.0f : 0.0f;
        }
        else if ((angle > 45) && (angle <= 135))
        {   // back
            if (m_animationBack)
            {
                animClip = m_animationBack;

                if (!bFacingRight)
                {
                    bVFlipped = true;
                }

                angle = m_freeRotate ? angle : 90.0f;
            }
            else
            {
                // Without a back clip, the choice falls back to default, then left, then front. A
                // clip mirrored horizontally gets 180 added so it still points the original way.
                if (bFacingRight)
                {
                    if (m_animationDefault || !bHasSomeAnimation)
                    {
                        animClip = m_animationDefault;
                    }
                    else if (m_animationLeft)
                    {
                        animClip = m_animationLeft;
                        bHFlipped = true;
                    }
                    else
                    {
                        animClip = m_animationFront;
                        bVFlipped = true;
                    }
                }
                else
                {
                    if (m_animationLeft)
                    {
                        animClip = m_animationLeft;
                    }
                    else if (m_animationDefault || !bHasSomeAnimation)
                    {
                        animClip = m_animationDefault;
                        bHFlipped = true;
                    }
                    else
                    {
                        animClip = m_animationFront;
                        bHFlipped = true;
                    }
                }

                angle = m_freeRotate ? angle : 0.0f;

                if (bHFlipped && m_freeRotate)
                {
                    angle += 180.0f;
                }
            }
        }
        else if ((angle > -135) && (angle <= -45))
        {   // front
            if (m_animationFront)
            {
                animClip = m_animationFront;

                if (!bFacingRight)
                {
                    bVFlipped = true;
                }

                angle = m_freeRotate ? angle : -90.0f;
            }
            else
            {
                // Works like the back-sector fallback, with the back clip as the last resort.
                if (bFacingRight)
                {
                    if (m_animationDefault || !bHasSomeAnimation)
                    {
                        animClip = m_animationDefault;
                    }
                    else if (m_animationLeft)
                    {
                        animClip = m_animationLeft;
                        bVFlipped = true;
                    }
                    else
                    {
                        animClip = m_animationBack;
                        bHFlipped = true;
                    }
                }
                else
                {
                    if (m_animationLeft)
                    {
                        animClip = m_animationLeft;
                    }
                    else if (m_animationDefault || !bHasSomeAnimation)
                    {
                        animClip = m_animationDefault;
                        bHFlipped = true;
                    }
                    else
                    {
                        animClip = m_animationBack;
                        bHFlipped = true;
                    }
                }

                angle = m_freeRotate ? angle : 0.0f;

                if (bHFlipped && m_freeRotate)
                {
                    angle += 180.0f;
                }
            }
        }

        // When a random animation will be chosen in Start, the sector clip is not played here.
        if (animClip && !m_randomAnimation)
        {
            m_animComponent.Play(animClip.name, (int)(float)m_startFrame);
        }

        if (!m_canFlip)
        {
            bHFlipped = false;
            bVFlipped = false;
        }
        else
        {
            // Sets the sign rather than toggling blindly: x ends negative exactly when bHFlipped
            // is set, whatever its starting sign.
            if ((scale.x < 0.0f) != bHFlipped)
            {
                scale.x *= -1.0f;
            }

            if ((scale.y < 0.0f) != bVFlipped)
            {
                scale.y *= -1.0f;
            }

            // The sprite's own flip is matched the same way, independently of the scale.
            if (m_spriteComponent.isHFlipped != bIsHFlipped)
            {
                m_spriteComponent.HFlip();
            }

            if (m_spriteComponent.isVFlipped != bIsVFlipped)
            {
                m_spriteComponent.VFlip();
            }
        }

        angle += (float)m_startAngle;
        // X and Y rotation are reset to zero.
        transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
        transform.localScale = scale;
    }
}
