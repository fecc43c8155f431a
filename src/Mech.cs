/*
 * Drives a wheeled physics vehicle each fixed step from the switch states of the Control
 * components under it. FixedUpdate turns those switches into wheel, thruster and arm inputs. It
 * then applies wheel torque and brakes, thrust as an acceleration on the body, and a magnet pull
 * or a throw impulse on the ball rigidbody. After that it moves the wheel visuals, feet, body
 * height and the detached hanging-arm bodies to match. Jet sounds start and stop only when the
 * thruster switch changes state. Ball possession timers advance here, but only OnBallGained and
 * OnBallLost change the possession flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class Mech : MonoBehaviour
{
	public float m_wheelBrakeTorque = 500.0f;
	public float m_bodyHeightSpeed = 0.2f;
	public float m_bodyHeightRatioStart = 0.1f;
	public float m_thrusterTopSpeed = 0.5f;
	public float m_thrusterAcceleration = 0.03f;
	public float m_thrusterDeceleration = 0.03f;
	public float m_thrusterForceMultiplier = 50.0f;
	/// <summary>
	/// Added to the power-curve input on every fixed step while the thruster is on, whatever the
	/// step length.
	/// </summary>
	public float m_thrusterForceCurveSpeed = 0.001f;
	public float m_armTopSpeed = 0.5f;
	public float m_armAcceleration = 0.03f;
	public float m_armDeceleration = 0.03f;
	public float m_moveAmount;
	public float m_moveTime;

	private Rigidbody m_body;
	private float m_time;
	private float m_wheelSpeedDampening;

	/// <summary>
	/// Seconds with no players inside before FixedUpdate starts forcing switches off and lowering
	/// the body.
	/// </summary>
	public float m_noPlayersShutdownTime = 10.0f;

	public Vector3 m_centerOfMass;
    public AnimationCurve m_wheelTorqueCurve;
    public AnimationCurve m_bodyHeightCurve;
    public AnimationCurve m_thrustPowerCurve;
	public AnimationCurve m_thrustHeightCurve;
	public AnimationCurve m_thrustSpeedCurve;
    public AnimationCurve m_thrustSpeedVertCurve;
    public float m_magnetForce;
	public float m_magnetThrowImpulse;
    public AnimationCurve m_magnetAngleMult;
	public AnimationCurve m_magnetDistanceMult;

    public List<WheelCollider> m_wheels;
    public List<Transform> m_wheelVisuals;

	public Transform m_thrusterObject;
	public Transform m_armObject;
	public Transform m_handObject;
	
	public GameObject m_jetEffects;
	
	public Rigidbody m_legFootRight;
	public Rigidbody m_legFootLeft;
	public Rigidbody m_magnetHangingArmObject;
	public Rigidbody m_thrusterHangingArmObject;
	
	public Transform m_teleporter;

	public AnimationCurve m_magnetAngleOffsetY;
	
	[SerializeField]
	AudioCue m_soundJetStart;
	[SerializeField]
	AudioCue m_soundJetLoop;
	[SerializeField]
	AudioCue m_soundJetEnd;

	AudioSource m_soundSourceJetLoop;

	List<Control> m_controls;

	float m_bodyHeightRatio;
    Quaternion m_wheelRotSlowLeft = Quaternion.identity;
    Quaternion m_wheelRotSlowRight = Quaternion.identity;
	Transform m_wheelsObject;

	/// <summary>
	/// Change in degrees added to the thruster's z angle on each step; it grows under left or right
	/// input and decays otherwise.
	/// </summary>
	float m_thrusterRotationAmmount = 0.0f;
	bool m_thrusterIsOn = false;
	float m_thrusterPowerStage = 0.0f;
	float m_thrusterPower = 0.0f;

	/// <summary>
	/// The arm's matching value; unlike the thruster's, it is multiplied by the step time when
	/// applied, so it acts as degrees per second.
	/// </summary>
	float m_armRotationAmmount = 0.0f;

    /// <summary>
    /// True while the weapon switch was on during the previous step; the first step with the switch
    /// off throws the ball.
    /// </summary>
    bool m_wasMagnetOn = false;

    Rigidbody m_ball;

	/// <summary>
	/// The teleporter position is returned without its z component.
	/// </summary>
	public Vector2 GetTeleportPos()
	{
		return m_teleporter.position;
	}

    public bool GetMagnetOn()
    {
        return m_wasMagnetOn;
    }

	float m_noPlayersInsideTimer;

    bool m_hasBall = false;
    float m_timeSinceBallGained = 0.0f;
    float m_timeSinceBallLost = 0.0f;

    public float GetTimeSinceBallGained()
    {
        return m_timeSinceBallGained;
    }

    public float GetTimeSinceBallLost()
    {
        return m_timeSinceBallLost;
    }
    
    // Use this for initialization
	void Start ()
	{
		m_body = GetComponent<Rigidbody>();
		m_wheelsObject = transform.FindChild("Wheels");
		m_bodyHeightRatio = m_bodyHeightRatioStart;
		// Replaces the computed centre of mass with the configured local offset.
		m_body.centerOfMass = m_centerOfMass;
		
		// The ball is looked up once, by object name.
		GameObject ball = GameObject.Find("Ball");
        if (ball)
        {
			m_ball = ball.rigidbody;
        }
		
		// Once unparented, these bodies no longer follow the hierarchy; the end of FixedUpdate
		// places them in world space with MovePosition and MoveRotation.
		if(m_magnetHangingArmObject != null)
			m_magnetHangingArmObject.transform.parent = null;
		
		if(m_thrusterHangingArmObject != null)
			m_thrusterHangingArmObject.transform.parent = null;
	}
	
	/// <summary>
	/// Counts active players whose PlayerWelvavel reports this machine; assumes every active player
	/// object carries a PlayerWelvavel component.
	/// </summary>
	int GetNumPlayersInMech ()
	{
		int count = 0;
		for(int i = 0; i < SystemPlayers.GetPlayers().Count; i ++)
        {
            PlayerData player = SystemPlayers.GetPlayers()[i];
        	if(player.GetActive() && player.GetGameObject() != null)
            {
				PlayerWelvavel welvavelScript = player.GetGameObject().GetComponent<PlayerWelvavel>();
				if(welvavelScript.GetInMech() == this)
				{
					count ++ ;
				}
			}
		}
		return count;
	}

    public void OnGameComplete()
    {
        if (m_soundJetLoop != null && m_soundSourceJetLoop != null)
        {
            // Fades the jet loop over 0.2 seconds and clears the handle, so the thruster-off
            // branch in FixedUpdate does not stop it again.
            SystemAudio.StopFade(m_soundSourceJetLoop, 0.2f);
            m_soundSourceJetLoop = null;
        }
    }
	
	void FixedUpdate () 
	{
		m_time += Time.fixedDeltaTime;

        // We want to track how long we've been gaining and losing the ball
        if (m_hasBall == true) m_timeSinceBallGained += Time.fixedDeltaTime;
        else m_timeSinceBallLost += Time.fixedDeltaTime;

        float wheelForce = 0.0f;
        float thrusterDir = 0.0f;
		float armDir = 0.0f;
		// The previous step's thruster state is kept so sounds play only on off-to-on and
		// on-to-off changes; the flag is then rebuilt from the switches.
		bool wasThrusterOn = m_thrusterIsOn;
		m_thrusterIsOn = false;
		if(GetNumPlayersInMech() > 0)
		{
			m_noPlayersInsideTimer = 0.0f;
		}
		else
		{
			m_noPlayersInsideTimer += Time.fixedDeltaTime;
		}
		// Controls are fetched again on each step, so switches added or removed under the mech
		// take effect at once.
		foreach(Control control in gameObject.GetComponentsInChildren<Control>())
        {
			// Once the idle timer reaches the limit, every switch except BodyDown is turned off,
			// and BodyDown is turned on while the body is not fully lowered; the BodyDown case
			// below turns it off again at zero height.
			if(m_noPlayersInsideTimer >= m_noPlayersShutdownTime) 
			{
				if(control.GetOn() && control.m_type != Control.eType.BodyDown)
				{
					control.ToggleSwitch();
				}
				else if(!control.GetOn() && control.m_type == Control.eType.BodyDown && m_bodyHeightRatio > 0.0f)
				{
					control.ToggleSwitch();
				}
			}
            if (control.GetOn())
            {
                switch (control.m_type)
                {
                    // Opposite switches cancel out: with both wheel switches on, wheelForce is 0
                    // and the wheels brake.
                    case Control.eType.WheelsLeft:
                        wheelForce -= 1.0f;
                        break;
                    case Control.eType.WheelsRight:
                        wheelForce += 1.0f;
                        break;
                    case Control.eType.BodyUp:
                        // At full height the switch turns itself off, but this step still adds and
                        // then clamps, so the ratio stays at 1.
                        if (m_bodyHeightRatio >= 1.0f) control.ToggleSwitch();
				        m_bodyHeightRatio += m_bodyHeightSpeed * Time.fixedDeltaTime;
						m_bodyHeightRatio = Mathf.Clamp01(m_bodyHeightRatio);
                        break;
                    case Control.eType.BodyDown:
                        if (m_bodyHeightRatio <= 0.0f) control.ToggleSwitch();
				        m_bodyHeightRatio -= m_bodyHeightSpeed * Time.fixedDeltaTime;
						m_bodyHeightRatio = Mathf.Clamp01(m_bodyHeightRatio);
                        break;
                    case Control.eType.ThrusterLeft:
                        thrusterDir -= 1.0f;
                        break;
                    case Control.eType.ThrusterRight:
                        thrusterDir += 1.0f;
                        break;
                    case Control.eType.ThrusterOn:
						m_thrusterIsOn = true;
						if(wasThrusterOn == false)
						{
							if(m_soundJetStart != null)
							{
								SystemAudio.Play(m_soundJetStart);
							}
							if(m_soundJetLoop != null)
							{
								m_soundSourceJetLoop = SystemAudio.Play(m_soundJetLoop);
							}
						}
                        break;
                    case Control.eType.WeaponLeft:
                        armDir -= 1.0f;
                        break;
                    case Control.eType.WeaponRight:
                        armDir += 1.0f;
                        break;

                    case Control.eType.WeaponOn:
				        m_wasMagnetOn = true;

				        float magnetForce = m_magnetForce;
				        // The angle is measured in the XY plane, between the hand-to-ball vector
				        // and the arm's right axis; curves of this angle and of the distance scale
				        // the magnet force.
				        float toBallAngle = Vector2.Angle(m_ball.position - m_handObject.transform.position, m_armObject.rotation*Vector3.right);
				        magnetForce *= m_magnetAngleMult.Evaluate(toBallAngle);
				        magnetForce *= m_magnetDistanceMult.Evaluate(((Vector2)(m_ball.position - m_handObject.position)).magnitude);
						Vector3 magnetForceVec = (m_ball.position - m_handObject.position).normalized*magnetForce;

                        // The force is negated so the ball is pulled toward the hand.
                        m_ball.AddForce(-magnetForceVec);
                        break;

					case Control.eType.ShieldLeft:
						break;
					case Control.eType.ShieldRight:
						break;
					case Control.eType.ShieldOn:
						break;
                }
			}
			else
			{
                switch(control.m_type)
                {
                    case Control.eType.WeaponOn:
                        // Only the first step after release throws, because m_wasMagnetOn is
                        // cleared below; later steps with the switch off do nothing.
                        if (m_wasMagnetOn)
                        {
					        m_wasMagnetOn = true;

					        float magnetForce = m_magnetThrowImpulse;
					        float toBallAngle = Vector2.Angle(m_ball.position - m_handObject.transform.position, m_armObject.rotation*Vector3.right);
					        magnetForce *= m_magnetAngleMult.Evaluate(toBallAngle);
					        magnetForce *= m_magnetDistanceMult.Evaluate(((Vector2)(m_ball.position - m_handObject.position)).magnitude);
							Vector3 magnetForceVec = (m_ball.position - m_handObject.position).normalized*magnetForce;

                            // Uses the same direction and curve scaling as the pull, but with a
                            // positive sign and as an impulse, pushing the ball away from the hand
                            // in a single step.
                            m_ball.AddForce(magnetForceVec, ForceMode.Impulse);

                            // The shooting comment is queued only if possession has lasted more
                            // than one second.
                            if (m_timeSinceBallGained > 1.0f)
                            {
                                Singleton<SystemCommentator>.Get.AddCommentToQueue(Comment.eCommentType.CTShooting, Comment.eCommentTeamFocus.CTFBoth);
                            }
                        }
                        m_wasMagnetOn = false;
						break;
					case Control.eType.ThrusterOn:
						if(wasThrusterOn == true)
						{
							if(m_soundJetEnd != null)
							{
								SystemAudio.Play(m_soundJetEnd);
							}
							if(m_soundSourceJetLoop != null)
							{
								SystemAudio.StopFade(m_soundSourceJetLoop, 0.2f);
								m_soundSourceJetLoop = null;
							}
						}
						break;
					default:
						break;
				}
            }
        }
		
		// The direction is read before the thruster is rotated later in this step, so the thrust
		// uses the previous step's orientation.
		Vector3 thrusterDirection = m_thrusterObject.rotation*Vector3.right;
		if(m_thrusterIsOn)
		{
			RaycastHit hit;
			// The ray starts 9 units above the mech at z 0 and points opposite the thrust; if no
			// ground is hit within 1000 units, dist stays 10000 for the height curve.
			Vector3 r = transform.position + Vector3.up*9.0f;
			r.z = 0.0f;
			float dist = 10000.0f;
			int mask = 1 << LayerMask.NameToLayer ("Ground");
			if (Physics.Raycast(r, -thrusterDirection, out hit, 1000.0f, mask)) 
			{
				dist = hit.distance;
			}
			// The stage grows by a fixed amount on each step, so power ramps along
			// m_thrustPowerCurve while the switch stays on.
			m_thrusterPowerStage += m_thrusterForceCurveSpeed;
			m_thrusterPower = m_thrustPowerCurve.Evaluate(m_thrusterPowerStage)*m_thrustHeightCurve.Evaluate(dist);
			m_jetEffects.SetActive(true);
		}
		else
		{
			m_thrusterPowerStage = 0.0f;
			// After release, power falls by a tenth on each step, e.g. 1.0, 0.9, 0.81; the brakes
			// stay reduced until it drops to 0.5 or less.
			m_thrusterPower *= 0.9f;
			m_jetEffects.SetActive(false);
		}

		//Thruster
		if(thrusterDir < 0.0f)
		{
			// The limit is checked before adding, so the value can pass the top speed by one
			// acceleration step.
			if(m_thrusterRotationAmmount < m_thrusterTopSpeed)
			{
				m_thrusterRotationAmmount += m_thrusterAcceleration*Time.fixedDeltaTime;
			}
		}
		else if(thrusterDir > 0.0f)
		{
			if(m_thrusterRotationAmmount > -m_thrusterTopSpeed)
			{
				m_thrusterRotationAmmount -= m_thrusterAcceleration*Time.fixedDeltaTime;
			}
		}
		else
		{
			// With no input, the rotation shrinks in proportion to itself and eases toward zero.
			m_thrusterRotationAmmount -= m_thrusterRotationAmmount*m_thrusterDeceleration*Time.fixedDeltaTime;
		}

		//Arm

		if(armDir < 0.0f)
		{
			if(m_armRotationAmmount < m_armTopSpeed)
			{
				m_armRotationAmmount += m_armAcceleration*Time.fixedDeltaTime;
			}
		}
		else if(armDir > 0.0f)
		{
			if(m_armRotationAmmount > -m_armTopSpeed)
			{
				m_armRotationAmmount -= m_armAcceleration*Time.fixedDeltaTime;
			}
		}
		else
		{
			m_armRotationAmmount -= m_armRotationAmmount*m_armDeceleration*Time.fixedDeltaTime;
		}

		//Wheels
        if (wheelForce != 0.0f)
        {
            foreach (WheelCollider wheel in m_wheels)
            {
		        // The curve receives the wheel's surface speed, signed by the input direction. For
		        // example, rpm 60 and radius 0.5 give 1*2π*0.5 ≈ 3.14 units per second, which is
		        // positive when the wheel already turns the requested way.
		        wheel.motorTorque = wheelForce*m_wheelTorqueCurve.Evaluate(wheelForce*(((wheel.rpm/60.0f)*2.0f*Mathf.PI*wheel.radius)));
		        wheel.brakeTorque = 0.0f;
            }
        }
        else
        {
            foreach (WheelCollider wheel in m_wheels)
            {
                wheel.motorTorque = 0.0f;
				// Above 0.5 thruster power, the brakes drop to a near-zero torque so thrust can
				// push the mech along the ground.
				if(m_thrusterPower <= 0.5f)
                {
					wheel.brakeTorque = m_wheelBrakeTorque;
				}
				else
                {
					wheel.brakeTorque = 0.3f;
				}
		    }
        }

        for (int i = 0; i < m_wheels.Count && i < m_wheelVisuals.Count; i++)
        {
            WheelCollider wheel = m_wheels[i];
            Transform wheelTransform = wheel.transform;
            Transform visual = m_wheelVisuals[i];

			Vector3 down = wheelTransform.rotation*Vector3.down;
			RaycastHit hit;
			int mask = 1 << LayerMask.NameToLayer ("Ground");
			// The ray reaches the bottom of the fully extended tyre; subtracting the radius puts
			// the visual centre one radius above the hit point, or at full suspension travel when
			// nothing is hit.
			float dist = wheel.suspensionDistance + wheel.radius;
			if (Physics.Raycast(wheelTransform.position, down, out hit, dist, mask)) 
			{
				dist = hit.distance;
			}
			dist -= wheel.radius;
            visual.position = wheelTransform.position + down*dist;
			visual.RotateAround(Vector3.back, wheel.rpm * Time.fixedDeltaTime / 6);
        }

		// The wheel assembly moves down as the curve value rises, which raises the body relative
		// to the wheels.
		m_wheelsObject.localPosition = new Vector3(m_wheelsObject.localPosition.x, -m_bodyHeightCurve.Evaluate(m_bodyHeightRatio), m_wheelsObject.localPosition.z);

		Transform thrusterTransform = m_thrusterObject.transform;
		thrusterTransform.eulerAngles = new Vector3(thrusterTransform.eulerAngles.x, thrusterTransform.eulerAngles.y, thrusterTransform.eulerAngles.z + m_thrusterRotationAmmount);
		
		Vector3 thrustVector = thrusterDirection*m_thrusterPower*m_thrusterForceMultiplier;
		
		// Each axis of the thrust is scaled by a curve of the body's velocity along the thrust
		// direction on that axis, so thrust can fade as speed builds.
		float xForwards = m_body.velocity.x*thrusterDirection.x;
		thrustVector.x *= m_thrustSpeedCurve.Evaluate(xForwards);
		
		float yForwards = m_body.velocity.y*thrusterDirection.y;
		thrustVector.y *= m_thrustSpeedVertCurve.Evaluate(yForwards);
		
		if(m_legFootLeft)
		{
			// The feet track wheel visuals 0 and 1 at the positions set in the loop above, so
			// either foot needs at least two wheels and two visuals.
			m_legFootLeft.transform.RotateAround(Vector3.back, m_wheels[0].rpm * Time.fixedDeltaTime / 6);
			m_legFootLeft.transform.position = new Vector3(m_wheelVisuals[0].position.x, m_wheelVisuals[0].position.y, m_legFootLeft.transform.position.z);
		}
		
		if(m_legFootRight)
		{
			m_legFootRight.transform.RotateAround(Vector3.back, m_wheels[1].rpm * Time.fixedDeltaTime / 6);
			m_legFootRight.transform.position = new Vector3(m_wheelVisuals[1].position.x, m_wheelVisuals[1].position.y, m_legFootRight.transform.position.z);
		}
		
		// Acceleration mode ignores the body's mass.
		m_body.AddForce(thrustVector, ForceMode.Acceleration);

		Transform armTransform = m_armObject.transform;

		Vector3 armPos = armTransform.localPosition;
		// The arm's local height follows a curve of its own z angle, wrapped into the 0 to 360
		// degree range.
		armPos.y = m_magnetAngleOffsetY.Evaluate(Mathf.Repeat(armTransform.localEulerAngles.z, 360.0f));
		armTransform.localPosition = armPos;
		armTransform.eulerAngles = new Vector3(armTransform.eulerAngles.x, armTransform.eulerAngles.y, armTransform.eulerAngles.z + m_armRotationAmmount*Time.fixedDeltaTime);

		if(m_magnetHangingArmObject != null)
		{
			// The detached bodies are moved through the physics engine to the arm and thruster
			// poses set earlier in this step.
			m_magnetHangingArmObject.MoveRotation(armTransform.rotation);
			m_magnetHangingArmObject.MovePosition(armTransform.position);
		}
		
		if(m_thrusterHangingArmObject != null)
		{
			m_thrusterHangingArmObject.MoveRotation(thrusterTransform.rotation);
			m_thrusterHangingArmObject.MovePosition(thrusterTransform.position);
		}
	}

    public void OnBallGained()
    {
        // Restarts the time-since-lost count; the gained count was zeroed by the last OnBallLost
        // and keeps growing from there.
        m_hasBall = true;
        m_timeSinceBallLost = 0.0f;
    }

    public void OnBallLost()
    {
        m_hasBall = false;
        m_timeSinceBallGained = 0.0f;
    }
}
