/*
 * Binds input devices from InControl to a fixed set of player slots and turns each slot's device
 * into A, B and direction queries. A slot's shared-controller id splits one device into a left
 * half (0) and a right half (1), with -1 meaning the whole device. The SystemPlayers singleton
 * keeps the slots in a list indexed by player id, plus a list of claimed (device, half) records.
 * CheckForAssignment polls devices for claim presses and binds them according to the
 * shared-controller setting. AssignPlayer unbinds earlier holders of the same claim before binding
 * and recording the new one, and GetInputAssigned reads those records to refuse a second claim.
 */
using UnityEngine;
using System.Collections.Generic;
using InControl;

//-----------------------------------------------------------------------------
[System.Serializable]
public class PlayerData
{
    //-------------------------------------------------------------------------
    public PlayerData( int playerId )
    {
        // A new slot starts inactive, with no device and the whole-device id, and its name comes
        // from the field initializer as an empty string.
        m_playerId = playerId;
        m_active = false;
        m_controller = null;
        m_sharedControllerId = -1;
    }

    //-------------------------------------------------------------------------
    public bool GetActive()
    {
        return m_active;
    }

    //-------------------------------------------------------------------------
    public int GetPlayerId()
    {
        return m_playerId;
    }

    //-------------------------------------------------------------------------
    public InputDevice GetController()
    {
        return m_controller;
    }
    /// <summary>
    /// Returns -1 for a whole device, 0 for the left half and 1 for the right half, as set by
    /// AssignController.
    /// </summary>
    public int GetSharedControllerId()
    {
        return m_sharedControllerId;
    }

    //-------------------------------------------------------------------------
    public string GetName()
    {
        return m_name;
    }
    public void SetName( string name )
    {
        m_name = name;
    }
    public GameObject GetGameObject()
    {
        return m_gameObject;
    }
    public void SetGameObject( GameObject obj )
    {
        m_gameObject = obj;
    }

    //-------------------------------------------------------------------------
    public void AssignController( InputDevice controller, int splitId = -1 )
    {
        // A null device leaves the slot untouched, so a slot is active only while it holds a
        // device.
        if (controller == null)
            return;

        m_active = true;
        m_controller = controller;
        m_sharedControllerId = splitId;
    }
    //-------------------------------------------------------------------------
    public void UnassignController()
    {
        m_active = false;
        m_controller = null;
        m_sharedControllerId = -1;
    }

    //-------------------------------------------------------------------------
    public float GetDirectionX()
    {
        // The plain direction getters read the device's Direction whatever half the slot holds,
        // and return zero when no device is bound.
        return (m_controller != null) ? m_controller.Direction.X : 0.0f;
    }
    
    //-------------------------------------------------------------------------
    public float GetDirectionY()
    {
        return (m_controller != null) ? m_controller.Direction.Y : 0.0f;
    }

    //-------------------------------------------------------------------------
    public Vector2 GetDirection()
    {
        return (m_controller != null) ? m_controller.Direction.Vector : Vector2.zero;
    }
    //-------------------------------------------------------------------------
    public float GetDirectionFlattened()
    {
        // With no device the result is 0, so unbound slots read as idle.
        if(m_controller == null)
            return 0.0f;

        Vector2 v = Vector2.zero;

        // Half 0 reads the left stick, half 1 reads the right stick, and a whole device reads
        // Direction.
        if(m_sharedControllerId == 0)
            v = m_controller.LeftStick.Vector;
        else if(m_sharedControllerId == 1)
            v = m_controller.RightStick.Vector;
        else
            v = m_controller.Direction.Vector;
    
        // Dead zone: any x between -0.05 and 0.05 gives 0, even if y is large.
        if(v.x > -0.05f && v.x < 0.05f)
            return 0.0f;

        // Keeps the sign of x but uses the whole stick length, capped at 1. For example, (0.3,
        // 0.4) gives 0.5 and (-0.1, 0.9) gives about -0.906.
        return Mathf.Sign(v.x) * Mathf.Clamp01(v.magnitude);
    }

