namespace MelriLor.Advertising
{
    /// <summary>
    /// What a provider answers when asked to cache an ad.
    /// </summary>
    public enum CacheAdResponse
    {
        SendingRequest,
        RequestStillInProgress,
        AdAlreadyCached,
        NotSupported
    }
}
