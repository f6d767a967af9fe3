/*
 * Drives a multiplier wheel with eight 45-degree slots. Slots 0, 2, 4 and 6 show 2x, slots 1, 3
 * and 5 show 3x, and slot 7 shows 4x. SpinWheelSequence is a coroutine: it accelerates, spins a
 * random number of full turns, cruises to a point a few slots before the target, then eases onto
 * the target with a curve. Every rotation change goes through UpdateRotation, which also fires a
 * tick trigger each time the pointer crosses into a new slot band. The static last slot is shared
 * by all instances, so a newly started wheel shows the previous result.
 */
using System.Collections;
using UnityEngine;
using Clicker.Core;

public class IVIWheelAnimationController : MonoBehaviour
{
    [SerializeField]
    private Transform m_wheel;

    [SerializeField]
    private int m_minRotations = 2;

    [SerializeField]
    private int m_maxRotations = 4;

    [SerializeField]
    private AnimationCurve m_slowdownCurve;

    [SerializeField]
    private float m_slowdownTime;

    [SerializeField]
    private float m_accelerationTime = 1;

    [SerializeField]
    private float m_maxSpeed = 100f;

    [SerializeField]
    private float m_slowDownSegments = 2f;

    /// <summary>
    /// -1 means no slot has been chosen yet. Start fills it in from the current bonus, and each
    /// spin overwrites it.
    /// </summary>
    private static int s_lastSlot = -1;

    private const int TOTAL_SLOTS = 8;
    private const float SLOT_DEGREES = 45f;

    private Animator m_wheelAnimator;
    private float m_rotation;
    private Quaternion m_quaternion = Quaternion.identity;
    private Vector3 m_rotationEuler = Vector3.zero;
    private int m_completedRevolutions;

    private int m_currentTickerFocus = 0;
    private bool m_updateTicker;

    private readonly int[] m_2xMultiplierSlots = new int[] { 0, 2, 4, 6 };
    private readonly int[] m_3xMultiplierSlots = new int[] { 1, 3, 5 };
    private readonly int m_4xMultiplierSlot = 7;

    private void Start()
    {
        m_wheelAnimator = GetComponent<Animator>();

        // No spin has happened this game!
        if (s_lastSlot == -1)
        {
            // Other multiplier values make GetSlot return 0, which is a 2x slot.
            s_lastSlot =  GetSlot(ManagerCollection.Get<SuperChargerManager>().MultiplierBonus);
        }

        m_quaternion = m_wheel.localRotation;

        m_rotationEuler = m_quaternion.eulerAngles;
        m_rotation = m_rotationEuler.z;
        
        // Display last show spin result.
        m_rotation = CalculateSpinEndRotation(s_lastSlot) - 360.0f;

        UpdateRotation();
    }

    private float CalculateSpinEndRotation(int targetSlot)
    {
        // For example, slot 5 gives 225 degrees and slot 7 gives 315 degrees.
        float ENDROTATION = (SLOT_DEGREES * targetSlot);

        return ENDROTATION;
    }

    [ContextMenu("Spin2")]
    private void Spin2()
    {
        StartCoroutine(SpinWheelSequence(2));
    }

    [ContextMenu("Spin3")]
    private void Spin3()
    {
        StartCoroutine(SpinWheelSequence(3));
    }

    [ContextMenu("Spin4")]
    private void Spin4()
    {
        StartCoroutine(SpinWheelSequence(4));
    }

    private int GetSlot(int multiplier)
    {
        int result = 0;
        switch (multiplier)
        {
            case 2:
                // Random.Range with int arguments excludes the upper bound, so any of the four 2x
                // slots can be picked.
                result = m_2xMultiplierSlots[UnityEngine.Random.Range(0, m_2xMultiplierSlots.Length)];
            break;
            case 3:
                result = m_3xMultiplierSlots[UnityEngine.Random.Range(0, m_3xMultiplierSlots.Length)];
            break;
            case 4:
                result = m_4xMultiplierSlot;
            break;
        }
        return result;
    }

