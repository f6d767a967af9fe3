/*
 * Turns each TutorialData entry into a DataTutorial and returns them in input order; an empty list
 * gives an empty result.
 */
using UnityEngine;

using System.Collections.Generic;

public static class TutorialFactory
{
    public static List<Tutorial> CreateAll( List<TutorialData> data )
    {
        List<Tutorial> tutorials = new List<Tutorial>();

        for( int t = 0; t < data.Count; t++ )
        {
            tutorials.Add(CreateTutorialFromData(data[t]));
        }

        return tutorials;
    }

    static Tutorial CreateTutorialFromData( TutorialData tutorialData )
    {
        return new DataTutorial(tutorialData);
    }
}
