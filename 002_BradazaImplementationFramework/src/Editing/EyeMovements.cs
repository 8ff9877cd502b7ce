using UnityEngine;

/// <summary>
/// Sits on a copy of an eye bone that BradazaRandomEyesControl turns; each frame, after the
/// animation, the real bone (EyeToMove, same parent) takes the copy's local rotation.
/// </summary>
public class EyeMovements : MonoBehaviour
{
    public Transform EyeToMove;

    void LateUpdate()
    {
        if (EyeToMove != null)
        {
            EyeToMove.localRotation = transform.localRotation;
        }
    }
}
