/*
 * Moves this object toward a target pose with damped spring motion for position, rotation and,
 * when a FieldOfViewSetter is present, field of view. The target comes from the callback if one is
 * set, otherwise from DesiredTransform according to mode. Update turns capped unscaled time into
 * fixed 1/120 s substeps; each substep saves prev and advances curr. The transform shows a blend
 * of the two by the leftover fraction, and moves made to it by other code between updates are
 * carried into the simulated state.
 */
using UnityEngine;

public class LagToTransform : MonoBehaviour
{

    public Vector3 currPosition { get { return m_currPosition; } }

    public Quaternion RotationOffset = Quaternion.identity;

    [System.NonSerialized]
    public Vector3 m_positionVel = Vector3.zero;
    [System.NonSerialized]
    public Vector3 m_angularVelocity = Vector3.zero;
    public float m_drag = 0.9f;
    public float m_acceleration = 1f;

    public OnTransformUpdatedEvent onTransformChanged;

    public DesiredTransformsCallback callback;
    public Mode mode = Mode.PositionAndRotation;

    [System.NonSerialized]
    public FieldOfViewSetter fieldOfViewSetter;
    public float desiredFieldOfView;
    [System.NonSerialized]
    public float m_fieldOfViewVelocity;

    public Transform DesiredTransform;

    public Transform DesiredLookAt;
    public Vector3 LookAtOffset;
    public float muteRotation;

    Vector3 m_prevPosition = Vector3.zero;
    Vector3 m_currPosition = Vector3.zero;
    /// <summary>
    /// Pose this component last wrote to the transform; any difference found at the next update is
    /// treated as an outside move and carried along.
    /// </summary>
    Vector3 m_lastSetPosition = Vector3.zero;

    Quaternion m_lastSetRotation = Quaternion.identity;

    Quaternion m_prevRotation;
    Quaternion m_currRotation;

    float m_prevFieldOfView;
    float m_currFieldOfView;

    int frame = 0;
    /// <summary>
    /// Whole units are substeps still to run, and the remaining fraction blends prev to curr.
    /// </summary>
    float frameProgress;

    public int setToFinalForNextNFrames = 10;

    // Use this for initialization
    void Start()
    {
        fieldOfViewSetter = GetComponent<FieldOfViewSetter>();
        if (fieldOfViewSetter != null)
        {
            desiredFieldOfView = fieldOfViewSetter.desiredXFieldOfView;
        }
        frameProgress = 0;
        ClearVelocities();
    }

    /// <summary>
    /// Zeroes all velocities and restarts prev, curr and last-set from the present transform and
    /// desiredFieldOfView. Motion then resumes from rest wherever the object already is.
    /// </summary>
    public void ClearVelocities()
    {
        m_positionVel = Vector3.zero;
        m_angularVelocity = Vector3.zero;

        m_fieldOfViewVelocity = 0;

        frameProgress = 0;

        m_prevPosition = transform.position;
        m_prevRotation = transform.rotation;
        m_prevFieldOfView = desiredFieldOfView;

        m_currPosition = m_prevPosition;
        m_currRotation = m_prevRotation;
        m_currFieldOfView = m_prevFieldOfView;

        m_lastSetPosition = m_currPosition;
        m_lastSetRotation = m_currRotation;
    }

    /// <summary>
    /// Rotates every stored position, rotation and velocity about point along with the transform.
    /// The lag then carries on in the turned frame instead of seeing the turn as an outside move.
    /// </summary>
    public void RotateAroundPoint(Quaternion rotation, Vector3 point)
    {
        m_lastSetPosition = Utils.RotateAroundPoint(m_lastSetPosition, rotation, point);
        m_prevPosition = Utils.RotateAroundPoint(m_prevPosition, rotation, point);
        m_currPosition = Utils.RotateAroundPoint(m_currPosition, rotation, point);
        transform.position = Utils.RotateAroundPoint(transform.position, rotation, point);

        m_positionVel = rotation * m_positionVel;

        m_lastSetRotation = rotation * m_lastSetRotation;
        m_currRotation = rotation * m_currRotation;
        m_prevRotation = rotation * m_prevRotation;
        transform.rotation = rotation * transform.rotation;

        m_angularVelocity = rotation * m_angularVelocity;
    }

    /// <summary>
    /// Runs exactly one substep with no time passing and adds one snap, so the transform lands on
    /// the target right away.
    /// </summary>
    public void InstantUpdate()
    {
        frameProgress = 1;
        ++setToFinalForNextNFrames;
        UpdateInternal(0);
    }

    public delegate void DesiredTransformsCallback(LagToTransform lagger, out Vector3 position, out Quaternion rotation, out float fliedOfView, out bool instantThisFrame);

    public delegate void OnTransformUpdatedEvent();

    void Update()
    {
        UpdateInternal(Game.unscaledDeltaTime);
    }

