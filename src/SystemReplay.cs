/*
 * Records the transforms, active flags and sprite indices of registered objects at fixed steps of
 * game time, then plays them back forwards or backwards at a changing speed. m_times holds one
 * timestamp per sample id. Each SampleObject keeps its own data list starting at m_firstSample, so
 * sample id k maps to m_data[k - m_firstSample]. While recording, Update advances game time, calls
 * Sample when the next stamp passes and trims data older than m_maxSampleTime, shifting ids down.
 * Play, Pause and Rewind switch to replaying and take control from each object's Sampled
 * component; Record hands it back and cuts rewind-only data past the current point.
 */
using UnityEngine;
using System.Collections.Generic;

//-----------------------------------------------------------------------------
internal class SampleData
{
    /// <summary>
    /// Position and scale are stored in 2D; playback keeps the live z value.
    /// </summary>
    public Vector2 m_position = Vector2.zero;
    public Quaternion m_rotation = Quaternion.identity;
    public Vector2 m_scale = Vector2.one;
    public int m_spriteId = -1;
    public bool m_active = true;
}

//-----------------------------------------------------------------------------
internal class SampleObject
{
    /// <summary>
    /// m_firstSample is the sample id stored at m_data[0]. m_lastSample stays -1 until Destroy
    /// marks the object's last id.
    /// </summary>
    public int m_firstSample = 0;
    public int m_lastSample = -1;
    public Transform m_transform = null;
    public exSprite m_sprite = null;
    public List<SampleData> m_data = new List<SampleData>(20);
    public bool m_rewindOnly;
    public bool m_ignoreTransform;
}

//-----------------------------------------------------------------------------
public class SystemReplay : Singleton<SystemReplay>
{
    //-------------------------------------------------------------------------
    [SerializeField]
    float m_sampleDelta = 0.2f;

    // Replay:
    [SerializeField]
    float m_rewindSpeedAccel = 1.0f;
    /// <summary>
    /// Negative, so rewinding moves game time backwards.
    /// </summary>
    [SerializeField]
    float m_rewindSpeed = -2.0f;

    [SerializeField]
    float m_playbackSpeedAccel = 1.0f;
    [SerializeField]
    float m_playbackSpeed = 1.0f;
    /// <summary>
    /// Multiplies the previous acceleration to give the rate used while speed is reversing
    /// direction.
    /// </summary>
    [SerializeField]
    float m_stopSpeedAccelMult = 2.0f;

    /// <summary>
    /// Samples older than this many seconds of game time are trimmed while recording.
    /// </summary>
    [SerializeField]
    float m_maxSampleTime = 60f * 4; // 4 minute max for replays.

    /// <summary>
    /// Evaluated against time measured back from the end of the recording, to scale replay
    /// progress.
    /// </summary>
    [SerializeField]
    AnimationCurve m_replaySpeedCurve;

    private enum eState {None, Recording, Replaying};

    /// <summary>
    /// m_times holds the timestamp of each sample id; every object's data is indexed against it.
    /// </summary>
    private List<float> m_times = new List<float>();
    private List<SampleObject> m_objects = new List<SampleObject>();

    private eState m_state;
    private float m_gameTime = 0f;
    /// <summary>
    /// m_gameTimeMax is the furthest game time reached, which bounds playback.
    /// </summary>
    private float m_gameTimeMax = 0f;
    private float m_gameTimePrev = 0f;
    private float m_nextSampleTime;
    /// <summary>
    /// The sample id at or after the current time, used for sampling and to find the pair of
    /// samples that playback blends between.
    /// </summary>
    private int m_nextSampleId = -1;
        
    /// <summary>
    /// The current speed moves towards m_speedTarget at m_speedAcceleration, or at m_stopSpeedAccel
    /// while the two have opposite signs.
    /// </summary>
    private float m_speed = 1.0f;
    private float m_speedAcceleration = 1.0f;
    private float m_speedTarget = 1.0f;
    private float m_stopSpeedAccel = 1.0f;

    /// <summary>
    /// Set by replay Update when playback stops at either end of the recording.
    /// </summary>
    private bool m_replayAtStart = false;
    private bool m_replayAtEnd = true;

    private bool m_playFromCurve = true;
    //-------------------------------------------------------------------------
    public static float deltaTime {

        get
        {
            // Frame time scaled by the absolute speed, so it stays positive during rewind and is
            // zero when paused.
            return Mathf.Abs( Instance.m_speed ) * Time.deltaTime;
        }
    }
    public static float smoothDeltaTime {

        get
        {
            return Mathf.Abs( Instance.m_speed ) * Time.smoothDeltaTime;
        }
    }

