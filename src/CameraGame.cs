/*
 * Frames the action with an orthographic camera: each frame it builds a bounding box around active
 * players, mechs near any player and targets near the ball, centres on the box and zooms until it
 * fits. During replay, players are skipped, every mech is included and the replay zoom and speed
 * settings apply. Shake() starts a decaying shake that Update adds on top of the smoothed
 * position, removing the previous frame's offset first so the shake never accumulates.
 */
using UnityEngine;

public class CameraGame : MonoBehaviour
{
    public Vector2 m_offset;
    public float m_ballDistShowTarget;

    [SerializeField]        private float[] m_shakeIntensities = 
    {
        0.25f,
        1.0f,
        2.0f,
        5.0f,
    };

    [SerializeField]        private float[] m_shakeSpeeds =
    {
        60.0f,
        60.0f,
        60.0f,
        60.0f,
    };

    private GameObject m_mech;
    /// <summary>
    /// Filled once in Start; mechs or targets created later are never framed.
    /// </summary>
    private GameObject[] m_mechs;
    private GameObject[] m_targets;
    private GameObject m_ball;

    /** There's a little bit of extra space vertically towards the top of the screen, this offset moves the camera up to fix that. */
    float m_targetOffsetY = -5.0f;

    [SerializeField]        private float m_shakeIntensityMult              = 1.0f;
    [SerializeField]        private float m_shakeFalloffMult                = 60.0f;
    [SerializeField]        private float m_shakeSpeed                      = 60.0f;

    public float m_zoomSpeed				= 5.0f;
    public float m_zoomOutRadius			= 40.0f;
    public float m_zoomInRadius				= 80.0f;
    public float m_playerDistanceShowMech   = 50.0f;

    public float m_speed = 1.0f;

    public float m_zoomSpeedReplay			= 5.0f;
    public float m_zoomOutRadiusReplay		= 40.0f;
    public float m_zoomInRadiusReplay		= 80.0f;
    public float m_speedReplay = 1.0f;

    Vector3 m_targetPosition;

    /// <summary>
    /// Remaining shake amplitude in world units; Update lowers it by m_shakeFalloff per second and
    /// shakes only while it is positive.
    /// </summary>
    float m_shakeIntensity                  = 0.0f;
    float m_shakeFalloff					= 1.0f;

    /// <summary>
    /// Shake offset applied last frame, subtracted before smoothing so the shake does not feed into
    /// the interpolation.
    /// </summary>
    Vector2 m_prevShakeOffset = Vector2.zero;

	// Use this for initialization
	void Start()
    {
        Mech[] ms = (Mech[])FindObjectsOfType(typeof(Mech));
        m_mechs = new GameObject[ms.Length];
        for (int i = 0; i < ms.Length; ++i)
        {
            m_mechs[i] = ms[i].gameObject;
        }

        Target[] ts = (Target[])FindObjectsOfType(typeof(Target));
        m_targets = new GameObject[ts.Length];
        for (int i = 0; i < ts.Length; ++i)
        {
            m_targets[i] = ts[i].gameObject;
        }

        m_ball = GameObject.Find("Ball");

        m_targetPosition = transform.position;
    }