    void UpdateInternal(float timePassed)
    {
        float timeScale = 1.0f / 120;
        // Substeps are 1/120 s and a frame counts at most 1/16 s, which is 7.5 substeps. For
        // example, 1/60 s at gameplay scale 1 adds 2.
        float timeMult = Mathf.Min(timePassed, 1.0f / 16) / timeScale;

        timeMult *= Game.Instance.gameplayTimeScale;

        frameProgress += timeMult;

        {
            // An outside move shifts prev and curr alike, so the smoothing keeps the move instead
            // of pulling the object back.
            Vector3 change = (transform.position - m_lastSetPosition);
            Quaternion rotationChange = Utils.RotationBetween(m_lastSetRotation, transform.rotation);

            m_currPosition += change;
            m_prevPosition += change;

            m_currRotation *= rotationChange;
            m_prevRotation *= rotationChange;
        }

        bool instantThisFrame = false;
        while (frameProgress >= 1f)
        {
            m_prevPosition = m_currPosition;
            m_prevRotation = m_currRotation;
            m_prevFieldOfView = m_currFieldOfView;

            frameProgress -= 1;

            Vector3 desiredPos;
            Quaternion desiredRot = transform.rotation;
            float desiredFOV = desiredFieldOfView;
            if (callback != null)
            {
                callback(this, out desiredPos, out desiredRot, out desiredFOV, out instantThisFrame);
            }
            else
            {
                desiredPos = DesiredTransform.position;
                // PositionOnly, or PositionAndLookAt without DesiredLookAt, aims at identity. A
                // muteRotation of 1 also gives identity before RotationOffset is applied.
                if (mode == Mode.PositionAndRotation)
                    desiredRot = DesiredTransform.rotation;
                else if (mode == Mode.PositionAndLookAt && DesiredLookAt)
                {
                    desiredRot = Quaternion.LookRotation(DesiredLookAt.position + LookAtOffset - DesiredTransform.position, Vector3.up);
                }
                else
                    desiredRot = Quaternion.identity;

                desiredRot = Quaternion.Slerp(desiredRot, Quaternion.identity, muteRotation);
                desiredRot = RotationOffset * desiredRot;
            }
            // Each of the first setToFinalForNextNFrames substeps snaps, as does any substep the
            // callback marks instant.
            if (setToFinalForNextNFrames > 0)
            {
                --setToFinalForNextNFrames;
                instantThisFrame = true;
            }

            // A snap places prev and curr on the target, clears the velocities and drops the
            // leftover progress, which ends this update's substeps.
            if (instantThisFrame)
            {
                m_prevPosition = m_currPosition = desiredPos;
                m_prevRotation = m_currRotation = desiredRot;
                m_prevFieldOfView = m_currFieldOfView = desiredFOV;
                m_positionVel = Vector3.zero;
                m_angularVelocity = Vector3.zero;
                m_fieldOfViewVelocity = 0;
                frameProgress = 0;
                break;
            }
            else
            {
                Vector3 posDerive = (desiredPos - m_currPosition);
                // Each substep the velocity gains gap * acceleration/240 and keeps sqrt(m_drag) of
                // itself. With the defaults, a gap of 1 adds about 0.0042 and 0.949 of the
                // velocity is kept.
                m_positionVel += posDerive * timeScale * (m_acceleration / 2);
                m_positionVel *= Mathf.Pow(m_drag, 0.5f);
                m_currPosition += m_positionVel;

                m_angularVelocity += Utils.TorqueVectorFromToRotation(m_currRotation, desiredRot) * timeScale * (m_acceleration / 2);
                m_angularVelocity *= Mathf.Pow(m_drag, 0.5f);

                float angularVelocityMagnitude = m_angularVelocity.magnitude;
                // Angular velocity holds degrees per substep along its direction and is applied in
                // local space. A zero value is skipped so the code never divides by zero.
                if (angularVelocityMagnitude > 0)
                    m_currRotation = m_currRotation * Quaternion.AngleAxis(angularVelocityMagnitude, m_angularVelocity / angularVelocityMagnitude);

                float derive = desiredFOV - m_currFieldOfView;
                m_fieldOfViewVelocity += derive * timeScale * (m_acceleration / 2f);
                m_fieldOfViewVelocity *= Mathf.Pow(m_drag, 0.5f);
                m_currFieldOfView += m_fieldOfViewVelocity;
            }
        }
        // Blending by the leftover fraction keeps motion smooth between substeps at any frame
        // rate.
        transform.position = Vector3.Lerp(m_prevPosition, m_currPosition, frameProgress);
        transform.rotation = Quaternion.Slerp(m_prevRotation, m_currRotation, frameProgress);

        m_lastSetPosition = transform.position;
        m_lastSetRotation = transform.rotation;

        if (fieldOfViewSetter != null)
        {
            fieldOfViewSetter.desiredXFieldOfView = Mathf.Lerp(m_prevFieldOfView, m_currFieldOfView, frameProgress);
            fieldOfViewSetter.UpdateFeildOfView();
        }

        if (onTransformChanged != null)
            onTransformChanged();
    }

    public enum Mode
    {
        PositionAndRotation,
        PositionOnly,
        PositionAndLookAt,
    }
}
