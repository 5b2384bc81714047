/*
 * Places an object at a point defined relative to a camera pose, recomputing it each time
 * UpdateTransform runs; while enabled, each instance registers itself in a list on Game.Instance.
 * GetCameraStateForType turns a CameraType into a position, rotation and field of view, unless a
 * TemporaryCameraOverride supplies that state instead. GetPositionInFrontOfCamera briefly moves
 * the main camera to that pose and derives the point in one of three modes, chosen by the
 * world-position flags. It then puts the camera back. UpdateTransform can also turn the object
 * toward the camera afterwards.
 */
using UnityEngine;
using System;

public class PositionInFrontOfCamera : MonoBehaviour
{
    /// <summary>
    /// Selects which camera pose GetCameraStateForType returns; Main and any value without its own
    /// branch use the live main camera pose.
    /// </summary>
    [Serializable]
    public enum CameraType
    {
        Main,
        Menu,
        LauncherSelect,
        CharacterSelect,
        CharacterPieceUnlocked,
        Tutorial,
        CharacterSetsSelect,
        CheckpointStart,
        StartupCamera,
        PauseMenu
    }

    public CameraType cameraType = CameraType.Main;
    /// <summary>
    /// When set, its cameraState replaces the pose derived from cameraType.
    /// </summary>
    public TemporaryCameraOverride cameraStateFromOverride = null;

    /// <summary>
    /// Meaning depends on mode. With both world flags, x and y are world coordinates and z in -1..1
    /// picks the screen column. With only useWorldPosForX, x is the world x of the target plane,
    /// while z and y in -1..1 pick the screen point. Otherwise it is a point in camera local space,
    /// with x or y stretched by aspect.
    /// </summary>
    public Vector3 offsetFromCamera = Vector3.zero;
    public bool useWorldPosForX = false;
    public bool useWorldPosForY = false;
    /// <summary>
    /// When false, the -1..1 screen fractions are squeezed into the central square of a non-square
    /// screen instead of spanning its full width or height.
    /// </summary>
    public bool scaleWithAspect = false;

    /// <summary>
    /// Blends from the starting rotation (0) to facing along the line from camera to object (1);
    /// Quaternion.Slerp clamps it to 0..1.
    /// </summary>
    public float lookAtCameraAmount = 0;
    /// <summary>
    /// Latches true the first time lookAtCameraAmount is positive, so a later value of 0 still
    /// drives the rotation, back to startingRotation, instead of leaving it untouched.
    /// </summary>
    bool lookAtCameraAmountHasEverBeenAboveZero = false;
    public bool keepUpwardDirection = false;

    /// <summary>
    /// Captured on the first UpdateTransform call and used as the start of the slerp.
    /// </summary>
    Quaternion startingRotation = Quaternion.identity;
    Vector3? upDirection = null;

    bool started = false;

    void OnEnable()
    {
        Game.Instance.positionInFrontOfCameras.AddUnique(this);

        // Positions the object immediately on enable, using the current camera state.
        UpdateTransform();
    }
    void OnDisable()
    {
        // Guarded here, unlike OnEnable, which dereferences Game.Instance without a check.
        if (Game.Instance != null)
        {
            Game.Instance.positionInFrontOfCameras.Remove(this);
        }
    }