    // Update is called once per frame
	void Update()
    {
        Vector3 cameraTarget = Vector3.zero;

        Vector2 shakeOffset = Vector2.zero;

        if (m_shakeIntensity > 0.0f)
        {
            // The sine is scaled by 4 and then clamped, giving a flattened wave that sits at
            // ±intensity most of the time; e.g. intensity 1 and sin 0.5 gives 2, clamped to 1. The
            // y axis runs at double frequency.
            shakeOffset.x = Mathf.Clamp(4.0f * m_shakeIntensity * Mathf.Sin(m_shakeSpeed * Time.time), -m_shakeIntensity, m_shakeIntensity);
            shakeOffset.y = Mathf.Clamp(4.0f * m_shakeIntensity * Mathf.Sin(2.0f * m_shakeSpeed * Time.time), -m_shakeIntensity, m_shakeIntensity);
            m_shakeIntensity -= m_shakeFalloff * Time.deltaTime;
        }

        // Sentinels so the first included point sets both bounds; if nothing is included the box
        // stays inverted and its midpoint is exactly m_offset.
        Vector3 min = new Vector3(10000.0f, 10000.0f);
        Vector3 max = -min;

        bool replaying = SystemReplay.GetReplaying();
        // With fewer than two active players outside replay, the box starts as the origin point,
        // so the origin is always kept in view.
        if (SystemPlayers.GetNumActivePlayers() < 2 && !replaying)
        {
            min = Vector2.zero;
            max = Vector2.zero;
        }

        if (!replaying)
        {
            for (int i = 0; i < SystemPlayers.GetPlayers().Count; ++i)
            {
                PlayerData playerData = SystemPlayers.GetPlayer(i);
                GameObject obj = playerData.GetGameObject();

                if (obj != null)
                {
                    Vector3 objPos = obj.transform.position;
                    if (objPos.x < min.x) { min.x = objPos.x; }
                    if (objPos.x > max.x) { max.x = objPos.x; }
                    if (objPos.y < min.y) { min.y = objPos.y; }
                    if (objPos.y > max.y) { max.y = objPos.y; }
                    cameraTarget += obj.transform.position;
                }
            }
        }

        foreach (GameObject m in m_mechs)
        {
            // In replay every mech is framed; otherwise only mechs within m_playerDistanceShowMech
            // of some player, measured as 3D distance.
            bool doProcess = replaying;
            if (!doProcess)
            {
                for (int j = 0; j < SystemPlayers.GetPlayers().Count; ++j)
                {
                    GameObject player = SystemPlayers.GetPlayer(j).GetGameObject();

                    if (player != null)
                    {
                        if ((m.transform.position - player.transform.position).magnitude < m_playerDistanceShowMech)
                        {
                            doProcess = true;
                            break;
                        }
                    }
                }
            }

            if (doProcess)
            {
                Vector3 mechPos = m.transform.position;
                if (mechPos.x < min.x) { min.x = mechPos.x; }
                if (mechPos.x > max.x) { max.x = mechPos.x; }
                if (mechPos.y < min.y) { min.y = mechPos.y; }
                if (mechPos.y > max.y) { max.y = mechPos.y; }
                cameraTarget += m.transform.position;
            }
        }

        foreach (GameObject t in m_targets)
        {
            if ((t.transform.position - m_ball.transform.position).magnitude < m_ballDistShowTarget)
            {
                // Targets count only within m_ballDistShowTarget of the ball, and their framing
                // point is lowered by m_targetOffsetY, 5 units.
                Vector3 towerPos = t.transform.position + new Vector3(0.0f, m_targetOffsetY, 0.0f);
                if (towerPos.x < min.x) { min.x = towerPos.x; }
                if (towerPos.x > max.x) { max.x = towerPos.x; }
                if (towerPos.y < min.y) { min.y = towerPos.y; }
                if (towerPos.y > max.y) { max.y = towerPos.y; }
                cameraTarget += t.transform.position;
            }
        }

        min = min + (Vector3)m_offset;
        max = max + (Vector3)m_offset;

        // The camera aims at the box centre; the sum gathered in cameraTarget above is replaced
        // here, and z keeps the camera's own depth.
        cameraTarget = (min + max) * 0.5f;
        cameraTarget.z = transform.position.z;

        bool zoomIn = false;
        bool zoomOut = false;

        float zoomOutRadius = replaying ? m_zoomOutRadiusReplay : m_zoomOutRadius;
        float zoomInRadius = replaying ? m_zoomInRadiusReplay : m_zoomInRadius;

        // The box is padded by two margins and projected to viewport space, where 0 to 1 is on
        // screen.
        Vector3 minZoomOut = camera.WorldToViewportPoint(min - Vector3.one * zoomOutRadius);
        Vector3 maxZoomOut = camera.WorldToViewportPoint(max + Vector3.one * zoomOutRadius);
        Vector3 minZoomIn = camera.WorldToViewportPoint(min - Vector3.one * zoomInRadius);
        Vector3 maxZoomIn = camera.WorldToViewportPoint(max + Vector3.one * zoomInRadius);

        // Zoom out if the smaller-margin box spills off screen, zoom in only if the larger-margin
        // box fits entirely, otherwise hold. With the defaults 40 and 80, the size holds while the
        // box has more than 40 but less than 80 units of room to the edges.
        zoomOut = (minZoomOut.x < 0.0f || maxZoomOut.x > 1.0f) || (minZoomOut.y < 0.0f || maxZoomOut.y > 1.0f);
        zoomIn = minZoomIn.x > 0.0f && maxZoomIn.x < 1.0f && (minZoomIn.y > 0.0f && maxZoomIn.y < 1.0f);

        if (zoomOut)
        {
            // Size changes at a fixed rate per second, so a large mismatch takes many frames to
            // settle.
            camera.orthographicSize += (replaying ? m_zoomSpeedReplay : m_zoomSpeed) * Time.deltaTime;
        }
        else if (zoomIn)
        {
            camera.orthographicSize -= (replaying ? m_zoomSpeedReplay : m_zoomSpeed) * Time.deltaTime;
        }

        m_targetPosition = cameraTarget;

        Transform cameraTransform = transform;
        
        // Contextualise so interpolation works with the shake offset.
        Vector2 p = cameraTransform.position;
        p -= m_prevShakeOffset;
        // Exponential smoothing: each frame covers deltaTime × speed of the remaining distance,
        // capped at all of it; speed 1 at 60 fps moves about 1.7% per frame.
        Vector2 newP = p + ((Vector2)m_targetPosition - p) * Mathf.Min(1.0f, Time.deltaTime * (replaying ? m_speedReplay : m_speed));

        // Add smooth shake offset.
        newP += shakeOffset;
        m_prevShakeOffset = shakeOffset;

        cameraTransform.position = new Vector3(newP.x, newP.y, cameraTarget.z);
    }

    /// <summary>
    /// A new shake replaces the current one only if its scaled intensity exceeds what remains, so
    /// weaker shakes during a strong one are ignored. Falloff is multiplied by m_shakeFalloffMult;
    /// with the default 60, Shake(2, 1) fades in about 1/30 s.
    /// </summary>
    public void Shake(float intensity, float falloff)
    {
        {
            intensity *= m_shakeIntensityMult;
            if (intensity > m_shakeIntensity)
            {
                m_shakeIntensity = intensity;
                m_shakeFalloff = falloff * m_shakeFalloffMult;
            }
        }
    }

    /// <summary>
    /// Same as the two-argument overload with a falloff of 1.
    /// </summary>
    public void Shake(float intensity)
    {
        {
            intensity *= m_shakeIntensityMult;
            if (intensity > m_shakeIntensity)
            {
                m_shakeIntensity = intensity;
                m_shakeFalloff = 1.0f * m_shakeFalloffMult;
            }
        }
    }
}
