using System;

namespace Clicker.Core
{
    /// <summary>
    /// Describes a frame of time that will be used to calculate elapsed time on OnMultiply
    /// </summary>
    public struct MultiplierElapsedTimeFrame
    {
        /// <summary>
        /// The time the multiplier is occuring.
        /// Time since UnixTimeStamp
        /// </summary>
        public double Now;

        /// <summary>
        /// How much time has accumulated since the last multiplier update. Can be less than iteration interval
        /// </summary>
        public double AccumulatedTime;

        /// <summary>
        /// How often the object should be updated
        /// </summary>
        public double IterationInterval;

        /// <summary>
        /// How many times the object would have normally updated in their lifetime due to their iteration interval
        /// We clamp this so that it doesnt exceed the number of updates required to reach target state
        /// </summary>
        public double IterationCount;

        /// <summary>
        /// Takes this frame and determines how many iterations should occur between the time range that was provided.
        /// </summary>
        /// <param name="rangeStartTime"></param>
        /// <param name="rangeEndTime"></param>
        /// <returns></returns>
        public double DetermineNumberOfIterationsBetween(double rangeStartTime, double rangeEndTime)
        {
            // Start with every iteration of the frame, then remove those falling outside the
            // range.
            double numberOfIterationsInRange = IterationCount;

            // The first iteration lands one interval after the last update. Example: Now 100,
            // accumulated 3, interval 5 gives 102.
            double timeAtFirstIteration = Now - AccumulatedTime + IterationInterval;
            // Example: count 4 from 102 every 5 gives a last iteration at 117.
            double timeOfLastIteration = timeAtFirstIteration + (IterationInterval * (IterationCount - 1));

            if (timeAtFirstIteration < rangeStartTime)
            {
                double timeShortOfStart = rangeStartTime - timeAtFirstIteration;
                // Drops those before the start. Example: start 110 from 102 is 8 short, ceil(8/5)
                // is 2, leaving 112 onward.
                numberOfIterationsInRange -= Math.Ceiling(timeShortOfStart / IterationInterval);
            }
            else
            {
                // fits the profile range, dont change anything

            }

            if (timeOfLastIteration > rangeEndTime)
            {
                double timeOverEnd = timeOfLastIteration - rangeEndTime;
                // Drops those after the end. Example: end 114 with last 117 is 3 over, ceil(3/5)
                // is 1, removing 117.
                numberOfIterationsInRange -= Math.Ceiling(timeOverEnd / IterationInterval);
            }
            else
            {
                // fits the profile range, dont change anything
            }

            // Never negative when the range misses every iteration.
            return numberOfIterationsInRange > 0 ? numberOfIterationsInRange : 0;
        }
    }
}