    /// <summary>
    /// Finds the point with the given world x and y that lies on the vertical screen line at
    /// percentageAcrossTheScreen (0 left, 1 right). Rays through the bottom, middle and top of that
    /// column span a plane through the camera. A ray cast along +Z from 100 units behind the camera
    /// at (worldX, worldY) is intersected with that plane. Returns Vector3.zero when Plane.Raycast
    /// fails, such as when the ray is parallel to the plane or meets it behind its start.
    /// </summary>
    public static Vector3 GetWorldPosWithWorldXWorldYScreenX(float worldX, float worldY, float percentageAcrossTheScreen, Camera cam)
    {
        Plane plane = new Plane();

        Ray r0 = cam.ViewportPointToRay(new Vector3(percentageAcrossTheScreen, 0));
        Ray r1 = cam.ViewportPointToRay(new Vector3(percentageAcrossTheScreen, .5f));
        Ray r2 = cam.ViewportPointToRay(new Vector3(percentageAcrossTheScreen, 1));

        // The bottom-to-top difference at unit distance runs along the column; crossing it with
        // the middle ray's direction gives the plane's normal.
        Vector3 pseudoHorizOnCamPlane = Vector3.Cross((r0.GetPoint(1) - r2.GetPoint(1)).normalized, r1.direction);

        plane.SetNormalAndPosition(pseudoHorizOnCamPlane.normalized, r1.origin);

        Ray toCheckRay = new Ray(new Vector3(worldX, worldY, cam.transform.position.z-100f), Vector3.forward);

        float dist = 0;
        if (plane.Raycast(toCheckRay, out dist))
        {
            return toCheckRay.GetPoint(dist);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Builds a CameraState by reading the pose from Game.Instance, the launcher machine or
    /// CharacterTurnTable.Instance; fov starts at the game default and stays there except in the
    /// PauseMenu and main-camera branches.
    /// </summary>
    public static CameraState GetCameraStateForType(CameraType cameraType)
    {
        CameraState result = new CameraState();
        var game = Game.Instance;
        result.fov = game.defaultFieldOfView;

        if (cameraType == CameraType.Menu)
        {
            result.pos = game.mainMenuCameraPosition;
            result.rot = Quaternion.LookRotation(game.mainMenuCameraLookat - result.pos, Vector3.up);
        }
        else if (cameraType == CameraType.LauncherSelect)
        {
            var lookat = game.launcherMachine.defaultCameraLookat.position;
            result.pos = game.launcherMachine.defaultCameraPosition.position;
            result.rot = Quaternion.LookRotation(lookat - result.pos, Vector3.up);
        }
        else if (cameraType == CameraType.CharacterPieceUnlocked)
        {
            var lookat = game.launcherMachine.finalCameraLookat.position;
            result.pos = game.launcherMachine.finalCameraPosition.position;
            result.rot = Quaternion.LookRotation(lookat - result.pos, Vector3.up);
        }
        else if (cameraType == CameraType.CharacterSelect)
        {
            var selectionScreen = CharacterTurnTable.Instance;
            Vector3 lookat = selectionScreen.desiredCameraLookat;
            // Turn table camera positions are stored relative to its origin, so the origin is
            // added; the look-at point is used unchanged.
            result.pos = selectionScreen.slicesCameraPosition + selectionScreen.origin;
            result.rot = Quaternion.LookRotation(lookat - result.pos, Vector3.up);
        }
        else if (cameraType == CameraType.CharacterSetsSelect)
        {
            var selectionScreen = CharacterTurnTable.Instance;
            Vector3 lookat = selectionScreen.desiredCameraLookat;
            result.pos = selectionScreen.setsCameraPosition + selectionScreen.origin;
            result.rot = Quaternion.LookRotation(lookat - result.pos, Vector3.up);
        }
        else if (cameraType == CameraType.Tutorial)
        {
            result.pos = game.tutorialCameraPosition;
            result.rot = game.tutorialCameraRotation;
        }
        else if (cameraType == CameraType.CheckpointStart)
        {
            result.pos = game.checkpointStartCameraPosition;
            result.rot = game.checkpointStartCameraRotation;
        }
        else if (cameraType == CameraType.StartupCamera)
        {
            result.pos = game.startupCameraPosition;
            result.rot = game.startupCameraRotation;
        }
        else if (cameraType == CameraType.PauseMenu)
        {
            // Replaces the whole state, fov included, with the stored pause menu state.
            result = Game.Instance.pauseMenuCameraState;
        }
        else
        {
            // Main and any unlisted type copy the live main camera pose; fov is taken from the
            // camera only when one exists, otherwise the default stays.
            Camera mainCamera = MainCamera.Instance;
            result.pos = MainCamera.InstancePos;
            result.rot = MainCamera.InstanceRot;

            if (mainCamera != null)
            {
                result.fov = mainCamera.fieldOfView;
            }
        }

        return result;
    }

    /// <summary>
    /// Temporarily poses the main camera with the given state so that Unity's viewport and
    /// transform math answer for that pose. After computing the point, it restores position,
    /// rotation and field of view before returning from every branch. Returns Vector3.zero when
    /// there is no main camera transform.
    /// </summary>
    public static Vector3 GetPositionInFrontOfCamera(CameraState cameraState, Vector3 offsetFromCamera, bool useWorldPosForX, bool useWorldPosForY, bool scaleWithAspect)
    {
        Transform cameraTransform = MainCamera.InstanceTransform;
        Camera mainCamera = MainCamera.Instance;

        if (cameraTransform != null)
        {
            float oldFovX = mainCamera.fieldOfView;
            
            Vector3 oldPos = cameraTransform.position;
            Quaternion oldRot = cameraTransform.rotation;
            cameraTransform.position = cameraState.pos;
            cameraTransform.rotation = cameraState.rot;
            // The stored fov passes through FieldOfViewSetter.GetCorrectFovForXFov before it is
            // applied; the original value is restored at the end.
            mainCamera.fieldOfView = FieldOfViewSetter.GetCorrectFovForXFov(cameraState.fov);

            // Fallback result: if the raycast in the world-x-only branch misses, the pose position
            // is returned.
            Vector3 result = cameraTransform.position;
                        
            float offsetFromCameraX = offsetFromCamera.x;
            var aspectRatio = mainCamera.aspect;

            if (useWorldPosForX && useWorldPosForY)
            {
                // Maps offsetFromCamera.z from -1..1 to a screen fraction of 0..1, clamped outside
                // that range.
                float scaleWithAspectPercentageToScreenX = Mathf.InverseLerp(-1, 1, offsetFromCamera.z);

                if (!scaleWithAspect && aspectRatio > 1)
                {
                    // Squeezes the fraction into the central square. At aspect 16/9, offset = 0.5
                    // * 0.778 / 1.778 ≈ 0.219, so -1..1 covers 0.219..0.781, a width of 1/aspect.
                    float offset = .5f * (aspectRatio - 1) / aspectRatio;
                    scaleWithAspectPercentageToScreenX = Mathf.Lerp(offset, 1 - offset, scaleWithAspectPercentageToScreenX);
                }

                result = GetWorldPosWithWorldXWorldYScreenX(offsetFromCamera.x, offsetFromCamera.y, scaleWithAspectPercentageToScreenX, mainCamera);
            }
            else if (useWorldPosForX)
            {
                float percentX = Mathf.InverseLerp(-1, 1, offsetFromCamera.z);
                float percentY = Mathf.InverseLerp(-1, 1, offsetFromCamera.y);

                if (!scaleWithAspect)
                {
                    if (aspectRatio > 1)
                    {
                        float offset = .5f * (aspectRatio - 1) / aspectRatio;
                        percentX = Mathf.Lerp(offset, 1 - offset, percentX);
                    }
                    else
                    {
                        // Portrait screens squeeze the vertical fraction instead, using the
                        // inverted aspect: aspect 0.5 becomes 2, giving offset 0.25 and a range of
                        // 0.25..0.75.
                        aspectRatio = 1 / aspectRatio;
                        float offset = .5f * (aspectRatio - 1) / aspectRatio;
                        percentY = Mathf.Lerp(offset, 1 - offset, percentY);
                    }
                }

                Ray r = mainCamera.ViewportPointToRay(new Vector3(percentX, percentY, 0));

                // With normal Vector3.left, Unity's plane equation -x + d = 0 puts the plane at
                // world x = offsetFromCameraX.
                Plane plane = new Plane(Vector3.left, offsetFromCameraX);

                // Reverses the ray when the camera lies on the low-x side of the plane; a failed
                // Raycast leaves the fallback result.
                if (r.origin.x < offsetFromCameraX)
                {
                    r.direction = -r.direction;
                }

                float dist = 0;
                if (plane.Raycast(r, out dist))
                {
                    result = r.GetPoint(dist);
                }
            }            
            else
            {
                Vector3 withAspectCorrectedOffsetFromCamera = offsetFromCamera;
                // Stretches the longer screen axis: at aspect 2, x = 1 becomes 2; in portrait at
                // aspect 0.5, y = 1 becomes 2.
                if (aspectRatio > 1)
                {
                    withAspectCorrectedOffsetFromCamera.x *= aspectRatio;
                }
                else
                {
                    withAspectCorrectedOffsetFromCamera.y /= aspectRatio;
                }

                // TransformPoint applies the posed camera transform to the local offset.
                result = cameraTransform.TransformPoint(withAspectCorrectedOffsetFromCamera);
            }

            cameraTransform.position = oldPos;
            cameraTransform.rotation = oldRot;
            mainCamera.fieldOfView = oldFovX;

            return result;
        }

        return Vector3.zero;
    }

    public void UpdateTransform()
    {
        // The first call captures the rotation that the look-at blend starts from.
        if (!started)
        {
            started = true;
            startingRotation = transform.rotation;
            upDirection = transform.up;
        }

        CameraState ourCameraState = new CameraState();

        if (cameraStateFromOverride != null)
        {
            ourCameraState = cameraStateFromOverride.cameraState;
        }
        else
        {
            ourCameraState = PositionInFrontOfCamera.GetCameraStateForType(cameraType);
        }

        transform.position = PositionInFrontOfCamera.GetPositionInFrontOfCamera(ourCameraState, offsetFromCamera, useWorldPosForX, useWorldPosForY, scaleWithAspect);        

        if (lookAtCameraAmount > 0)
        {
            lookAtCameraAmountHasEverBeenAboveZero = true;
        }

        if (lookAtCameraAmountHasEverBeenAboveZero)
        {
            // Get rotation if we were looking at camera
            var cameraRot = Quaternion.LookRotation(transform.position - ourCameraState.pos, ourCameraState.rot * Vector3.up);

            // Forward runs from the camera position to the object, with the camera's up; at
            // lookAtCameraAmount 0.5 the result is halfway between startingRotation and that
            // rotation.
            transform.rotation = Quaternion.Slerp(startingRotation, cameraRot, lookAtCameraAmount);
        }        
    }
}
