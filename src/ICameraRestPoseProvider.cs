/*
 * Contract for reporting a first-person camera rest pose as an out Vector3, with a bool result.
 */
using UnityEngine;

public interface ICameraRestPoseProvider
{
    bool TryGetFirstPersonCameraRestPose(out Vector3 pose);
}
