using System.Collections;

namespace MelriLor.Store
{
    /// <summary>
    /// Fetches the latest catalogue definition and hands it to the catalogue's Load; run as a
    /// coroutine.
    /// </summary>
    public interface IProductCatalogueDownloader
    {
        IEnumerator Download();
    }
}