    public IEnumerator SpinWheelSequence (int targetMultiplier)
    {
        ClearGlows();

        // We want this to blend out on return.
        m_wheelAnimator.ResetTrigger("SpinWheel");
        m_wheelAnimator.ResetTrigger("StopWheel");

        int endSlot = GetSlot(targetMultiplier);
        s_lastSlot = endSlot;

        float endRotation = CalculateSpinEndRotation(endSlot); 

        // The int overload excludes its upper bound, so with min 2 and max 4 this gives 3, 4 or 5
        // revolutions.
        int desiredRotations = UnityEngine.Random.Range(m_minRotations, m_maxRotations+1) + 1;
        m_completedRevolutions = 0;
        
        // Resetting the focus to 0 means the first frame can tick at once if the wheel starts
        // outside band 0.
        m_currentTickerFocus = 0;
        m_updateTicker = true;

        float currentSpeed = 0f;

        float elapsed = 0;
        bool accelerating = true;

        m_wheelAnimator.SetTrigger("SpinWheel");

        while (m_completedRevolutions < desiredRotations)
        {
            elapsed += Time.deltaTime;
            if (accelerating)
            {
                if (elapsed >= m_accelerationTime)
                {
                    currentSpeed = m_maxSpeed;
                    accelerating = false;
                }
                else
                {
                    // Speed rises linearly from 0 to the maximum over the acceleration time. After
                    // that it stays constant until the slowdown phase.
                    currentSpeed = Mathf.Lerp(0, m_maxSpeed, elapsed / m_accelerationTime);
                }
            }
            
            // With clamping on, each pass over 360 degrees counts one revolution and wraps the
            // angle back into [0, 360).
            IncreaseRotation(currentSpeed * Time.deltaTime, true);
            yield return 0;
        }

        // After the counted turns the angle lies in [0, 360). Moving it to [-360, 0) lets the
        // cruise phase below keep increasing without wrapping, up to a target of at least 360.
        m_rotation -= 360.0f;
        
        while (endRotation < 360.0f) {
            // The target is raised to 360 or more. For example, slot 5's 225 becomes 585, and slot
            // 0's 0 becomes 360.
            endRotation += 360.0f;
        }

        // With two slowdown segments, a 585 target starts easing at 495. A 360 target starts
        // easing at 270.
        float slowDownStart = endRotation - SLOT_DEGREES * m_slowDownSegments;
        if (slowDownStart <= 0.01f)
        {
            slowDownStart += 360.0f;
        }

        while (m_rotation < slowDownStart)
        {
            // Clamping is off here, so the angle grows past 360 instead of wrapping. No more
            // revolutions are counted.
            IncreaseRotation(currentSpeed * Time.deltaTime, false);
            yield return 0;
        }

        float startValue = m_rotation;
        elapsed = 0;

        while (elapsed < m_slowdownTime)
        {
            elapsed += Time.deltaTime;
            
            float percentage = (elapsed / m_slowdownTime);
            float value = m_slowdownCurve.Evaluate(percentage);
            
            // The curve output scales the remaining distance. A curve that ends at 1 lands exactly
            // on the target.
            m_rotation = startValue + ((endRotation - startValue) * value);
            
            // Ticking stops once the wheel is within half a slot (22.5 degrees) of the target.
            if (m_rotation > (endRotation - (SLOT_DEGREES / 2.0f)))
            {
                m_updateTicker = false;
            }

            UpdateRotation();
            
            yield return 0;
        }
        
        m_wheelAnimator.SetTrigger("StopWheel");

        // Only one glow is switched on, chosen by the requested multiplier. ClearGlows at the
        // start of the next spin switches it off again.
        switch(targetMultiplier)
        {
            case 2:
                m_wheelAnimator.SetBool("Glow2x", true);
            break;
            case 3:
                m_wheelAnimator.SetBool("Glow3x", true);
            break;
            case 4:
                m_wheelAnimator.SetBool("Glow4x", true);
            break;
        }
    }

    private void IncreaseRotation (float rotation, bool doClamp)
    {
        m_rotation += rotation;

        if (doClamp && m_rotation >= 360.0f)
        {
            m_completedRevolutions++;
            m_rotation -= 360.0f;
        }

        UpdateRotation();
    }

    private void UpdateRotation ()
    {
        m_rotationEuler.z = m_rotation;
        m_quaternion.eulerAngles = m_rotationEuler;
        m_wheel.localRotation = m_quaternion;

        if (m_updateTicker)
        {
            int prevTicker = m_currentTickerFocus;
            // The band index changes each time the angle crosses a 45-degree step shifted by the
            // offset. For example, 29 gives floor(44.75/45) = 0 and 30 gives floor(45.75/45) = 1,
            // so moving from 29 to 30 fires one tick.
            m_currentTickerFocus = Mathf.FloorToInt((m_rotation + 15.75f) / SLOT_DEGREES);

            if (m_currentTickerFocus != prevTicker)
            {
                m_wheelAnimator.SetTrigger("Tick");
            }
        }
    }

    public void ClearGlows()
    {
        m_wheelAnimator.SetBool("Glow2x", false);
        m_wheelAnimator.SetBool("Glow3x", false);
        m_wheelAnimator.SetBool("Glow4x", false);
    }
}
