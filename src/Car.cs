/*
 * Drives an AI car over a fixed road layout. Side streets lie at negative x and meet a main road
 * that runs along z near x = MainRoadXPos, with intersections every 20 units of z. Each
 * FixedUpdate picks a target point and direction for the car's phase: turning circle, waiting at
 * the crossing, turning onto the main road, or cruising. It turns heading error plus sideways
 * offset into steering and turns speed error into throttle, then passes both to
 * CarController.Move. Trigger callbacks set stuckBehindCar and isBehindPlayerCorpse during the
 * physics step, and FixedUpdate reads them and clears them at its end.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityStandardAssets.Vehicles.Car;
using Random = UnityEngine.Random;

[ExcludeFromCodeCoverage]
public class Car : MonoBehaviour {
    /// <summary>
    /// A side-street car treats itself as at the crossing once its front axle reaches this x.
    /// </summary>
    private const float crossingHaltPosition = -4f;

    public const float MainRoadXPos = 3f, TurningCircle = 2f;

    public float speed, dontMoveUntillPlayerIsWithinZDistance = 0f, rotationalCorrection = 10f;

    public float stopAtCrossingForPlayerForTime = 5f;

    private bool didHitPlayer = false, didKillPlayer = false;

    public bool hasDecidedToCrossCrossing { get; set; }

    private Rigidbody body;
    private Vector3 startingForwardDirection;
    private Quaternion startingRotation;

    [System.NonSerialized]
    public bool isOnMainRoad = false;

    private float hasStoppedAtCrossingForPlayerForTime;

    private CarController m_controller;

    private Car stuckBehindCar = null;

    private bool isBehindPlayerCorpse = false;

    private float timeStuckAtLowSpeed;

    private float timeStuckBehindCar;

    private bool wasMoving;

    private float capsizedTime;

    private float nextRumbleTime;

    private void Awake() {
        body = GetComponent<Rigidbody>();
        m_controller = GetComponent<CarController>();
        body.maxDepenetrationVelocity = 0.005f; // non-default for faster speed out of issuns
    }

    /// <summary>
    /// Resets every per-trip field so a re-enabled car starts fresh.
    /// </summary>
    private void OnEnable() {
        stuckBehindCar = null;
        didHitPlayer = false;
        didKillPlayer = false;
        hasDecidedToCrossCrossing = false;
        wasMoving = false;

        // A car spawned at x above 0.5 starts on the main road.
        isOnMainRoad = transform.position.x > 0.5f;
        hasStoppedAtCrossingForPlayerForTime = 0;

        body.rotation = transform.rotation;
        body.position = transform.position;
        body.velocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;

        capsizedTime = 0;
        timeStuckAtLowSpeed = 0;

        m_controller.ResetCar();
    }

    private void OnDisable() {
        stuckBehindCar = null;
    }

    private void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.layer == Layers.Player.Index || collision.gameObject.layer == Layers.PlayerCorpse.Index) {
            didHitPlayer = true;

            var player = BiPed.Instance;
            if (player != null) {
                // The contact points are averaged and stored as the impact point only when this
                // hit made FallOver succeed.
                if (player.ShouldCharacterDieIfColliderIsHitByCar(collision.collider)) {
                    if (player.FallOver(BiPed.DeathType.HitByCar, null)) {
                        var avgPos = Vector3.zero;
                        foreach (var contact in collision.contacts) {
                            avgPos += contact.point;
                        }
                        avgPos *= 1.0f / collision.contacts.Length;

                        player.wasHitByCarAtPoint = avgPos;

                        didKillPlayer = true;
                    }
                }

                // Once the player has fallen, the ragdoll bodies become dynamic so the car can
                // push them.
                if (player.hasFallenOver) {
                    foreach (var body in player.allBodies)
                        body.isKinematic = false;
                    player.accelerateForNextNumberOfFrames = 0;
                }
            }
        }
    }

    private void OnTriggerEnter(Collider col) {
        if (col.gameObject.layer == Layers.PlayerCorpse.Index) {
            didHitPlayer = true;
        }
    }

    private void OnTriggerStay(Collider col) {
        // The flag only lasts while the overlap continues, because FixedUpdate clears it every
        // step.
        if (col.tag == "Car") {
            var car = col.GetComponentInParent<Car>();
            if (car != null) {
                stuckBehindCar = car;
            }
        }

        if (col.gameObject.layer == Layers.PlayerCorpse.Index) {
            isBehindPlayerCorpse = true;
        }
    }

    public static void RemoveAllCars() {
        var gameCarsRoot = Game.Instance.carsRoot;
        // Goes backwards so that destroying children does not shift the indices still to be
        // visited.
        for (var i = gameCarsRoot.childCount - 1; i >= 0; i -= 1) {
            gameCarsRoot.GetChild(i).DestroyObject(true);
        }
    }

    private void FixedUpdate() {
        body.maxDepenetrationVelocity = 0.1f; // non-default for faster speed out of issuns

        body.maxAngularVelocity = 3.5f;

        if (!Game.Instance.HasPlayerDied) {
            didHitPlayer = false; // this is to avoid a car kind of "visiting" a player ragdoll that died last level
        }

        // A car whose up vector has y below 0.7, a tilt of roughly 45 degrees or more, counts as
        // capsized.
        if (transform.up.y < 0.7f) {
            capsizedTime += Time.deltaTime;
        } else {
            capsizedTime = 0;
        }

        // The timer gains 5 per second and restarts at 0 to 0.25, so a downward impulse hits the
        // front axle about every 0.15 to 0.2 seconds.
        nextRumbleTime += Time.deltaTime * 5;
        if (nextRumbleTime > 1) {
            nextRumbleTime = Random.Range(0, 0.25f);
            body.AddForceAtPosition(Vector3.down * (250 * Utils.RandomScalar(1.5f)), m_controller.FrontAxisCenter, ForceMode.Impulse);
        }

        var shouldAccel = false;
        var skewSteerAngle = 0f;
        var accel = 0f;
        var topSpeed = 0f;

        // When two cars each block the other, the other car's flag is cleared so at least one can
        // move.
        if (stuckBehindCar != null && stuckBehindCar.stuckBehindCar == this) {
            stuckBehindCar.stuckBehindCar = null;
        }

        if (stuckBehindCar) {
            timeStuckBehindCar += Time.deltaTime;
        } else {
            timeStuckBehindCar = 0;
        }

        // The front axle position is flattened to the ground plane, so all targeting happens in
        // x-z.
        var a           = m_controller.FrontAxisCenter;
        a.y             = 0;
        var targetPoint = a;
        var targetDir   = Vector3.forward;
        if (isOnMainRoad == false) {
            // at intersection
            var offRoadX    = -25.5f;
            // Snaps to this block's intersection line; for example, a.z = 47 gives floor(2.35) *
            // 20 + 8 = 48.
            var intersZ     = Mathf.Floor(a.z / 20) * 20 + 8;
            topSpeed        = 8  ;
            targetPoint     = a;
            targetPoint.z = intersZ;
            targetDir       = Vector3.right;

            var mainRoadStopPos = new Vector3(1, 0, intersZ + TurningCircle);

            var turningPos = new Vector3(offRoadX + TurningCircle, 0, intersZ + TurningCircle);
            // Left of the turning circle's centre, at x = -23.5, the car drives back along x =
            // -25.5.
            if (a.x < turningPos.x) {
                // heading up side street towards turning circle
                targetPoint = a;
                targetPoint.x = offRoadX;
                targetDir     = Vector3.back;

                if (a.z < turningPos.z) {
                    // approaching center of circle, aim at an offset to turn
                    var vC = (a - turningPos).normalized;
                    targetPoint = turningPos + vC * TurningCircle;
                    targetDir   = Vector3.Cross(vC, Vector3.up);
                } else {
                    topSpeed *= 0.75f;
                }
            } else if (a.x >= crossingHaltPosition) {
                // at crossing

                if (hasDecidedToCrossCrossing == false) {
                    // Brakes at a rate that does not depend on step length: it matches 0.98 per
                    // 1/120 second, which is about 0.953 per step at 50 Hz.
                    body.velocity *= Mathf.Pow(0.98f, Time.fixedDeltaTime * 120);
                    topSpeed      =  0;

                    // A true value here is a reason to keep waiting. It is set by a main-road car
                    // from 16 behind to 4 ahead in z, by the player standing at the crossing, or
                    // by any menu state other than gameplay. The car commits to crossing only when
                    // it stays false.
                    var canCross = false;
                    foreach (var t in For.EachChildTransform(transform.parent)) {
                        if (t != transform) {
                            var p = t.position;
                            if (p.x > 0.5f) {
                                var zd = p.z - transform.position.z;
                                if (zd > -16 && zd < 4) {
                                    canCross = true;
                                }
                            }
                        }
                    }

                    var player = BiPed.Instance;

                    var gameState = Game.Instance.menuState;
                    if (player != null && player.AreFeetWithinRegion(intersZ - 2, intersZ + 2)) {
                        // This timer is reset only in OnEnable, so the player can hold a car for
                        // at most stopAtCrossingForPlayerForTime seconds in total.
                        hasStoppedAtCrossingForPlayerForTime += Time.deltaTime;
                        if (hasStoppedAtCrossingForPlayerForTime < stopAtCrossingForPlayerForTime) {
                            canCross = true;
                        }
                    }

                    if (gameState != MenuState.Gameplay) {
                        canCross = true;
                    }

                    if (!canCross) {
                        hasDecidedToCrossCrossing    = true;
                    }
                } else {
                    // we will wait until we have passed across the crossing and are heading to intersection
                    if (a.x > mainRoadStopPos.x) {
                        if (a.z > mainRoadStopPos.z) {
                            isOnMainRoad = true;
                            // then we will continue on forever
                        } else {
                            // heading to the turning circle
                            var vC = (a - mainRoadStopPos).normalized;
                            targetPoint = mainRoadStopPos + vC * TurningCircle;
                            targetDir   = Vector3.Cross(vC, Vector3.up);
                        }
                    }
                }
            }
        }

        if (isOnMainRoad) {
            topSpeed    = 13;
            targetPoint = a;
            targetPoint.x = MainRoadXPos;
            targetDir   = Vector3.forward;
        }

        // For a heading of +z this gives (1,0,0), so `skewed` is the signed sideways offset from
        // the target line.
        var turnTarget = Vector3.Cross(targetDir, Vector3.down);
        var forDir     = Mathf.Atan2(transform.forward.z, transform.forward.x) * Mathf.Rad2Deg;
        var targetDeg = Mathf.Atan2(targetDir.z, targetDir.x) * Mathf.Rad2Deg;

        var preCorrectedTargetDeg = targetDeg;
        var skewed = Vector3.Dot(turnTarget, (a - targetPoint));
        // Angles come from atan2(z, x). On the main road at x = 4, skewed = 1 adds 8 degrees to
        // the 90-degree target, which steers back toward x = 3. The correction tops out at 20
        // degrees once the car is 2.5 units off the line.
        targetDeg += Mathf.Clamp(skewed * 8, -20, 20);

        var deltaAngle  = Mathf.DeltaAngle(targetDeg, forDir);
        // Steering reaches full lock at a 25-degree heading error.
        skewSteerAngle = deltaAngle / 25;
        skewSteerAngle = Mathf.Clamp(skewSteerAngle, -1, 1);

        // The car holds still behind a corpse, behind another car for under 3 seconds, or when it
        // has no top speed. After 3 seconds it drives on anyway.
        if (isBehindPlayerCorpse || (stuckBehindCar != null && timeStuckBehindCar < 3) || topSpeed  <= 0) {
            shouldAccel = false;
            accel       = 0;
            topSpeed    = 0;
        } else {
            shouldAccel = true;
            // v is 1 when the raw heading error is at most 5 degrees and 0 from 50 degrees up.
            // This sets throttle between 50 and 100 percent and top speed between 60 and 100
            // percent.
            var v = Mathf.InverseLerp(50, 5, Utils.Abs(Mathf.DeltaAngle(preCorrectedTargetDeg, forDir)));
            accel       = 1;
            accel *= 0.5f + 0.5f * v;
            topSpeed *= 0.6f + 0.4f * v;
        }
        
        var vel       = body.velocity;
        vel.y         = 0;
        var vel02D = vel.magnitude;
        // Throttle is proportional to the speed shortfall. For example, topSpeed 13 at speed 3
        // multiplies accel by 3, and it goes negative above top speed.
        accel *= (topSpeed - vel02D) * 0.3f;

        if (topSpeed > 2 && vel02D < 0.2f) {
            timeStuckAtLowSpeed += Time.deltaTime;

            // While stuck, every other 2-second window forces full throttle and a forward push.
            if (timeStuckAtLowSpeed % 4 > 2) {
                accel = 1;
                body.AddRelativeForce(Vector3.forward * 100);
            }
        } else {
            timeStuckAtLowSpeed = 0;
        }

        // The same value drives the accelerate and footbrake inputs, and the handbrake stays on
        // while the car is not accelerating.
        m_controller.Move(skewSteerAngle, accel, accel, shouldAccel ? 0 : 1);

        float levelBackAmount = Game.Instance.levelBackAmount;

        // Side-street cars are removed only when levelBackAmount reaches 1. Main-road cars are
        // removed when 20 units past the camera, below y = -1, capsized over 5 seconds or stuck
        // over 10 seconds.
        var shouldDestroy = levelBackAmount >= 1f;
        if (isOnMainRoad) {
            shouldDestroy = transform.position.z > MainCamera.InstancePos.z + 20f || transform.position.y < -1.0f || capsizedTime > 5 || timeStuckAtLowSpeed > 10;
        }

        if (shouldDestroy) {
            gameObject.DestroyObject(true);
        }

        // Clearing these lets the next physics step's trigger callbacks set them again.
        stuckBehindCar = null;
        isBehindPlayerCorpse = false;
    }
}
