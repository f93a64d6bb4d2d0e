/*
 * Animates a telescope that slowly swings and an airship that either bobs at its mooring or flies
 * a tour route, along with its propellers and a stretched tether line. InitializeTelescope and
 * InitializeAirship store their transforms and reset the shared start time. BindTour builds the
 * route from the airship's current world pose, so it must follow InitializeAirship. LateUpdate
 * runs every frame: it rechecks passengers only when the pending month report changes, then
 * samples the route by game progress while operating with passengers, or idles otherwise.
 */
using System.Linq;
using UnityEngine;

namespace DralaRo
{
    public sealed class OddFacilityMotion : MonoBehaviour
    {
        private Transform telescope;
        private Transform airship;
        private Vector3 airshipOrigin;
        private Transform tether;
        private Vector3 mooringAnchor;
        private Vector3 shipAnchor;
        /// <summary>
        /// Shared by both motions, so calling either Initialize method restarts the timer for the
        /// telescope and the airship alike.
        /// </summary>
        private float started;
        private StudyGame game;
        private Building building;
        /// <summary>
        /// Caches the last pending report so the facility scan runs only when that reference
        /// changes; hasPassengers keeps the scan's result.
        /// </summary>
        private MonthReport checkedMonth;
        private bool hasPassengers;

        public AirshipTourRoute TourRoute { get; private set; }
        public bool Touring { get; private set; }
        public Transform Airship => airship;
        public bool TetherVisible => tether != null && tether.gameObject.activeSelf;

        public void InitializeTelescope(Transform target)
        {
            telescope = target;
            started = Time.unscaledTime;
        }

        public void InitializeAirship(
            Transform target,
            Transform[] props,
            Transform line,
            Vector3 fixedAnchor,
            Vector3 localShipAnchor)
        {
            airship = target;
            airshipOrigin = target.localPosition;
            propellers = props;
            tether = line;
            mooringAnchor = fixedAnchor;
            shipAnchor = localShipAnchor;
            started = Time.unscaledTime;
            UpdateTether();
        }

        public void BindTour(
            StudyGame owner,
            Building source,
            InnLandscape landscape,
            Vector3 townCenter,
            float roofTop)
        {
            // Without an airship there is no pose to start a route from, so the game and building
            // stay unset and the airship idles.
            if (airship == null)
            {
                return;
            }
            game = owner;
            building = source;
            TourRoute = new AirshipTourRoute(
                airship.position,
                airship.rotation,
                townCenter,
                landscape.Height,
                roofTop,
                0);
        }

        public bool Animated(Transform part)
        {
            return part != null && (
                (telescope != null && (part == telescope || part.IsChildOf(telescope)))
                || (airship != null && (part == airship || part.IsChildOf(airship))));
        }

        private void UpdateTether()
        {
            if (tether == null || airship == null)
            {
                return;
            }
            // The mooring anchor is given in the parent's local space; going through world space
            // brings it into the airship's local space, the same space as shipAnchor.
            var localMooring = airship.InverseTransformPoint(airship.parent.TransformPoint(mooringAnchor));
            var delta = shipAnchor - localMooring;
            // Centered between the two ends, facing from mooring to ship, with the z scale equal
            // to their distance; ends 4 units apart give a z scale of 4.
            tether.localPosition = (localMooring + shipAnchor) * 0.5f;
            tether.localRotation = Quaternion.LookRotation(delta, Vector3.up);
            tether.localScale = new Vector3(0.045f, 0.045f, delta.magnitude);
        }

        private void LateUpdate()
        {
            var age = Time.unscaledTime - started;
            if (telescope != null)
            {
                // Yaw sways within 34 degrees either side, one full cycle every 2π/0.08, about
                // 78.5 seconds.
                telescope.localRotation = Quaternion.Euler(
                    0,
                    Mathf.Sin(age * 0.08f) * 34,
                    0);
            }
            if (airship == null)
            {
                return;
            }
            if (game != null && checkedMonth != game.Pending)
            {
                checkedMonth = game.Pending;
                hasPassengers = checkedMonth?.town?.facilities != null
                    && checkedMonth.town.facilities.Any(f =>
                        f.buildingId == building.id
                        && f.connected
                        && !f.fireDamaged
                        && f.visits > 0);
            }
            var active = game != null
                && game.Phase == StudyPhase.Operating
                && hasPassengers
                && !building.fireDamaged;
            // Reset every frame, so it is true only when the route's sampled pose is airborne.
            Touring = false;
            var propAngle = age * 180f;
            if (active && TourRoute != null)
            {
                var progress = Mathf.Clamp01(game.Progress);
                var pose = TourRoute.Sample(progress);
                Touring = pose.airborne;
                // Weights the bob: 1 minus Ease of the fraction through the stretch before
                // CastOff, Ease of the fraction past Moored, and zero between them.
                var endFade = progress <= AirshipTourRoute.CastOff ? 1f - AirshipTourRoute.Ease(progress / AirshipTourRoute.CastOff)
                    : progress >= AirshipTourRoute.Moored ? AirshipTourRoute.Ease((progress - AirshipTourRoute.Moored) / (1f - AirshipTourRoute.Moored)) : 0f;
                airship.SetPositionAndRotation(
                    pose.position + Vector3.up * (Mathf.Sin(age * 0.52f) * 0.12f * endFade),
                    pose.rotation);
                // Spin follows progress rather than time: 32 × 720 degrees is 64 turns over the
                // whole tour.
                propAngle = progress * 32f * 720f;
            }
            else
            {
                airship.localPosition = airshipOrigin + Vector3.up * (
                    Mathf.Sin(age * 0.52f) * 0.12f);
                airship.localRotation = Quaternion.Euler(
                    0,
                    Mathf.Sin(age * 0.19f) * 1.3f,
                    Mathf.Sin(age * 0.31f) * 0.6f);
            }
            foreach (var part in propellers)
            {
                if (part != null)
                {
                    part.localRotation = Quaternion.Euler(propAngle, 0, 0);
                }
            }
            if (tether != null)
            {
                tether.gameObject.SetActive(!Touring);
            }
            if (!Touring)
            {
                UpdateTether();
            }
        }

        /// <summary>
        /// Starts as an empty array so the propeller loop has nothing to do before
        /// InitializeAirship runs.
        /// </summary>
        private Transform[] propellers = System.Array.Empty<Transform>();
    }
}
