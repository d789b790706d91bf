/*
 * Places a particle effect object each frame relative to transformInfo.parentObject, and leaves it
 * untouched while no parent is set. The position starts as a parent-space point plus an optional
 * curve-weighted offset, converted to world space. Chosen axes are then locked to the first
 * computed position or overridden with raw transformInfo values. The rotation is the parent's
 * rotation with chosen Euler axes taken from lockRotation. It is combined with a camera- or
 * target-facing look rotation and with the custom rotation passed through ProcessRotationVelocity.
 * With autoScale and a target, the renderer's lengthScale follows the distance to that target.
 */
using UnityEngine;

[ExecuteInEditMode]
[System.Serializable]
public class FXParticleTransform : FXTransform
{
    private ParticleSystemRenderer pr;
    public override void TransformUpdate()
    {

        Quaternion pRotation = Quaternion.identity;
        //Local-To-World Position calculation
        if (transformInfo.parentObject)
        {
            // Camera-facing effects keep pRotation at identity, so the parent's rotation does not
            // tilt them.
            if (transformInfo.targetEnum != TransformTarget.CAMERAFACING)
            {
                pRotation = transformInfo.parentObject.transform.rotation;
            }
            Vector3 p = transformInfo.position;

            if (transformInfo.use_position_multiplier)
            {
                // For example, an offset of (0,1,0) with a curve value of 0.5 at normalizedTime
                // gives p = position + (0,0.5,0).
                p += transformInfo.position_offset * transformInfo.position_multiplier.Evaluate(normalizedTime);
            }
            transform.position = transformInfo.parentObject.transform.TransformPoint(p);

            // initialPosition is taken only on the first frame that has a parent, so the lock
            // flags below keep those axes fixed at that first world position.
            if (!hasInitialized)
            {
                initialPosition = transform.position;
            }
            hasInitialized = true;
        }
        else
        {
            return;
        }
        //Read position
        Vector3 newPos = transform.position;

        //Lock world-space position axis
        if (transformInfo.lockXPosition)
        {
            // Locks keep the world position from the first frame; the world overrides further down
            // are applied later and win over them.
            newPos.x = initialPosition.x;
        }

        if (transformInfo.lockYPosition)
        {
            newPos.y = initialPosition.y;
        }

        if (transformInfo.lockZPosition)
        {
            newPos.z = initialPosition.z;
        }

        //Read Parent rotation
        Quaternion pdelta = pRotation;

        //Parent Axis Rotation offset
        Vector3 newEulerRotation = pdelta.eulerAngles;
        if (transformInfo.lockXRotation)
        {
            newEulerRotation.x = lockRotation.eulerAngles.x;
        }
       
        if (transformInfo.lockYRotation)
        {
            newEulerRotation.y = lockRotation.eulerAngles.y;
        }
        if (transformInfo.lockZRotation)
        {
            newEulerRotation.z = lockRotation.eulerAngles.z;
        }

        // Rebuilt from Euler angles so the locked axes replace the parent's angles on those axes
        // alone.
        pRotation = Quaternion.Euler(newEulerRotation);

        //Lock world-space position axis by overriding it
        if (transformInfo.worldXPosition)
        {
            // Uses the raw transformInfo.position value as a world coordinate, not the
            // parent-space value used above.
            newPos.x = transformInfo.position.x;
        }

        if (transformInfo.worldYPosition)
        {
            newPos.y = transformInfo.position.y;
        }

        if (transformInfo.worldZPosition)
        {
            newPos.z = transformInfo.position.z;
        }
        //Set Transform Values
        transform.position = newPos;

        //Custom Rotation Offset
        Quaternion pRot = Quaternion.Euler(transformInfo.rotation);

        //Rotation Target
        Quaternion pTargetRot = Quaternion.identity;
        switch (transformInfo.targetEnum)
        {
            case TransformTarget.NONE:
                break;
            case TransformTarget.CAMERAFACING:
                if (Camera.main != null)
                {
                    Vector3 targetDirection = Camera.main.transform.position - transform.position;
                    pTargetRot = Quaternion.LookRotation(targetDirection);
                    // After the position has been set, this moves the object toward the camera by
                    // camerafacing_offset, along the direction measured before the move.
                    transform.localPosition += Vector3.Normalize(targetDirection) * transformInfo.camerafacing_offset;
                }
                break;
            case TransformTarget.TARGET:
                if (transformInfo.targetTransform != null)
                {
                    Vector3 targetDirection = transformInfo.targetTransform.position - transform.position;
                    pTargetRot = Quaternion.LookRotation(targetDirection);
                }
                break;
        }

        // The custom Euler rotation is passed through ProcessRotationVelocity before it is
        // combined below.
        pRot = ProcessRotationVelocity(pRot);





        //Auto scale
        if (transformInfo.autoScale)
        {
            if (transformInfo.targetTransform != null)
            {
                float distanceToTarget = Vector3.Distance(transformInfo.targetTransform.position, transform.position);

                if (pr == null)
                {
                    pr = GetComponent<ParticleSystemRenderer>();
                }

                if (pr != null)
                {
                    // For example, a target 3 units away with scaleOffset 1 sets lengthScale to 1
                    // - 3 = -2. The renderer is looked up once and then cached in pr.
                    pr.lengthScale = -distanceToTarget + transformInfo.scaleOffset;
                }
            }
        }

        //Update rotation
        if (transformInfo.isWorld || transformInfo.targetEnum == TransformTarget.TARGET)
        {
            // In world mode or target mode the parent rotation is dropped, leaving the look
            // rotation times the custom rotation.
            transform.rotation = pTargetRot * pRot;
        }
        else
        {
            // Otherwise the parent rotation, with its locked axes, sits between the look rotation
            // and the custom rotation.
            transform.rotation = pTargetRot * pRotation * pRot;
        }

        // Scale is written in local space on every call, so it replaces any other change to
        // localScale.
        transform.localScale = transformInfo.scale;
    }

}