    //-------------------------------------------------------------------------
    public bool GetButtonA()
    {
        // On a left half, A is DPadLeft or LeftTrigger; on a right half, it is Action1 or
        // RightTrigger. On a whole device it is only Action1.
        if(m_controller == null)
            return false;

        if(m_sharedControllerId == 0)
            return m_controller.DPadLeft.IsPressed || m_controller.LeftTrigger.IsPressed;
        else if(m_sharedControllerId == 1)
            return m_controller.Action1.IsPressed  || m_controller.RightTrigger.IsPressed;

        return m_controller.Action1.IsPressed;
    }
    //-------------------------------------------------------------------------
    public bool GetButtonPressedA()
    {
        // Same mapping as GetButtonA, but it uses WasPressed, so it is true only on the frame
        // InControl reports the press.
        if(m_controller == null)
            return false;

        if(m_sharedControllerId == 0)
            return m_controller.DPadLeft.WasPressed || m_controller.LeftTrigger.WasPressed;
        else if(m_sharedControllerId == 1)
            return m_controller.Action1.WasPressed  || m_controller.RightTrigger.WasPressed;

        return m_controller.Action1.WasPressed;
    }
    //-------------------------------------------------------------------------
    public bool GetButtonReleasedA()
    {
        // Same mapping as GetButtonA, using WasReleased.
        if(m_controller == null)
            return false;

        if(m_sharedControllerId == 0)
            return m_controller.DPadLeft.WasReleased || m_controller.LeftTrigger.WasReleased;
        else if(m_sharedControllerId == 1)
            return m_controller.Action1.WasReleased  || m_controller.RightTrigger.WasReleased;

        return m_controller.Action1.WasReleased;
    }
    //-------------------------------------------------------------------------
    public bool GetButtonB()
    {
        if(m_controller == null)
            return false;

        // On a left half, B is DPadRight or LeftBumper; on a right half, it is Action2 or
        // RightBumper. On a whole device it is only Action2.
        if(m_sharedControllerId == 0)
            return m_controller.DPadRight.IsPressed || m_controller.LeftBumper.IsPressed;
        else if(m_sharedControllerId == 1)
            return m_controller.Action2.IsPressed  || m_controller.RightBumper.IsPressed;

        return m_controller.Action2.IsPressed;
    }
    //-------------------------------------------------------------------------
    public bool GetButtonPressedB()
    {
        if(m_controller == null)
            return false;

        // Same mapping as GetButtonB, on the press frame only.
        if(m_sharedControllerId == 0)
            return m_controller.DPadRight.WasPressed || m_controller.LeftBumper.WasPressed;
        else if(m_sharedControllerId == 1)
            return m_controller.Action2.WasPressed || m_controller.RightBumper.WasPressed;

        return m_controller.Action2.WasPressed;
    }
    //-------------------------------------------------------------------------
    public bool GetButtonReleasedB()
    {
        if(m_controller == null)
            return false;

        // Same mapping as GetButtonB, on the release frame only.
        if(m_sharedControllerId == 0)
            return m_controller.DPadRight.WasReleased || m_controller.LeftBumper.WasReleased;
        else if(m_sharedControllerId == 1)
            return m_controller.Action2.WasReleased  || m_controller.RightBumper.WasReleased;

        return m_controller.Action2.WasReleased;
    }

    //-------------------------------------------------------------------------
    // Private:
    private int m_playerId = -1;
    /// <summary>
    /// -1 for a whole device, 0 or 1 for a half; always changed together with m_controller.
    /// </summary>
    private int m_sharedControllerId = -1;
    private bool m_active;
    private InputDevice m_controller;
    private string m_name = string.Empty;
    private GameObject m_gameObject;
};

//-----------------------------------------------------------------------------
public class SystemPlayers : Singleton<SystemPlayers> 
{
    //-------------------------------------------------------------------------
    public static void Reset()
    {
        // Reads m_instance directly instead of Instance, so calling Reset before the singleton
        // exists does nothing.
        if(Singleton<SystemPlayers>.m_instance == null)
            return;

        Singleton<SystemPlayers>.m_instance.ResetInternal();
    }

    //-------------------------------------------------------------------------
    private void ResetInternal()
    {
        // Both lists are cleared together, so no claim record outlives the slot that held it. The
        // refill gives each fresh slot an id equal to its index.
        m_players.Clear();
        m_assignedControllers.Clear();


        while(m_players.Count < m_maxPlayers)
            m_players.Add(new PlayerData(m_players.Count));

    }

