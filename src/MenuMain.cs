/*
 * Runs the main menu: a MenuStateMachine drives the screens through the three delegates registered
 * in Start, and in the Main state left and right move the selection across Play, Info, Website and
 * Quit while a confirm press acts on it. A selector sprite follows the chosen item, either hopping
 * between items in time with m_bounceFreq or gliding. Changing the selection swaps the items'
 * On/Off animations and caption, plays a sound and drops a physics ball from the item left behind.
 * Pressing C cycles the shared-controller setting and briefly shows it as text.
 */
using UnityEngine;
using InControl;

public class MenuMain : MonoBehaviour
{
 #pragma warning disable 0414
    /// <summary>
    /// The order is the on-screen order: values index m_menuItems and m_menuItemTextAnims, and
    /// Count bounds the setup loop and the selection clamp, so both arrays need at least Count
    /// entries.
    /// </summary>
    enum eItems
    {
        Play = 0,
        Info,
        Website,
        Quit,

        Count
    }
 #pragma warning restore 0414
    
    [SerializeField]            private Transform[] m_menuItems;
    [SerializeField]            private exSpriteAnimClip[] m_menuItemTextAnims;
    [SerializeField]            private exSpriteAnimation m_menuItemText;
    [SerializeField]            private Transform m_menuSelector;
    [SerializeField]            private bool m_bounceEnabled;
    [SerializeField]            private float m_selectorSpeed				    = 100.0f;
    [SerializeField]            private string m_wipeInAnimName                 = "WipeIn";
    [SerializeField]            private string m_wipeOutAnimName                = "WipeOut";
    [SerializeField]            private float m_bounceMag                       = 1.0f;
    [SerializeField]            private float m_bounceFreq                      = 1.0f;
    [SerializeField]            private Vector2 m_bounceOffset                  = Vector2.zero;
    [SerializeField]            private Animation m_wipe;
    [SerializeField]            private Transform m_ballContainer;
    [SerializeField]            private GameObject m_prefabPhysicsBall;
    [SerializeField]            private TextMesh m_textInfo;

    [SerializeField]            private exSpriteAnimation m_animControls;
    [SerializeField]            private exSpriteAnimClip m_animControlsNonShared;
    [SerializeField]            private exSpriteAnimClip m_animControlsShared;

    [SerializeField]            private AudioCue m_music;
    [SerializeField]            private AudioCue m_soundChangeSelection;
    [SerializeField]            private AudioCue m_soundSelect;

    private MenuStateMachine    m_states;

    /// <summary>
    /// Index into eItems; starts at 0, which is Play.
    /// </summary>
    private int                 m_selectedItem;
    /// <summary>
    /// The selector hops from the item in m_bounceTargetPrev to the one in m_bounceTarget, and both
    /// advance only at a hop boundary.
    /// </summary>
    int m_bounceTargetPrev;
    int m_bounceTarget;

    /// <summary>
    /// Seconds left before the info text is hidden; zero or less means no countdown.
    /// </summary>
    private float               m_showTextTimer;

	// Use this for initialization
	void Start()
    {
        m_states = GetComponent<MenuStateMachine>();
        m_states.SetDelegateOnEnterState(OnEnterState);
        m_states.SetDelegateOnExitState(OnExitState);
        m_states.SetDelegateUpdateState(OnUpdateState);

        for (int j = 0; j < (int)eItems.Count; ++j)
        {
            if (j == m_selectedItem)
            {
                m_menuItems[j].GetComponent<AnimStateMachine>().QueueState("On");
            }
            else
            {
                m_menuItems[j].GetComponent<AnimStateMachine>().QueueState("Off");
            }
        }

        // Registering the caption clips lets OnSelectionChange play them by name.
        for (int i = 0; i < m_menuItemTextAnims.Length; ++i)
        {
            m_menuItemText.AddAnimation(m_menuItemTextAnims[i]);
        }

        SystemAudio.PlayMusicSynced(m_music, 0.5f);

        m_animControls.AddAnimation(m_animControlsNonShared);
        m_animControls.AddAnimation(m_animControlsShared);
    }