    //-------------------------------------------------------------------------
    public static void OnStart( Transform transform, exSprite sprite, bool ignoreTransform, bool rewindOnly )
    {
        SampleObject so = new SampleObject();
        // Registering just after Start, when the next id is 0, gives a first sample of -1; the
        // trimming code clamps that with Mathf.Max(0, ...).
        so.m_firstSample = Instance.m_nextSampleId-1; // the first sample happens immediately
        so.m_lastSample = -1;
        so.m_transform = transform;
        so.m_rewindOnly = rewindOnly;
        so.m_sprite = sprite;
        so.m_ignoreTransform = ignoreTransform;

        Instance.m_objects.Add( so );
    }

    //-------------------------------------------------------------------------
    public void Destroy(Transform transform)
    {
        // Ignored while running backwards. Otherwise it marks the object's last sample as the
        // current one and only deactivates the object, so playback can switch it back on.
        if(m_speed < 0f)
            return;

        // set the end of this object.
        foreach(SampleObject sample in m_objects)
        {
            if(sample.m_transform == transform)
            {
                sample.m_lastSample = m_nextSampleId - 1;
            }
        }

        transform.gameObject.SetActive(false);
    }

    //-------------------------------------------------------------------------
    public static void Record()
    {
        // Every registered transform needs a Sampled component, both here and in StartReplay.
        Instance.m_speed = 1f;
        Instance.m_state = eState.Recording;

        List<SampleObject> remove_objects = new List<SampleObject>();

        foreach(SampleObject sample in Instance.m_objects)
        {
            sample.m_transform.GetComponent<Sampled>().RestoreControl();

            // If we're recording...
            if(sample.m_rewindOnly && sample.m_data.Count > 1) // if the samples count is 1, then the dynamic spawned events haven't put in real data yet
            {
                // we haven't reached the start of this object, remove it entirely.
                if(sample.m_firstSample > Instance.m_nextSampleId - 1)
                {
                    // A rewind-only object first sampled after the current point is destroyed
                    // outright.
                    remove_objects.Add(sample);
                    continue;
                }

                // Keeps the entries up to the current sample. For example, with next id 10 and
                // first sample 4, 6 entries remain and the rest are dropped. An object that ended
                // before that has nothing to drop, and stays ended.
                int delete = Instance.m_nextSampleId - Mathf.Max(0, sample.m_firstSample);
                if(delete > sample.m_data.Count)
                {
                    continue;
                }
                sample.m_data.RemoveRange( delete, (sample.m_data.Count - delete) );
                // Clearing the end id lets Sample append to this object again, since Sample needs
                // either no end or an id within it.
                sample.m_lastSample = -1;
            }
        }

        // Removal happens after the loop, because removing from m_objects inside its own foreach
        // would throw.
        foreach( SampleObject remove in remove_objects )
        {
            GameObject.Destroy( remove.m_transform.gameObject );
            Instance.m_objects.Remove( remove );
        }

    }

    //-------------------------------------------------------------------------
    public static void Stop()
    {
        // With state None, Update neither records nor replays. Speed goes back to 1 at once.
        Instance.m_state = eState.None;

        SetPlaybackSpeed( 1.0f );
    }

    //-------------------------------------------------------------------------
    public static void SetPlaybackSpeed( float speed )
    {
        // Sets both the current and the target speed, so there is no ramp.
        Instance.m_speed = speed;
        Instance.m_speedTarget = speed;
    }
    //-------------------------------------------------------------------------
    public static void SetPlaybackSpeed( float speed, float accel )
    {
        // The stop rate is taken from the acceleration in use before it is replaced. For example,
        // an acceleration of 1 with a multiplier of 2 gives 2 while the speed crosses zero.
        Instance.m_speedTarget = speed;

        Instance.m_stopSpeedAccel = Instance.m_speedAcceleration * Instance.m_stopSpeedAccelMult;
        Instance.m_speedAcceleration = accel;
    }

    //-------------------------------------------------------------------------
    public static void Play( float speed, float timeBeforeEnd )
    {
        // Starts a given time before the end, but not before the first stamp; for example, max 100
        // and 5 seconds gives 95. m_times must hold at least one stamp.
        SetPlaybackSpeed( speed );
        Instance.StartReplay();
    
        Instance.SetTime( Mathf.Max(Instance.m_gameTimeMax - timeBeforeEnd, Instance.m_times[0]) );
    }

    //-------------------------------------------------------------------------
    private void SetTime(float time)
    {
        // Only moves game time; Update's forward or backward search then re-aligns m_nextSampleId.
        m_gameTime = time;
    }

