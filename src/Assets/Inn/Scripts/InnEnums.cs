/*
 * Lists plot facility types, guest visit stages and overall game phases.
 */
namespace MountainInn
{
    public enum Facility { Empty, Room, Dining, Bath, Lounge }
    public enum GuestPhase { Arriving, CheckIn, Room, Dining, Bath, Lounge, Rest, Leaving, Done }
    public enum InnPhase { Title, Planning, Operating, Results }
}