    /// <summary>
    /// The bottom centre of the item's rendered bounds plus m_bounceOffset; both the selector and
    /// spawned balls use it.
    /// </summary>
    Vector2 GetMenuBouncePos(int itemId)
    {
        Bounds b = m_menuItems[itemId].renderer.bounds;
        Vector2 pos = new Vector2(b.center.x, b.min.y);
        pos = pos + m_bounceOffset;
        return pos;
    }

	// Update is called once per frame
	void Update()
    {
        if (m_bounceEnabled)
        {
            float t = Time.time + 7.601f;
            float t0 = t - Time.deltaTime;

            // The period in seconds: m_bounceFreq = 2 gives a hop every 0.5 s.
            float period = 1.0f / m_bounceFreq;

            // Repeat gives the phase inside the current hop, so a drop in phase means a boundary
            // was crossed this frame; e.g. period 0.5, phase 0.49 then 0.01. A selection made
            // mid-hop waits until then.
            if (Mathf.Repeat(t0, period) > Mathf.Repeat(t, period))
            {
                m_bounceTargetPrev = m_bounceTarget;
                m_bounceTarget = m_selectedItem;
            }

            Vector2 posFrom = GetMenuBouncePos(m_bounceTargetPrev);
            Vector2 posTo = GetMenuBouncePos(m_bounceTarget);


            // The travel spans exactly one period, so the selector reaches the target item just as
            // the phase wraps.
            Vector2 pos = Vector2.Lerp(posFrom, posTo, Mathf.Repeat(t, period) / period);
            // |sin(freq·π·t)| repeats once per period and is zero at each boundary, so the hop arc
            // is zero at both ends and reaches m_bounceMag along −y in the middle.
            pos -= Vector2.up * (m_bounceMag * Mathf.Abs(Mathf.Sin(m_bounceFreq * Mathf.PI * t)));
            m_menuSelector.transform.position = pos.WithZ(m_menuSelector.transform.position.z);
        }
        else
        {
            // Without bounce, MoveTowards glides at m_selectorSpeed units per second and stops
            // exactly on the target.
            Vector2 moveToPos = GetMenuBouncePos(m_selectedItem);
            m_menuSelector.transform.position =
                Vector3.MoveTowards(m_menuSelector.transform.position, moveToPos.WithZ(m_menuSelector.transform.position.z), m_selectorSpeed * Time.deltaTime);
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape works only while the state id is below 2; it forces Main and moves the
            // selection to Quit.
            if (m_states.GetState() < 2)
            {
                m_states.SetState("Main");
                OnSelectionChange((int)eItems.Quit);
            }
        }

        if (m_showTextTimer > 0.0f)
        {
            m_showTextTimer -= Time.deltaTime;
            if (m_showTextTimer <= 0.0f)
            {
                m_textInfo.gameObject.SetActive(false);
            }
        }
    }

    void OnEnterState(int oldStateId, string oldState)
    {
        if (m_states.GetStateName() == "WipeIn")
        {
            m_wipe.gameObject.SetActive(true);
            m_wipe.Play(m_wipeInAnimName);
        }
        else if (m_states.GetStateName() == "Main")
        {
            m_wipe.gameObject.SetActive(false);

            // Arriving from MainIn reselects Play; when Play is already selected this only
            // reapplies its On animation and caption, with no sound or ball.
            if (oldState == "MainIn")            OnSelectionChange((int)eItems.Play);
        }
        else if (m_states.GetStateName() == "Play")
        {
            // Entering the Play state loads SceneGame.
            SystemMain.LoadLevel("SceneGame");
        }
    }

    void OnExitState(int newStateId, string newState)
    {
        if (m_states.GetStateName() == "Intro")
        {
        }
        else if (m_states.GetStateName() == "WipeIn")
        {
        }
        else if (m_states.GetStateName() == "Main")
        {
            // Leaving Main hides the info text even if its timer is still running.
            m_textInfo.gameObject.SetActive(false);
        }
    }