    //-------------------------------------------------------------------------
    public static void Play()
    {
        // Ramps towards the playback speed rather than jumping to it.
        SetPlaybackSpeed( Instance.m_playbackSpeed, Instance.m_playbackSpeedAccel );
        Instance.StartReplay();
    }

    //-------------------------------------------------------------------------
    public static void Pause()
    {
        // Speed drops to 0 at once, but the objects stay under replay control.
        SetPlaybackSpeed( 0f );
        Instance.StartReplay();
    }

    //-------------------------------------------------------------------------
    public static void Rewind()
    {
        // Ramps towards the negative rewind speed.
        SetPlaybackSpeed( Instance.m_rewindSpeed, Instance.m_rewindSpeedAccel );
        Instance.StartReplay();
    }

    //-------------------------------------------------------------------------
    public static bool GetReplaying()
    {
        return Instance.m_state == eState.Replaying;
    }

    //-------------------------------------------------------------------------
    public static bool GetReplayAtStart()
    {
        return Instance.m_replayAtStart;
    }

    //-------------------------------------------------------------------------
    public static bool GetReplayAtEnd()
    {
        return Instance.m_replayAtEnd;
    }

    //-------------------------------------------------------------------------
    private void StartReplay()
    {
        // Only the first switch into replaying takes control from the objects; later calls only
        // change speed.
        if(m_state != eState.Replaying)
        {
            m_state = eState.Replaying;
            
            foreach(SampleObject sample in Instance.m_objects)
            {
                sample.m_transform.GetComponent<Sampled>().RelinquishControl();
            }
        }
    }

    //-------------------------------------------------------------------------
    public static void RewindToStart()
    {
        // Needs at least one stamp.
        Instance.m_gameTime = Instance.m_times[0];
    }

    //-------------------------------------------------------------------------
    void Awake()
    {
        SetSingleton();
    }

    //-------------------------------------------------------------------------
    void Start()
    {
        // The first sample fires once game time passes one sample step.
        m_gameTime = 0f;
        m_nextSampleId = 0;
        m_nextSampleTime = m_sampleDelta;
    }

    //-------------------------------------------------------------------------
    void Sample()
    {
        // First, record the sample time and ID.
        m_nextSampleId ++;
        // Stays 1 when a new stamp is appended. When recording again over stamps left after a
        // rewind, it measures how far game time overshot the old stamp: with a step of 0.2 and an
        // overshoot of 0.05 it is 0.75, weighted towards the live transform.
        float lerp_to_smoothed = 1f;
        // Appends a stamp one step ahead and sets the next id to the stamp count, one past the
        // stamp just added.
        if(m_nextSampleId >= m_times.Count)
        {
            // Advance the times.
            m_nextSampleTime =  m_gameTime + m_sampleDelta;
            m_times.Add( m_nextSampleTime ); // make a new timestamp
            m_nextSampleId = m_times.Count;
        }
        else
        {
            lerp_to_smoothed = 1f - (m_gameTime - m_nextSampleTime)/m_sampleDelta;
            m_nextSampleTime = m_times[m_nextSampleId];
        }

        // Sample active objects
        foreach(SampleObject sample in m_objects)
        {
            // An object is sampled only when its data does not yet cover this id and it has not
            // ended, or the id is within its end. For example, first 4 with 6 entries samples from
            // id 10.
            if(m_nextSampleId >= sample.m_firstSample + sample.m_data.Count && ( sample.m_lastSample < 0 || m_nextSampleId <= sample.m_lastSample ))
            {
                SampleData sd = new SampleData();

                // if we're on the in-between sample
                if( sample.m_data.Count > 0 && lerp_to_smoothed < 1f)
                {

                    // lerp
                    SampleData prev_data = sample.m_data[ sample.m_data.Count-1 ];

                    if(!sample.m_ignoreTransform)
                    {
                        sd.m_position = Vector2.Lerp( prev_data.m_position, sample.m_transform.localPosition, lerp_to_smoothed );
                        sd.m_rotation = Quaternion.Lerp( prev_data.m_rotation, sample.m_transform.rotation, lerp_to_smoothed );
                        sd.m_scale = Vector2.Lerp( prev_data.m_scale, sample.m_transform.localScale, lerp_to_smoothed );
                    }
                    // The active flag takes whichever side the blend is nearer to.
                    sd.m_active = ( lerp_to_smoothed < 0.5f ) ? prev_data.m_active : sample.m_transform.gameObject.activeSelf;
                    if(sample.m_sprite != null)
                        sd.m_spriteId = sample.m_sprite.index;
                }
                else
                {

                    // no lerp
                    if(!sample.m_ignoreTransform)
                    {
                        sd.m_position = sample.m_transform.localPosition;
                        sd.m_rotation = sample.m_transform.rotation;
                        sd.m_scale = sample.m_transform.localScale;
                    }
                    sd.m_active = sample.m_transform.gameObject.activeSelf;
                    if(sample.m_sprite != null)
                        sd.m_spriteId = sample.m_sprite.index;
                }

                sample.m_data.Add( sd );

            }
        }
    }

