/// <summary>
/// Tutorial IDs that code refers to by name; each value is the TutorialID written in the
/// tutorial data.
/// </summary>
public static class TutorialIDs
{
    public static class ID
    {
        public const string FIRST_TIME_OFFER = "FIRST_TIME_OFFER";

        /// <summary>
        /// Reported to the NUF funnel and analytics in place of FIRST_TIME_OFFER.
        /// </summary>
        public const string FIRST_TIME_OFFER_NUF = "FIRST_TIME_OFFER_NUF";
    }
}