    //-------------------------------------------------------------------------
    public static int GetNumActivePlayers()
    {
        int count = 0;

        // Counts slots that currently hold a device.
        foreach(PlayerData player in Instance.m_players)
        {
            if(player.GetActive())
                count ++;
        }

        return count;
    }
    //-------------------------------------------------------------------------
    public static int GetMaxPlayers()
    {
        // Reads m_instance directly, so the singleton must already exist.
        return Singleton<SystemPlayers>.m_instance.m_maxPlayers;
    }

    //-------------------------------------------------------------------------
    public static PlayerData GetPlayer(int id )
    {
        // An id that IsIndexValid rejects gives null; UnassignPlayer relies on that to ignore bad
        // ids.
        if(!Instance.m_players.IsIndexValid(id))
            return null;

        return Instance.m_players[id];
    }

    //-------------------------------------------------------------------------
    public static List<PlayerData> GetPlayers()
    {
        // Returns the live list rather than a copy, so callers that edit it change the real slots.
        return Instance.m_players;
    }
    //-------------------------------------------------------------------------
    public PlayerData FindUnassignedPlayer()
    {
        // Returns the first inactive slot in id order, or null when every slot is active.
        return m_players.Find( (PlayerData plr) => { return !plr.GetActive(); } );
    }

    public PlayerData FindUnassignedPlayerOnTeam( int team )
    {
        // The team is the player id modulo 2: team 0 matches ids 0, 2, 4 and so on, and team 1
        // matches ids 1, 3, 5 and so on.
        return m_players.Find( (PlayerData plr) => { return !plr.GetActive() && plr.GetPlayerId()%2 == team; } );
    }
    //-------------------------------------------------------------------------
    public void CheckForAssignment()
    {
        // Nothing to do once every slot is active.
        if(GetNumActivePlayers() >= m_maxPlayers)
            return;

        for(int i = 0; i < InputManager.Devices.Count; i ++)
        {
            InputDevice device = InputManager.Devices[i];
            bool assign = false;

            int sharedControllerId = -1;

            // With sharing allowed, LeftBumper claims half 0 if that half is free, and otherwise
            // RightBumper claims half 1. If both are pressed in the same frame, the left half
            // wins.
            if(SystemMain.GetSharedControllerSetting() != eSharedControllerSetting.Disabled)
            {

                if(!GetInputAssigned(device, 0) && device.LeftBumper.WasPressed)
                {
                    sharedControllerId = 0; // left-side control.
                    assign = true;
                }
                if(!assign && !GetInputAssigned(device, 1) && device.RightBumper.WasPressed)
                {
                    sharedControllerId = 1; // right-side control;
                    assign = true;
                }
            }
        
            // Action1 or Action2 claims the whole device only when there is no record for that
            // device at all, in either half.
            if(!assign && !GetInputAssigned(device) && ( device.Action1.WasPressed || device.Action2.WasPressed ))
            {
                sharedControllerId = -1;
                assign = true;
            }

            if(assign)
            {
                // In Disabled or Enabled mode, or for the keyboard, one slot takes the claim as
                // pressed: a half for a bumper, -1 for an action button. The break ends the whole
                // device loop, so later devices wait for a later call.
                if(SystemMain.GetSharedControllerSetting() == eSharedControllerSetting.Disabled || SystemMain.GetSharedControllerSetting() == eSharedControllerSetting.Enabled || device.Name == "Keyboard")
                {
                    PlayerData player = FindUnassignedPlayer();
                
                    if(player == null)
                        break;

                    AssignPlayer( player.GetPlayerId(), device, sharedControllerId );
                }
                else if(SystemMain.GetSharedControllerSetting() == eSharedControllerSetting.ForceOppositeTeam)
                {
                    // One claim press binds half 0 to the first free even-id slot and half 1 to
                    // the first free odd-id slot, whichever bumper was pressed. With slots 0 and 1
                    // free, player 0 gets the left half and player 1 the right. If no odd slot is
                    // free, the left half stays bound.
                    PlayerData player = FindUnassignedPlayerOnTeam(0);
                
                    if(player == null)
                        break;

                    AssignPlayer( player.GetPlayerId(), device, 0 );

                    player = FindUnassignedPlayerOnTeam(1);
                
                    if(player == null)
                        break;

                    AssignPlayer( player.GetPlayerId(), device, 1 );
                }
                else if(SystemMain.GetSharedControllerSetting() == eSharedControllerSetting.ForceSameTeam)
                {
                    // The first free slot takes half 0, then the next free slot with the same
                    // parity takes half 1. For example, if slot 0 is active, player 1 takes the
                    // left half; player 1 is now active, so player 3 takes the right half.
                    PlayerData player = FindUnassignedPlayer();
                
                    if(player == null)
                        break;

                    AssignPlayer( player.GetPlayerId(), device, 0 );
                
                    player = FindUnassignedPlayerOnTeam(player.GetPlayerId()%2);
                
                    if(player == null)
                        break;

                    AssignPlayer( player.GetPlayerId(), device, 1 );
                }
            }
        }
    }