    //-------------------------------------------------------------------------
    void Update()
    {
        switch(m_state)
        {
        case eState.Recording:
            {
                m_speed = 1f; 
                m_gameTime += Time.smoothDeltaTime * m_speed;
                m_gameTimeMax = Mathf.Max( m_gameTime, m_gameTimeMax );

                // At most one sample is taken per frame.
                if(m_gameTime > m_nextSampleTime)
                {
                    Sample();
                }

                // delete old sample data
                if(m_times.Count > 0)
                {
                    float deleteSamplesBeforeTime = m_gameTime - m_maxSampleTime;
                    // find the first in the list thats still valid
                    int first_valid_sample_id = m_times.FindIndex( (float time) => { return time >= deleteSamplesBeforeTime; } ) - 1;

                    // FindIndex gives the first stamp at or after the cutoff, and minus one gives
                    // the last stale stamp. For example, stamps 1.0, 1.2 and 1.4 with a cutoff of
                    // 1.3 give 1, so two stamps go. A result of -1 or -2 (none stale, or none
                    // found) skips trimming.
                    if(first_valid_sample_id >= 0)
                    {
                        // delete old times
                        m_times.RemoveRange( 0, first_valid_sample_id+1 );

                        foreach(SampleObject sample in m_objects)
                        {
                            // delete old data
                            int delete_val = first_valid_sample_id - Mathf.Max( 0, sample.m_firstSample );
                            // Only objects whose data begins at or before the cut lose entries;
                            // one that ended before the cut loses all it has.
                            if(delete_val >= 0)
                            {
                                // For example, with last stale index 1 and first sample -1,
                                // delete_val is 1, so two entries go and the first sample stays -1
                                // after the shift.
                                sample.m_data.RemoveRange( 0, Mathf.Min( delete_val+1, sample.m_data.Count ) );
                            }

                            // Ids drop by the stamps removed; the first sample moves on by the
                            // entries removed with them.
                            sample.m_firstSample = sample.m_firstSample + Mathf.Max( 0, delete_val+1 ) - (first_valid_sample_id+1);
                            // An unended object's -1 just becomes more negative, which still reads
                            // as not ended.
                            sample.m_lastSample = sample.m_lastSample - (first_valid_sample_id+1);
                        }
                    }
                }

            }
            break;
        case eState.Replaying:
            {

                // Accelerate towards target, with a different acceleration if moving away from the target or no.
                float speed_accel = ( Mathf.Sign(m_speed) != Mathf.Sign(m_speedTarget) )? m_stopSpeedAccel : m_speedAcceleration;
               
                // Steps towards the target by acceleration times frame time. For example, speed 1,
                // target -2, stop rate 2 and a frame time of 0.02 give 0.96.
                m_speed = Mathf.MoveTowards( m_speed, m_speedTarget, speed_accel*Time.smoothDeltaTime );

                // If we want to play the replay with a curve, calculate the speed of the actual progress of time.
                float curveSpeed = m_speed;
                if(m_playFromCurve)
                {
                    // The curve's last key lines up with the end of the recording: one second
                    // before the end evaluates one second before that key. The curve needs at
                    // least one key.
                    float lastTime = m_replaySpeedCurve.keys[m_replaySpeedCurve.length-1].time;
                    curveSpeed = m_speed*m_replaySpeedCurve.Evaluate( lastTime+m_gameTime - m_gameTimeMax );
                }

                m_gameTime += Time.smoothDeltaTime * curveSpeed;
                // Game time stays between 0 and the recorded maximum.
                m_gameTime = Mathf.Clamp( m_gameTime, 0f, m_gameTimeMax );

                // Playback counts as at an end when it is past the next stamp within the last
                // three ids while moving forward, or before it near id 2 while moving back.
                // Zeroing m_speed makes the next ramp start from rest.
                m_replayAtEnd = ( m_gameTime > m_nextSampleTime && m_nextSampleId >= m_times.Count-3 && curveSpeed > 0f );
                m_replayAtStart = ( m_gameTime < m_nextSampleTime && m_nextSampleId <= 2 && curveSpeed < 0f );
                if(m_replayAtEnd || m_replayAtStart)
                {
                    curveSpeed = 0f;
                    m_speed = 0f;
                }


                // Changed this frame
                if(m_gameTime > m_gameTimePrev)
                {
                    // go ahead in time till we find the sample we care about
                    while( m_gameTime > m_nextSampleTime && m_nextSampleId < m_times.Count-3 )
                    {
                        // The forward search stays between 1 and the stamp count minus 3.
                        m_nextSampleId = Mathf.Clamp( m_nextSampleId+1, 1, m_times.Count-3 );
                        m_nextSampleTime = m_times[m_nextSampleId];
                    }

                    m_replayAtStart = false;
                }
                else if(m_gameTime < m_gameTimePrev)
                {
                    // Capped so that m_times[m_nextSampleId - 1] below stays in range.
                    if(m_nextSampleId > m_times.Count)
                    {
                        m_nextSampleId = m_times.Count;
                    }

                    // go back in time till we find the sample we care about
                    while( !m_replayAtStart && m_gameTime < m_times[m_nextSampleId-1] && m_nextSampleId > 2 )
                    {
                        // The backward search stops at id 2.
                        m_nextSampleId = Mathf.Clamp( m_nextSampleId-1, 1, m_times.Count-3 );
                        m_nextSampleTime = m_times[m_nextSampleId];
                    }

                    m_replayAtEnd = false;
                }

                // With fewer than five stamps the bounds below would cross, so nothing is played
                // back yet.
                if(m_times.Count < 5)
                {
                    // Breaking out of the switch still records the previous time below.
                    break;
                }

                // insurance that we don't go off...
                m_nextSampleId = Mathf.Clamp( m_nextSampleId, 2, m_times.Count-3 );

                // lerp between samples
                float lerp = (m_times[m_nextSampleId-1] - m_gameTime) / (m_times[m_nextSampleId-1] - m_times[m_nextSampleId]);

                // set the replay state on all of these objects
                foreach(SampleObject sample in m_objects)
                {
                    // Objects are only updated before the final stamp. The blend fraction runs
                    // from the earlier stamp: stamps 1.0 and 1.2 at time 1.05 give 0.25.
                    if(m_times.Count > 0 && m_gameTime < m_times[m_times.Count-1])
                    {
                        // Sample ids become indices into this object's own data list.
                        int data_id_prev = (m_nextSampleId - 1) - sample.m_firstSample;
                        int data_id_next = m_nextSampleId - sample.m_firstSample;

                        SampleData data0 = null;
                        SampleData data1 = null;

                        if( data_id_prev >= 0 && data_id_prev < sample.m_data.Count )
                            data0 = sample.m_data[ data_id_prev ];

                        if( data_id_next >= 0 && data_id_next < sample.m_data.Count )
                            data1 = sample.m_data[ data_id_next ];


                        // Only the later sample exists, so the object turns on when moving forward
                        // and off when moving back.
                        if(data0 == null && data1 != null)
                        {
                            sample.m_transform.gameObject.SetActive( ( curveSpeed >= 0f )? true : false  );
                        }
                        else if(data0 != null && data1 == null)
                        {
                            // Only the earlier sample exists, so this is past the object's end:
                            // off when moving forward, on when moving back.
                            sample.m_transform.gameObject.SetActive( ( curveSpeed >= 0f )? false : true );
                        }
                        else if(data0 != null && data1 != null)
                        {
                            if(!sample.m_ignoreTransform)
                            {
                                // z is kept from the live transform, because samples store only x
                                // and y.
                                sample.m_transform.localPosition = Vector2.Lerp( data0.m_position, data1.m_position, lerp ).WithZ( sample.m_transform.localPosition.z );
                                sample.m_transform.rotation = Quaternion.Lerp( data0.m_rotation, data1.m_rotation, lerp );
                                sample.m_transform.localScale = Vector2.Lerp( data0.m_scale, data1.m_scale, lerp ).WithZ( sample.m_transform.localScale.z );
                            }
                            // The active flag and sprite take the nearer of the two samples.
                            sample.m_transform.gameObject.SetActive( ( lerp < 0.5f )? data0.m_active : data1.m_active );
                            if(sample.m_sprite != null)
                                sample.m_sprite.SetSprite( sample.m_sprite.atlas, (lerp < 0.5f)? data0.m_spriteId : data1.m_spriteId );
                        }
                    }
                }
            }
            break;
        }

        // Kept so the next frame can tell whether time moved forward or back.
        m_gameTimePrev = m_gameTime;
    }
}
