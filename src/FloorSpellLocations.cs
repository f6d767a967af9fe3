/*
 * Hands out one shared FloorSpellLocation per environment and room pair. Each one is created on
 * first request and cached in a static two-level dictionary for the life of the program, so
 * repeated calls with the same pair return the same object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FloorSpellLocations
{
    // [Environment][Room]
    private static Dictionary<int, Dictionary<int, FloorSpellLocation>> s_allFloors                               =  new Dictionary<int, Dictionary<int, FloorSpellLocation>>();

    public static FloorSpellLocation GetLocation(int environment, int room)
    {
        Dictionary<int, FloorSpellLocation> forEnvironment;
        if (s_allFloors.TryGetValue(environment, out forEnvironment) == false)
        {
            forEnvironment                             =  new Dictionary<int, FloorSpellLocation>();
            s_allFloors[environment]                   =  forEnvironment;
        }

        FloorSpellLocation location;
        if (forEnvironment.TryGetValue(room, out location) == false)
        {
            // The constructor takes the room first, then the environment.
            location                                   =  new FloorSpellLocation(room, environment);
            forEnvironment[room]                       =  location;
        }

        return location;
    }
}