    /// <summary>
    /// One claim record: the device plus its half, or -1 for the whole device.
    /// </summary>
    private class SharedInputDevice
    {
        public int m_id = -1;
        public InputDevice m_device;
    }

    //-------------------------------------------------------------------------
    private void AssignPlayer(int playerId, InputDevice controller, int sharedControllerId)
    {
        // Negative ids are ignored; other ids index m_players directly, so they must be below its
        // count.
        if(playerId < 0)
            return;

        // Strip other masters of this controller, shared or not
        UnassignController(controller, sharedControllerId);

        // Assign this controller to this player
        m_players[playerId].AssignController(controller, sharedControllerId);

        // Add this controller to the master controller list
        m_assignedControllers.Add( new SharedInputDevice() { m_device = controller, m_id = sharedControllerId } );

        // Earlier holders of this half, or of the whole device, were unbound and their records
        // dropped before the new record was added. Re-assigning therefore leaves one record for
        // the claim.
        Debug.Log("Assigned " + controller + " to Player " + playerId );
    }

    //-------------------------------------------------------------------------
    public void UnassignController(InputDevice controller, int sharedControllerId)
    {
        // take player away from controller
        List<PlayerData> players = m_players.FindAll( (PlayerData plr) => { return plr.GetController() == controller && ( plr.GetSharedControllerId() == sharedControllerId || plr.GetSharedControllerId() == -1 ); } );
        // A slot matches when it holds the same device and either the same half or the whole
        // device. Passing -1 matches only whole-device holders, not half holders.
        for(int i = 0; i < players.Count; i ++)
            players[i].UnassignController();

        // take controller away from players
        m_assignedControllers.RemoveAll( (item) => { return item.m_device == controller && ( item.m_id == sharedControllerId || item.m_id == -1 ); } );
    }

    //-------------------------------------------------------------------------
    public void UnassignPlayer(int playerId )
    {
        // Unknown ids are ignored.
        PlayerData player = GetPlayer(playerId);

        if(player == null)
            return;
        
        // Records are removed before the slot is cleared, because clearing first would lose the
        // device and half needed to find them.
        if(player.GetController() != null)
            m_assignedControllers.RemoveAll( (item) => { return item.m_device == player.GetController() && ( item.m_id == player.GetSharedControllerId() || item.m_id == -1 ); } );

        player.UnassignController();

        Debug.Log("Unassigned Player " + playerId );
    }
    //-------------------------------------------------------------------------
    public bool GetInputAssigned(InputDevice controller, int sharedId = -1)
    {
        // With -1, any record for the device counts. With 0 or 1, a record for that half or a
        // whole-device record counts, so a device already bound whole cannot also be split by
        // bumpers.
        if(sharedId == -1)
            return m_assignedControllers.Exists( (item) => { return item.m_device == controller; } );
    
        return m_assignedControllers.Exists( (item) => { return item.m_device == controller && ( item.m_id == sharedId || item.m_id == -1 ); } );
    }
    //-------------------------------------------------------------------------
    private void Awake()
    {
        // Registers the singleton and keeps it across scene loads.
        SetSingleton();
        DontDestroyOnLoad(this);
        
        // Pads the list to m_maxPlayers with ids 0 to max-1, so m_players[playerId] in
        // AssignPlayer finds the right slot.
        while(m_players.Count < m_maxPlayers)
            m_players.Add(new PlayerData(m_players.Count));
    }
    //-------------------------------------------------------------------------
    private void Update()
    {
    }

    //-------------------------------------------------------------------------
    // Private:
    [SerializeField]
    private int m_maxPlayers = 10;

    /// <summary>
    /// The index of each slot equals its player id.
    /// </summary>
    private List<PlayerData> m_players = new List<PlayerData>();
    /// <summary>
    /// One record per claimed device or device half.
    /// </summary>
    private List<SharedInputDevice> m_assignedControllers = new List<SharedInputDevice>();
}
