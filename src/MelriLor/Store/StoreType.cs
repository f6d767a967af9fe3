namespace MelriLor.Store
{
    /// <summary>
    /// The stores a product can be sold on. The member names are the keys of a product's store
    /// identifiers in catalogue definitions.
    /// </summary>
    public enum StoreType
    {
        GooglePlay,
        iTunesConnect,
        Amazon
    }
}
