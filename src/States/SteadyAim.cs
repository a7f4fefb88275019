/*
 * Holds the primary's aim while the key is down. After a start delay scaled by attack speed, it
 * builds charge toward a curved damage boost, as long as the activating slot has stock. A shot
 * takes that boost and one stock through TryConsumeCharge. OnExit stores the boost fraction on
 * SniperController.carriedCharge and OnEnter turns it back into charge, so charge survives
 * re-entry. On the authority, scrolling moves a 0..1 zoom value whose lower quarter is an
 * over-the-shoulder band and the rest a centred scope band. UpdateCamera eases a camera params
 * override toward that band's field of view and offset.
 */
using EntityStates;
using RoR2;
using SniperRevived.Audio;
using SniperRevived.Components;
using SniperRevived.Skills;
using SniperRevived.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace SniperRevived.States
{
    // Held aim for the primary: builds charge after a short delay while stock
    // remains, and drives a scroll-wheel zoom from over-the-shoulder to scope
    // through a camera params override.
    public class SteadyAim : BaseSkillState
    {
        private const float ChargePerSecond = 0.3f;
        private const float MaxBoost = 3f;

        // Zoom factors at the ends of the shoulder and scope bands.
        private const float ShoulderZoomStart = 1f;
        private const float ShoulderZoomEnd = 5f;
        private const float ScopeZoomStart = 3f;
        private const float ScopeZoomEnd = 8f;

        // Where the shoulder band ends and the scope band begins.
        private const float ShoulderFraction = 0.25f;
        private const float ZoomPerScroll = 0.03f;
        private const float BaseFov = 60f;

        // Damage boost over charge: 0 when empty, MaxBoost when full.
        private static readonly AnimationCurve DamageCurve = new AnimationCurve(
            new Keyframe(0f, 0f, 0f, 1.5f, 0f, 0.25f),
            new Keyframe(1f, MaxBoost, 0f, 0f, 0.2f, 0f));

        // Over-the-shoulder camera offset used outside the scope band.
        private static readonly Vector3 ShoulderCameraPosition = new Vector3(1.2f, -0.3f, -3.5f);

        /// <summary>
        /// Tangent of half the base FOV, about 0.577 for 60 degrees; ZoomToFov divides it by the
        /// zoom factor.
        /// </summary>
        private static readonly float ViewAngleStart = ComputeViewAngle(BaseFov);

        // Enter to activation: the body stays committed but charge is 0 until this elapses.
        protected virtual float StartDelay => 0.5f;
        protected virtual bool BuildsCharge => true;
        protected virtual float FlatBoost => 0f;
        protected virtual float FlatChargeFraction => 0f;

        private float startDelay;
        private float delayTimer;
        private float charge;
        private float zoom;
        private float displayedZoom;
        private float zoomVelocity;
        private float currentFov;
        private float fovVelocity;
        private Vector3 currentCameraPos;
        private Vector3 cameraPosVelocity;
        private bool fovInitialized;
        private SniperController controller;
        private CameraTargetParams.CameraParamsOverrideHandle cameraHandle;
        private bool cameraApplied;

        internal bool HasStock => activatorSkillSlot && activatorSkillSlot.stock >= 1;
        internal bool IsReady => HasStock && delayTimer >= startDelay;
        /// <summary>
        /// Boost as a fraction of MaxBoost, not raw charge; reads 0 whenever the slot is out of
        /// stock.
        /// </summary>
        internal float ChargeFraction => BuildsCharge && HasStock ? DamageCurve.Evaluate(charge) / MaxBoost : 0f;
        internal float ReadyFraction => startDelay > 0f ? Mathf.Clamp01(delayTimer / startDelay) : 1f;
        internal bool InScope => displayedZoom > ShoulderFraction;
        internal float Magnification => InScope ? ScopeZoom() : ShoulderZoom();

        public override void OnEnter()
        {
            base.OnEnter();

            // Example: at attack speed 2 the delay is 0.25 s.
            startDelay = StartDelay / attackSpeedStat;
            controller = GetComponent<SniperController>();
            if (controller)
            {
                // Registers this state on the controller; OnExit clears it only if no other state
                // has replaced it since.
                controller.activeScope = this;
                if (BuildsCharge)
                    charge = InverseCharge(controller.carriedCharge);
            }

            if (SniperCrosshair.ZoomNoPersist)
            {
                zoom = 0f;
                displayedZoom = 0f;
                zoomVelocity = 0f;
                fovInitialized = false;
            }

            StartAimMode(2f, false);

            if (isAuthority)
                ApplyCamera(0.2f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            characterBody.isSprinting = false;
            characterBody.SetAimTimer(2f);

            if (!isAuthority)
                return;

            // Releasing the key returns the machine to its main state; only the authority reads
            // input, as with zoom.
            if (!IsKeyDownAuthority())
            {
                outer.SetNextStateToMain();
                return;
            }

            // The timer must reach startDelay before charge grows, and running out of stock
            // restarts the delay. At attack speed 1, a full charge takes 1 / 0.3, about 3.3 s,
            // after the delay.
            if (HasStock)
            {
                if (delayTimer >= startDelay)
                {
                    if (BuildsCharge)
                        charge = Mathf.Min(1f, charge + (Time.fixedDeltaTime * ChargePerSecond * characterBody.attackSpeed));
                }
                else
                {
                    delayTimer += Time.fixedDeltaTime;
                }
            }
            else
            {
                delayTimer = 0f;
            }
        }

        public override void Update()
        {
            base.Update();

            if (!isAuthority)
                return;

            // Update, not FixedUpdate: only this machine sees the scroll, and
            // zoom is purely a camera effect with nothing networked about it.
            float scroll = Input.mouseScrollDelta.y;
            // Example: with ZoomSpeed at 1, each notch adds 0.03, so nine notches from 0 pass 0.25
            // and enter the scope band; the value is clamped to 0..1.
            if (scroll != 0f)
                zoom = Mathf.Clamp01(zoom + (scroll * ZoomPerScroll * SniperCrosshair.ZoomSpeed));

            // displayedZoom trails zoom over about 0.08 s and is what the bands, magnification and
            // camera read.
            displayedZoom = Mathf.SmoothDamp(displayedZoom, zoom, ref zoomVelocity, 0.08f);
            UpdateCamera();
        }

        internal bool TryConsumeCharge(out float boost, out float chargeFrac)
        {
            boost = 0f;
            chargeFrac = 0f;
            if (!IsReady)
                return false;

            // Charging variants take the curve's boost and reset charge and delay, so the next
            // shot starts over. Flat variants keep their delay timer and stay ready while stock
            // remains.
            boost = BuildsCharge ? DamageCurve.Evaluate(charge) : FlatBoost;
            chargeFrac = BuildsCharge ? charge : FlatChargeFraction;
            activatorSkillSlot.DeductStock(1);
            if (BuildsCharge)
            {
                charge = 0f;
                delayTimer = 0f;
            }

            return true;
        }

        public override void OnExit()
        {
            if (cameraApplied && cameraTargetParams)
                cameraTargetParams.RemoveParamsOverride(cameraHandle, 0.2f);

            if (controller)
            {
                if (controller.activeScope == this)
                    controller.activeScope = null;
                // Saved as a boost fraction so InverseCharge can rebuild the same charge on the
                // next entry; no stock means nothing is carried.
                if (BuildsCharge)
                    controller.carriedCharge = HasStock ? DamageCurve.Evaluate(charge) / MaxBoost : 0f;
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        private void ApplyCamera(float transition)
        {
            if (!cameraTargetParams || cameraApplied)
                return;

            var request = new CameraTargetParams.CameraParamsOverrideRequest
            {
                cameraParamsData = CameraData(),
                priority = 0.5f,
            };

            cameraHandle = cameraTargetParams.AddParamsOverride(request, transition);
            // UpdateCamera does nothing unless this handle came back valid.
            cameraApplied = cameraHandle.isValid;
        }

        // Eases the FOV and camera offset toward the current band's targets.
        private void UpdateCamera()
        {
            if (!cameraApplied || !cameraHandle.isValid)
                return;

            bool scoped = displayedZoom > ShoulderFraction;

            float targetFov = ZoomToFov(scoped ? ScopeZoom() : ShoulderZoom());
            Vector3 targetPosition = scoped ? Vector3.zero : ShoulderCameraPosition;

            // The first update snaps to the target so the view does not ease in from zero.
            if (!fovInitialized)
            {
                currentFov = targetFov;
                currentCameraPos = targetPosition;
                fovInitialized = true;
            }
            else
            {
                currentFov = Mathf.SmoothDamp(currentFov, targetFov, ref fovVelocity, 0.06f);
                currentCameraPos = Vector3.SmoothDamp(currentCameraPos, targetPosition, ref cameraPosVelocity, 0.08f);
            }

            CharacterCameraParamsData data = CameraData();
            data.fov = new HG.BlendableTypes.BlendableFloat { value = currentFov, alpha = 1f };
            data.idealLocalCameraPos = new HG.BlendableTypes.BlendableVector3 { value = currentCameraPos, alpha = 1f };
            data.isFirstPerson = new HG.BlendableTypes.BlendableBool { value = false, alpha = 1f };
            // The override's data is rewritten every frame, with full blend weight on FOV, offset
            // and third-person.
            cameraHandle.target.cameraParamsData = data;
        }

        private CharacterCameraParamsData CameraData()
        {
            // Starts from the body's camera params, or the basic defaults when there are none, and
            // sets the band's FOV and offset on top.
            CharacterCameraParamsData data = cameraTargetParams.cameraParams
                ? cameraTargetParams.cameraParams.data
                : CharacterCameraParamsData.basic;

            bool scoped = displayedZoom > ShoulderFraction;
            data.fov = new HG.BlendableTypes.BlendableFloat { value = ZoomToFov(scoped ? ScopeZoom() : ShoulderZoom()), alpha = 1f };
            data.idealLocalCameraPos = new HG.BlendableTypes.BlendableVector3 { value = scoped ? Vector3.zero : ShoulderCameraPosition, alpha = 1f };
            data.isFirstPerson = new HG.BlendableTypes.BlendableBool { value = false, alpha = 1f };
            return data;
        }

        /// <summary>
        /// Scope band: displayedZoom 0.25 gives 3x, 1 gives 8x, and 0.625 gives 5.5x.
        /// </summary>
        private float ScopeZoom() =>
            Mathf.Lerp(ScopeZoomStart, ScopeZoomEnd, (displayedZoom - ShoulderFraction) / (1f - ShoulderFraction));

        /// <summary>
        /// Reduces to a lerp by displayedZoom / 0.25: 0 gives 1x, 0.125 gives 3x, and 0.25 gives
        /// 5x.
        /// </summary>
        private float ShoulderZoom() => Mathf.Lerp(
            ShoulderZoomStart,
            ShoulderZoomEnd,
            1f - ((ShoulderFraction - displayedZoom) / ShoulderFraction));

        // Finds the charge whose boost matches the carried fraction, by bisection.
        private static float InverseCharge(float boostFraction)
        {
            boostFraction = Mathf.Clamp01(boostFraction);
            float target = boostFraction * MaxBoost;
            float lo = 0f;
            float hi = 1f;

            // Sixteen halvings narrow [0,1] to a width of 1/65536. Example: a carried fraction of
            // 1 targets 3, the curve's end value, so the result comes out just under 1.
            for (int i = 0; i < 16; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (DamageCurve.Evaluate(mid) < target)
                    lo = mid;
                else
                    hi = mid;
            }

            return (lo + hi) * 0.5f;
        }

        private static float ZoomToFov(float zoomFactor)
        {
            // Keeps the tangent of the half angle proportional to 1/zoom. Example: 1x gives 60
            // degrees, and 2x gives 2 * atan(0.289), about 32 degrees.
            return 2f * Mathf.Atan(ViewAngleStart / zoomFactor) * Mathf.Rad2Deg;
        }

        private static float ComputeViewAngle(float fov)
        {
            return Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
        }
    }
}
