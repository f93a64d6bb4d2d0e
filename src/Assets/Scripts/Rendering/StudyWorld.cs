/*
 * Declares the nested data types that the rest of StudyWorld works on: the stages and progress of
 * a cable-car ride, road vehicles and their passengers, the facility uses and per-walker state,
 * and saved camera views. Apart from the ride stages, each nested type is a plain holder of public
 * fields with no methods, so every rule about them lives in the code that fills and reads them. A
 * TransportVehicle keeps a list of TransportPassenger objects, and each passenger also holds its
 * vehicle. An Actor stores Use records in dictionaries keyed by int.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DralaRo
{
    public sealed partial class StudyWorld : MonoBehaviour
    {
        /// <summary>
        /// Values follow declaration order, from Approach as 0 to Complete as 6, so inserting a
        /// member renumbers every member after it.
        /// </summary>
        private enum CableRideStage
        {
            Approach,
            Waiting,
            Boarding,
            Flight,
            Disembarking,
            Alighting,
            Complete
        }

        private sealed class CableRide
        {
            public DralaRo.StudyWorld.CableLine line;
            public DralaRo.StudyWorld.CableCabin vehicle;
            /// <summary>
            /// Uses the null-conditional operator, so this yields null rather than throwing while
            /// no vehicle is assigned.
            /// </summary>
            public Transform cabin
            {
                get
                {
                    return vehicle?.root;
                }
            }
            public Vector3 start;
            public Vector3 goal;
            public float elapsed;

            public int step;
            public int ticket;
            public bool reverse;
            public bool completed;
            public bool walking;
            public DralaRo.StudyWorld.CableTransfer boarding;
            public DralaRo.StudyWorld.CableTransfer alighting;
            public DralaRo.StudyWorld.CableRideStage stage;
        }

        private sealed class TransportPassenger
        {
            public DralaRo.StudyWorld.Actor actor;
            public DralaRo.StudyWorld.TransportVehicle vehicle;
            public Vector3Int node;
            public bool released;
            public bool returned;
            public float releaseAt;
        }

        private sealed class TransportVehicle
        {
            public Transform root;
            public Transform label;
            public Transform[] wheels;
            public Transform[] steering;
            public RoadTransportConnection connection;
            /// <summary>
            /// Only this list starts allocated; the path lists below start null until code assigns
            /// them.
            /// </summary>
            public List<TransportPassenger> passengers = new();
            public List<Vector3> incoming;
            public List<Vector3> outgoing;
            public List<Vector3> parkingIn;
            public List<Vector3> parkingReverse;
            public List<Vector3> parkingOut;
            public List<Vector3> passengerPath;
            /// <summary>
            /// Starts at -1 rather than 0, so a new vehicle does not begin holding slot 0.
            /// </summary>
            public int parkingSlot = -1;
            /// <summary>
            /// The state is a plain string compared by value, so any spelling change must match at
            /// every comparison.
            /// </summary>
            public string state = "Arriving";
            public float speed;
            public int step;
            public float elapsed;
            public float delay;
            public float turn;
            public float travelled;
            public float distance;
            public Vector3 turnCenter;
            public Vector3 forward;
            public Vector3 right;
        }

        private sealed class Use
        {
            public bool indoors;
            public float duration;
            /// <summary>
            /// Derived rather than stored: a seatHeight of 0.45 gives true, and the default of -1
            /// gives false. A height of exactly 0 still counts as sitting.
            /// </summary>
            public bool sit
            {
                get
                {
                    return seatHeight >= 0f;
                }
            }
            public float seatHeight = -1f;
            public Vector3 facing;
            public int buildingId;
            public int slot;
            public int floor;

            public GuestPose pose;
            public bool genderGate;
        }

        private sealed class Actor
        {
            public GameObject model;
            public bool inLift;
            public bool inRopeway;
            public int step;
            public float wait;
            public float offset;
            public float returnGap;
            public List<Vector3> route = new();
            public Dictionary<int, Use> uses = new();
            public Dictionary<int, int> indoorSteps = new();
            /// <summary>
            /// These readonly collections can be cleared or filled but never replaced.
            /// </summary>
            public readonly HashSet<int> walkingSteps = new();
            public readonly Dictionary<int, Use> entryUses = new();
            public readonly Dictionary<int, Use> exitUses = new();
            public Renderer[] renderers;
            public InnGuestMotion motion;
            public bool dayVisitor;
            public bool usingFacility;
            public bool visitor;
            public bool initiallyInside;
            public bool waitingArrival;
            public Use activeUse;
            public Use departingUse;
            public Vector3 departureOrigin;
            public GuestProfile guest;
            public WalkingParty party;
            public int partySlot;
            public int walkLap;
            public Use insideVisit;
            public int waitingFacility;
            public int crowdOrder;
            public Vector3 framePosition;
        }

        /// <summary>
        /// As a struct, a bookmark is copied on assignment, so changing a copy leaves the stored
        /// view unchanged.
        /// </summary>
        private struct ViewBookmark
        {
            public Vector3 pan;
            public float yaw;
            public float zoom;
            public float fov;
            public float near;
            public float far;
            public int floor;
            public int selected;
            public bool interior;
            public bool orthographic;
        }
    }
}
