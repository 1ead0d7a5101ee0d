/*
 * How VehiclePathFollowing picks the next waypoint once the current one is reached: in list order,
 * back and forth along the list, or at random.
 */
namespace Assets.Scripts.Environment.VehicleMovements
{
    // Modo de selección del siguiente waypoint
    public enum WaypointSelectionMode
    {
        Sequential,
        PingPong,
        Random
    }
}
