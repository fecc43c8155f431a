/*
 * Drives one player character on a Rigidbody in a 2D platformer. Update reads buttons: it latches
 * jump presses for the next physics step and, when a Control trigger is in range, toggles that
 * control and may teleport the player into mech 1 or 2. The teleport runs as a coroutine that
 * flies an effect ball to the mech. FixedUpdate raycasts for ground and walls and keeps the
 * player's own velocity separate from the velocity of what it stands on. It then runs
 * UpdateVelocity and writes the combined velocity and a ground-snapped position back to the body.
 * Initialise must run before Start, which reads the team animations.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PlayerWelvavel : MonoBehaviour
{
	/// <summary>
	/// Raycasts for ground and walls hit only layers 8, 12 and 15.
	/// </summary>
	private static readonly int MASK_PLAYER_COLLIDE = 1 << 8 | 1 << 12 | 1 << 15;

	[SerializeField]
	private GameObject m_teleportEffectAppear;
	[SerializeField]
	private GameObject m_teleportEffectDisappear;
	[SerializeField]
	private GameObject m_teleportEffectEnemyDisappear;

	[SerializeField]
	private float m_gravity = 9.81f;
	[SerializeField]
	private float m_groundVelAirDampening = 0.1f;
	[SerializeField]
	private float m_rayLength = 1.0f;
	[SerializeField]
	private Vector2 m_footRayStart1 = new Vector2(-0.25f, 0.75f);
	[SerializeField]
	private Vector2 m_footRayStart2 = new Vector2(0.25f, 0.75f);
	[SerializeField]
	private float m_wallJumpRayLength = 0.45f;
	[SerializeField]
	private float m_teleportSpeed = 100.0f;

	private int m_playerId = -1;
	/// <summary>
	/// Holds the velocity written to the body in the last physics step; FixedUpdate compares it
	/// with the body's current velocity to see how much collisions changed it since.
	/// </summary>
	private Vector3 m_velocity = Vector3.zero;
	/// <summary>
	/// The player's own movement, kept relative to m_groundVelocity; the body receives the sum of
	/// the two.
	/// </summary>
	private Vector3 m_controlVelocity = Vector3.zero;
	private bool m_onGround = false;
	/// <summary>
	/// Velocity of the rigidbody under the feet, or of a wall after a wall jump; it decays while
	/// airborne.
	/// </summary>
	private Vector3 m_groundVelocity = Vector3.zero;
	private Vector2 m_wallVelocity = Vector2.zero;
	private PlayerData m_data;
	private Rigidbody m_body;
	private Control m_control;
	/// <summary>
	/// Reset to zero by OnTriggerStay while inside a Control trigger; Update drops m_control once
	/// it passes 0.1 s.
	/// </summary>
	private float m_timeSinceControl = 0.0f;

	private bool m_onWall = false;
	private exSprite m_sprite;
	private AnimStateMachine m_states;

	[SerializeField]
	private float acceleration = 120.0f;
	[SerializeField]
	private float topSpeed = 20.0f;
	[SerializeField]
	private float decelerateDrag = 35.0f;
	[SerializeField]
	private float turnaroundDrag = 35.0f;
	[SerializeField]
	private float jumpStrength = 22.0f;
	[SerializeField]
	private float jumpHoldStrength = 22.0f;
	[SerializeField]
	private float jumpReleaseMultiply = 0.2f;
	[SerializeField]
	private float jumpReleaseForce = 5.0f;
	[SerializeField]
	private float jumpGlideStrength = 0.0f;
	[SerializeField]
	private float m_jumpMinHoldTime = 0.5f;
	[SerializeField]
	private float m_jumpMaxHoldTime = 0.5f;

	private float m_timeInAir = 0.0f;
	private float m_timeOnGround = 0.0f;
	private float m_jumpHoldMulti = 0.0f;
	private float m_gravityDrag = 0.0f;
	/// <summary>
	/// Set by a jump press while airborne, so holding A on landing still jumps; cleared on jumping
	/// or when a jump ends.
	/// </summary>
	private bool m_jumpQueued = false;

	[System.Serializable]
	public class TeamSetup
	{
		public exSpriteAnimClip m_idleAnim;
		public exSpriteAnimClip m_runAnim;
		public exSpriteAnimClip m_jumpAnim;
		public exSpriteAnimClip m_fallAnim;
		public exSpriteAnimClip m_landAnim;

		public GameObject m_teleportEffectBall;
	}

	[System.Serializable]
	public class PlayerSetup
	{
		public int m_team = 0;
		public Vector2 m_spawnPos = Vector2.zero;
	}

	private PlayerSetup m_setup;
	private TeamSetup m_team;

	private bool m_inFriendlyMech = false;
	private bool m_inHostileMech = false;
	private Mech m_inMech = null;

	private bool m_jumping = false;
	private float m_jumpTimer = 0.0f;

	private Transform m_transform;
	/// <summary>
	/// Latched by Update and cleared at the end of FixedUpdate, so a press seen in a frame reaches
	/// the next physics step.
	/// </summary>
	private bool m_jumpButtonPressed = false;
	/// <summary>
	/// While true, Update and FixedUpdate do nothing and TeleportPlayer starts no second coroutine.
	/// </summary>
	private bool m_teleporting = false;

	
	public Mech GetInMech() { return m_inMech; }
	public bool GetInFriendlyMech() { return m_inFriendlyMech; }
	public bool GetInHostileMech() { return m_inHostileMech; }

	public int GetTeam() { return m_setup.m_team; }


	//------------------------------------------------------------------------------------------------------
	// Initialise
	//		Initialise player with id and setup info
	//------------------------------------------------------------------------------------------------------
	public void Initialise(int playerId, PlayerSetup setup, TeamSetup team)
	{
		m_playerId = playerId;
		m_data = SystemPlayers.GetPlayer(playerId);
		m_setup = setup;
		m_team = team;
	}


	//------------------------------------------------------------------------------------------------------
	// Start
	//		Unity start function
	//------------------------------------------------------------------------------------------------------
	private void Start()
	{
		m_transform = transform;
		m_body = GetComponent<Rigidbody>();

		// Player visuals and state machine
		m_sprite = GetComponentInChildren<exSprite>();
		m_states = GetComponentInChildren<AnimStateMachine>();
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateOnExitState(OnExitState);
		m_states.SetDelegateUpdateState(OnUpdateState);
		// Each named state gets its clip from this player's TeamSetup, so m_team must already be
		// set by Initialise.
		m_states.SetStateAnim(m_states.GetStateId("Idle"), m_team.m_idleAnim);
		m_states.SetStateAnim(m_states.GetStateId("Run"), m_team.m_runAnim);
		m_states.SetStateAnim(m_states.GetStateId("Jump"), m_team.m_jumpAnim);
		m_states.SetStateAnim(m_states.GetStateId("Fall"), m_team.m_fallAnim);
		m_states.SetStateAnim(m_states.GetStateId("Land"), m_team.m_landAnim);
	}


	//------------------------------------------------------------------------------------------------------
	// TeleportPlayer
	//		Teleport the player into a mech and add some fancy effects, will check if already teleporting
	//------------------------------------------------------------------------------------------------------
	private void TeleportPlayer(Mech mech, GameObject teleportOutEffect)
	{
		// No teleporting during replays
		if (SystemReplay.GetReplaying())
		{
			return;
		}

		if (!m_teleporting)
		{
			// Create the 'exit' teleport effect
			if (teleportOutEffect != null)
			{
				Instantiate(teleportOutEffect, m_transform.position, Quaternion.identity);
			}

			// StartCoroutine runs the coroutine up to its first yield at once, so m_teleporting is
			// already true when this returns.
			StartCoroutine(CoroutineTeleportPlayer(mech));
		}
	}


	//------------------------------------------------------------------------------------------------------
	// CoroutineTeleportPlayer
	//		The actual coroutine that handles moving the player to a mech
	//------------------------------------------------------------------------------------------------------
	private IEnumerator CoroutineTeleportPlayer(Mech mech)
	{
		m_teleporting = true;

		// Create the magic teleport ball
		Vector2 startPos = m_transform.position + Vector3.up;
		GameObject effect = null;
		if (m_team.m_teleportEffectBall != null)
		{
			effect = Instantiate(m_team.m_teleportEffectBall, startPos.WithZ(-2.0f), Quaternion.identity) as GameObject;
		}
		// Without a teleport ball prefab there is no ball to fly, and the player moves at once.
		Transform effectTransform = (effect != null) ? effect.transform : null;

		// Hide the player sprite
		m_sprite.enabled = false;

		// Move the teleport ball to mech location
		while (effect != null && ((Vector2)effectTransform.position - (mech.GetTeleportPos() + Vector2.up)).sqrMagnitude > 1.0f)
		{
			if (effect != null)
			{
				// The target is re-read every frame, so the ball follows a moving mech until it is
				// within one unit of the point above the teleport position; at 100 units/s a ball
				// 30 units away arrives in about 0.3 s.
				effectTransform.position = Vector2.MoveTowards(effectTransform.position, mech.GetTeleportPos() + Vector2.up, m_teleportSpeed * Time.deltaTime).WithZ(-2.0f);
				effectTransform.rotation = Utils.GetDirectionRotation((mech.GetTeleportPos() - (Vector2)effectTransform.position).normalized);
			}
			yield return new WaitForEndOfFrame();
		}

		// Instantly change player position and velocity
		m_transform.position = mech.GetTeleportPos().WithZ(0.0f);
		// The next FixedUpdate treats this drop to zero as a collision change and removes the
		// whole previous velocity from m_controlVelocity.
		rigidbody.velocity = Vector3.zero;

		// Show the player again
		m_sprite.enabled = true;
		m_teleporting = false;


		// Kill particle system
		if (effect != null)
		{
			// Stopping the emitters and hiding the ball sprite lets existing particles play out
			// during the five-second wait before the ball is destroyed.
			ParticleSystem[] emitters = effect.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < emitters.Length; ++i)
			{
				emitters[i].Stop();
			}
			effect.GetComponent<exSprite>().enabled = false;
		}

		// Create the 'entrance' teleport effect
		if (m_teleportEffectAppear != null)
		{
			Instantiate(m_teleportEffectAppear, m_transform.position.WithZ(-1.0f), Quaternion.identity);
		}

		// Wait a few seconds before deleting the ball
		yield return new WaitForSeconds(5.0f);

		Destroy(effect);
	}


	//------------------------------------------------------------------------------------------------------
	// Update
	//		Unity update function
	//------------------------------------------------------------------------------------------------------
	private void Update()
	{
		if (m_teleporting)
		{
			return;
		}

		// Control detection: if a control is in range, switch control types
		m_timeSinceControl += Time.deltaTime;
		// OnTriggerStay refreshes the timer on each physics step inside a Control trigger, so the
		// control is cleared only 0.1 s after the player has left it.
		if (m_timeSinceControl > 0.1f)
		{
			// No control in range
			m_control = null;
		}

		if (m_control && m_data.GetButtonPressedB())
		{
			// First teleport player and then go
			if (m_control.GetControlType() == Control.eType.Teleport1 || m_control.GetControlType() == Control.eType.Teleport2)
			{
				// Teleport controls send the player to mech 1 or mech 2, and are then toggled like
				// any other control.
				TeleportPlayer(m_control.GetControlType() == Control.eType.Teleport1 ? SystemGame.GetMech1() : SystemGame.GetMech2(), m_teleportEffectDisappear);
			}

			// Toggle the control switch
			m_control.ToggleSwitch();
		}

		if (m_data.GetButtonPressedA())
		{ 
			m_jumpButtonPressed = true;
		}
	}


	//------------------------------------------------------------------------------------------------------
	// FixedUpdate
	//		Unity fixed update function
	//------------------------------------------------------------------------------------------------------
	private void FixedUpdate()
	{
		if (m_teleporting)
		{
			return;
		}

		// Working copy of the position; ground snapping adjusts it, and it is written back at the
		// end of the step.
		Vector3 startPos = m_transform.position;
		// Part of the last velocity that collisions changed. Example: running into a wall with
		// m_velocity.x 20 and body velocity.x now 0 gives 20, which the subtraction below removes
		// from m_controlVelocity.x, stopping the run.
		Vector3 controlVelChange = m_velocity - m_body.velocity;
		Vector3 prevGroundVel = m_groundVelocity;

		// Check if on the ground, and if jumping hitting the apex of a jump
		m_onGround = false;
		float groundDist = 0.0f;
		RaycastHit groundHit = new RaycastHit();
		RaycastHit hit1 = new RaycastHit();
		RaycastHit hit2 = new RaycastHit();

		// Both rays use the first foot's height: they start 0.75 above the pivot and end
		// m_rayLength below it, 1.75 in total with the defaults, so the player counts as grounded
		// up to one unit above a surface.
		float fullRayLen = m_footRayStart1.y + m_rayLength;

		Vector3 groundNormal = Vector3.zero;

		// Raycast from feel to the ground
		Debug.DrawRay(startPos + (Vector3)m_footRayStart1, Vector3.down * fullRayLen, Color.red);
		Debug.DrawRay(startPos + (Vector3)m_footRayStart2, Vector3.down * fullRayLen, Color.red);
		bool hasHit1 = Physics.Raycast(startPos + (Vector3)m_footRayStart1, Vector3.down, out hit1, fullRayLen, MASK_PLAYER_COLLIDE);
		bool hasHit2 = Physics.Raycast(startPos + (Vector3)m_footRayStart2, Vector3.down, out hit2, fullRayLen, MASK_PLAYER_COLLIDE);

		Vector3 rayStart = Vector2.zero;

		if (hasHit1 || hasHit2)
		{
			if (hasHit1 && hasHit2)
			{
				// Both rays hit, select closest
				if (hit1.distance < hit2.distance)
				{
					groundHit = hit1;
					rayStart = m_footRayStart1;
				}
				else
				{
					groundHit = hit2;
					rayStart = m_footRayStart2;
				}
			}
			else if (hasHit1)
			{
				groundHit = hit1;
				rayStart = m_footRayStart1;
			}
			else
			{
				groundHit = hit2;
				rayStart = m_footRayStart2;
			}

			m_onGround = true;
			// The root's Rigidbody, if there is one, is taken as moving ground, so the player is
			// carried by it.
			Rigidbody body = groundHit.collider.transform.root.rigidbody;
			groundDist = groundHit.distance;
			groundNormal = groundHit.normal;

			// Get ground velocity
			if (body)
			{
				m_groundVelocity = body.GetPointVelocity(groundHit.point);
			}
			else
			{
				m_groundVelocity = Vector3.zero;
			}

			// Make adjustments
			if (!m_jumping)
			{
				// Snapping runs only while m_jumping is off, so it does not pull a rising jump
				// back onto the ground.
				Debug.DrawRay(startPos + Vector3.up * m_footRayStart1.y, -groundHit.normal * fullRayLen, Color.yellow);
				RaycastHit hit3;
				// Places the pivot on the surface along its normal: a hit 1.0 away from the
				// 0.75-high start on flat ground moves the player down 0.25. If this ray misses,
				// the fallback drops the player straight down, so groundDist 0.9 gives a drop of
				// 0.15.
				if (Physics.Raycast(startPos + Vector3.up * m_footRayStart1.y, -groundHit.normal, out hit3, fullRayLen, MASK_PLAYER_COLLIDE))
				{
					// Normal aligned correction
					startPos -= hit3.normal * (hit3.distance - m_footRayStart1.y);
				}
				else
				{
					// Axis-aligned correction
					startPos -= Vector3.up * (groundDist - rayStart.y);
				}
			}
		}

		// Check wall
		m_onWall = WallRayCast((Vector2)startPos, Vector2.right);
		if (!m_onWall)
		{
			m_onWall = WallRayCast((Vector2)startPos, -Vector2.right);
		}


		// This is measured before the air dampening, so only the surface's own change counts. When
		// the surface speeds up under a moving player, the change comes out of the control
		// velocity so the total stays the same: control x 10 with ground x going from 0 to 4 gives
		// control 6. The clamps keep control from reversing or passing topSpeed, and a player
		// whose control x is exactly 0 takes the full ground change.
		Vector3 groundVelChange = m_groundVelocity - prevGroundVel;

		// Dampening ground velocity when in the air
		if (!m_onGround)
		{
			// Each step removes m_groundVelAirDampening times fixedDeltaTime of it, so momentum
			// from a moving surface fades slowly in the air.
			m_groundVelocity -= m_groundVelocity * m_groundVelAirDampening * Time.fixedDeltaTime;
		}

		// Change control velocity to compensate for ground vel change
		if (m_controlVelocity.x > 0.0f)
		{
			m_controlVelocity -= groundVelChange;
			m_controlVelocity.x = Mathf.Clamp(m_controlVelocity.x, 0, topSpeed);
		}
		else if (m_controlVelocity.x < 0.0f)
		{
			m_controlVelocity -= groundVelChange;
			m_controlVelocity.x = Mathf.Clamp(m_controlVelocity.x, -topSpeed, 0);
		}

		// Update the control velocity
		m_controlVelocity -= controlVelChange;
		UpdateVelocity(m_onGround, m_onWall, groundNormal, ref m_controlVelocity);

		// Full velocity
		m_velocity = m_controlVelocity + m_groundVelocity;

		// Apply velocity to body and correct position
		m_body.velocity = m_velocity;
		// Z is forced to 0 to keep the player on the 2D plane.
		m_transform.position = startPos.WithZ(0.0f);

		m_jumpButtonPressed = false;
	}

	
	//------------------------------------------------------------------------------------------------------
	// WallRayCast
	//		Test for a wall in the given direction and store the wall velocity
	//------------------------------------------------------------------------------------------------------
	private bool WallRayCast(Vector2 position, Vector2 direction)
	{
		Vector2 startPos = position + Vector2.up * 0.01f;
		Debug.DrawRay(startPos, direction * m_wallJumpRayLength, Color.red);
		RaycastHit hit;
		if (Physics.Raycast(startPos, direction, out hit, m_wallJumpRayLength, MASK_PLAYER_COLLIDE))
		{
			m_onWall = true;
			Rigidbody body = hit.collider.transform.root.rigidbody;
			if (body)
			{
				m_wallVelocity = (Vector2)body.GetPointVelocity(hit.point);
			}
			else
			{
				m_wallVelocity = Vector2.zero;
			}

			return true;
		}

		return false;
	}


	//------------------------------------------------------------------------------------------------------
	// On Trigger Enter/ Stay
	//		Unity trigger calls, when the player is in range of the mech
	//------------------------------------------------------------------------------------------------------
	private void OnTriggerEnter(Collider other)
    {
        OnTriggerStay(other);
    }

    private void OnTriggerStay(Collider other)
    {
        Transform otherTransform = other.transform;

        // Check for control trigger
        Control control = otherTransform.GetComponent<Control>();
        if (control != null)
        {
            m_timeSinceControl = 0.0f;
            m_control = control;
        }
        else if (otherTransform.parent != null)
        {
            // Check for mech
            Mech mech = otherTransform.parent.GetComponent<Mech>();
            if (mech != null)
            {
                m_inMech = mech;
                m_inFriendlyMech = (SystemGame.GetMech1() == mech) == (m_setup.m_team == 0);
                m_inHostileMech = !m_inFriendlyMech;
            }
			else
			{
				PlayerWelvavel player = otherTransform.parent.GetComponent<PlayerWelvavel>();
				if (player != null)
				{
					// Check for in friendly mech and enemy trigger, teleport enemy if true
					if (	m_inFriendlyMech 
						&&	player.GetInHostileMech() 
						&&	m_setup.m_team != player.GetTeam()
						)
					{
						player.TeleportPlayer(GetTeam() == 0 ? SystemGame.GetMech2() : SystemGame.GetMech1(), m_teleportEffectEnemyDisappear);
					}
				}
			}
        }     
    }


	//------------------------------------------------------------------------------------------------------
	// OnTriggerExit
	//------------------------------------------------------------------------------------------------------
	private void OnTriggerExit(Collider other)
	{
		Transform otherTransform = other.transform;
		if (otherTransform.parent != null)
		{
			// Reset mech flags, only when leaving a mech's own trigger
			Mech mech = otherTransform.parent.GetComponent<Mech>();
			if (mech != null)
			{
				m_inMech = null;
				m_inFriendlyMech = false;
				m_inHostileMech = false;
			}
		}
	}
	

	//------------------------------------------------------------------------------------------------------
	// UpdateVelocity
	//		Update the velocity
	//------------------------------------------------------------------------------------------------------
	private void UpdateVelocity(bool onGround, bool onWall, Vector3 groundNormal, ref Vector3 velocity)
	{
		velocity.x = Mathf.Clamp(velocity.x, -topSpeed, topSpeed);

		float horizInput = 0.0f;
		if (Singleton<SystemGame>.Instance.HasStarted())
		{
			// Get input
			horizInput = m_data.GetDirectionFlattened();
		
			if (horizInput < 0.1f && horizInput > -0.1f)
			{
				horizInput = 0.0f;
			}
		}

		// Update velocity
		if (	(horizInput < 0.0f) && (velocity.x > -topSpeed)
			||	(horizInput > 0.0f) && (velocity.x < topSpeed))
		{
			// Acceleration is added only while below top speed in the pressed direction; full
			// input at 120 with a 0.02 s step adds 2.4 per step, and any overshoot is clamped at
			// the top of the next call.
			velocity.x = velocity.x + (horizInput * acceleration * Time.fixedDeltaTime);
		}
		else if (velocity.x < -topSpeed)
		{
			velocity.x = -topSpeed;
		}
		else if (velocity.x > topSpeed)
		{
			velocity.x = topSpeed;
		}

		// Decelerate code
		if (horizInput < 0.05 && horizInput > -0.05)
		{
			// With no input, each step removes decelerateDrag times fixedDeltaTime of the speed,
			// capped at all of it; 35 × 0.02 = 0.7 leaves 30%.
			velocity.x -= velocity.x * Mathf.Clamp01(decelerateDrag * Time.fixedDeltaTime);
		}
		if (velocity.x < 0.05 && velocity.x > -0.05)
		{
			velocity.x = 0.0f;
		}

		// Turn-around drag
		if ((horizInput < 0.0f) && (velocity.x > 0.0f) || (horizInput > 0.0f) && (velocity.x < 0.0f))
		{
			velocity.x -= velocity.x * Mathf.Clamp01(turnaroundDrag * Time.fixedDeltaTime);
		}

		// Time in air
		if (onGround)
		{
			m_timeInAir = 0.0f;
		}
		else
		{
			m_timeInAir += Time.fixedDeltaTime;
		}

		// Calculate jump hold multiplier
		if (m_timeInAir < 0.5f)
		{
			// The multiplier is 1 during the first 0.5 s airborne, then shrinks by 7% each step;
			// it scales the glide drag below.
			m_jumpHoldMulti = 1.0f;
		}
		else
		{
			m_jumpHoldMulti *= 0.93f;
		}

		// Time on ground
		if (!onGround)
		{
			m_timeOnGround = -1.0f;
		}
		else
		{
			m_timeOnGround += Time.fixedDeltaTime;
		}

		// Jump
		if (onGround || onWall)
		{
			// A jump starts from ground or wall on a fresh press, or on a held A when a press was
			// queued while airborne.
			if (m_jumpButtonPressed || (m_data.GetButtonA() && m_jumpQueued))
			{
				m_jumpQueued = false;
				m_jumping = true;
				m_jumpTimer = 0.0f;

				// Jump
				m_states.SetState("Jump");

				if (onGround)
				{
					velocity.y = jumpStrength;
				}
				else if (onWall)
				{
					// A wall jump takes the wall's velocity as the carried velocity and adds no
					// sideways push of its own.
					m_groundVelocity = m_wallVelocity;
					velocity.y = jumpStrength;
				}
			}
		}
		else if (m_jumpButtonPressed)
		{
			m_jumpQueued = true;
		}

		if (m_jumping)
		{
			// Only increase this if the player is holding the button
			m_jumpTimer += Time.fixedDeltaTime;
		}

		// Update jump variable
		bool reduceJump = m_jumping;
		// reduceJump remembers whether the jump was active before this check, so the release
		// branch runs only on the step the jump ends. A jump ends after m_jumpMinHoldTime once A
		// is up, or at m_jumpMaxHoldTime regardless; with both at 0.5 it always lasts 0.5 s.
		if (	(m_jumpTimer > m_jumpMinHoldTime && !m_data.GetButtonA())
			||	(m_jumpTimer > m_jumpMaxHoldTime)
			)
		{
			m_jumping = false;
		}

		// Increase jump if holding and not
		if (m_jumping)
		{
			velocity.y += jumpHoldStrength * Time.fixedDeltaTime;
		}
		else if (reduceJump)
		{
			// Reduce jump height if released
			if (velocity.y > 0.0f)
			{
				// Keeps jumpReleaseMultiply of the upward speed, then jumpReleaseForce is
				// subtracted: with the defaults 10 becomes 2, then -3.
				velocity.y *= jumpReleaseMultiply;
			}

			// Apply additional drag
			velocity.y -= jumpReleaseForce;

			// Cancel any queued jump
			m_jumpQueued = false;
		}


		// Gravity drag
		if (m_data.GetButtonA() && m_body.velocity.y < 0.0f && m_jumping)
		{
			// Glide applies only while A is held, the body is falling and the jump is still
			// active; a jumpGlideStrength of 0 disables it.
			m_gravityDrag = jumpGlideStrength * m_jumpHoldMulti;
		}
		else
		{
			m_gravityDrag = 0.0f;
		}

		// Face direction moving in
		if (horizInput != 0.0f)
		{
			if ((horizInput < 0.0f) != m_sprite.isHFlipped)
			{
				m_sprite.HFlip();
			}
		}

		// Apply gravity
		if (!onGround || velocity.y > 0.0f)
		{
			velocity = velocity + (Vector3.down * m_gravity) * Time.fixedDeltaTime;

			// Gravity drag
			velocity.y -= velocity.y * Mathf.Clamp01(m_gravityDrag * Time.fixedDeltaTime);
		}
		else
		{
			// Add some gravity to compensate for bad slopes
			if (velocity.y < 0.0f)
			{
				// On the ground a downward speed is scaled by 1 - normal.y and never made faster:
				// flat ground (normal.y 1) gives 0, and normal.y 0.8 turns -5 into -1.
				velocity.y = Mathf.Max((1.0f - groundNormal.y) * velocity.y, velocity.y);
			}
		}
	}

	
	//------------------------------------------------------------------------------------------------------
	// OnEnterState / OnUpdateState / OnExitState
	//------------------------------------------------------------------------------------------------------
	void OnEnterState(int oldStateId, string oldState)
	{
	}
	void OnExitState(int stateId, string state)
	{
	}
	void OnUpdateState(int stateId, string state)
	{
		switch (state)
		{
			case "Idle":
				// Idle and Run switch on the horizontal control velocity, which UpdateVelocity
				// snaps to exactly 0 when it is tiny.
				if (!Mathf.Approximately(m_controlVelocity.x, 0.0f))
				{
					m_states.QueueState("Run");
				}
				break;
			case "Run":
				if (Mathf.Approximately(m_controlVelocity.x, 0.0f))
				{
					m_states.QueueState("Idle");
				}
				break;
			case "Jump":
				// After 0.1 s in Jump, a grounded player whose jump is over goes to Land, and a
				// downward control velocity goes to Fall.
				if (m_states.GetStateTime() > 0.1f)
				{
					if (m_onGround && !m_jumping)
					{
						m_states.QueueState("Land");
					}
					else if (m_controlVelocity.y < 0.0f)
					{
						m_states.QueueState("Fall");
					}
				}
				break;

			case "Fall":
				if (m_onGround)
				{
					m_states.QueueState("Land");
				}
				break;
		}
	}
}