    void OnUpdateState(int stateId, string state)
    {
        // Only the Main state reads input here.
        if (state == "Main")
        {
            int selected = m_selectedItem;
            if (InputManager.ActiveDevice.Direction.Left.WasPressed)
            {
                selected--;
            }
            if (InputManager.ActiveDevice.Direction.Right.WasPressed)
            {
                selected++;
            }

            // The selection clamps rather than wraps: Right on Quit stays on Quit, and Left and
            // Right in the same frame cancel out.
            selected = Mathf.Clamp(selected, (int)eItems.Play, (int)eItems.Count - 1);
            if (selected != m_selectedItem)
            {
                // Select.
                OnSelectionChange(selected);
            }

            if (Input.GetKeyDown(KeyCode.C))
            {
                string outputMsg = string.Empty;

                // C cycles Disabled, ForceSameTeam, ForceOppositeTeam and back to Disabled; both
                // forced modes show the shared controls animation. The message stays for 3
                // seconds.
                switch (SystemMain.GetSharedControllerSetting())
                {
                    case eSharedControllerSetting.Disabled:
                        SystemMain.SetSharedControllerSetting(eSharedControllerSetting.ForceSameTeam);
                        outputMsg = "controller sharing: on (same team)";
                        m_animControls.Play(m_animControlsShared.name);
                        break;
                    case eSharedControllerSetting.ForceSameTeam:
                        SystemMain.SetSharedControllerSetting(eSharedControllerSetting.ForceOppositeTeam);
                        outputMsg = "controller sharing: on (opposing teams)";
                        m_animControls.Play(m_animControlsShared.name);
                        break;
                    case eSharedControllerSetting.ForceOppositeTeam:
                        SystemMain.SetSharedControllerSetting(eSharedControllerSetting.Disabled);
                        outputMsg = "controller sharing: off";
                        m_animControls.Play(m_animControlsNonShared.name);
                        break;
                }

                m_textInfo.text = outputMsg;
                m_textInfo.gameObject.SetActive(true);
                m_showTextTimer = 3.0f;
            }

            bool selectedKey = InputManager.ActiveDevice.Action1.WasPressed;
            // On keyboard, Action1 is swapped for Space/Return key-down. Only a fresh press
            // selects, not a held key.
            if (InputManager.ActiveDevice.Name == "Keyboard")
            {
                selectedKey = Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return);
            }

            if (selectedKey)
            {
                SystemAudio.Play(m_soundSelect);

                // Play and Info move on through queued states, Website opens a web page and Quit
                // closes the application.
                switch ((eItems)m_selectedItem)
                {
                    case MenuMain.eItems.Play:      m_states.QueueState("PlayTransition");              break;
                    case MenuMain.eItems.Info:      m_states.QueueState("InfoIn");                      break;
                    case MenuMain.eItems.Website:   Application.OpenURL("http://cyleria.com");        break;
                    case MenuMain.eItems.Quit:      Application.Quit();                                 break;
                }
            }
        }
    }

    /// <summary>
    /// Turns off the old item first; the sound and the ball, spawned at the old item's position
    /// with the prefab's z and parented to m_ballContainer, come only when the index really
    /// changes. Calling it with the current index just reapplies On and the caption.
    /// </summary>
    void OnSelectionChange(int selected)
    {
        m_menuItems[m_selectedItem].SendMessage("AnimSetState", "Off");
        if (m_selectedItem != selected)
        {
            SystemAudio.Play(m_soundChangeSelection);

            if (m_prefabPhysicsBall != null)
            {
                GameObject ball = Instantiate(m_prefabPhysicsBall, GetMenuBouncePos(m_selectedItem).WithZ(m_prefabPhysicsBall.transform.position.z), Quaternion.identity) as GameObject;
                ball.transform.parent = m_ballContainer;
            }
        }

        m_selectedItem = selected;
        m_menuItems[m_selectedItem].SendMessage("AnimSetState", "On");
        m_menuItemText.Play(m_menuItemTextAnims[m_selectedItem].name);
    }
}
