/// <summary>
/// Hands one loader to every registered observable in list order, and each one loads its own data
/// from it.
/// </summary>
public class DataManager : ObservableManager<DataManager, IDataLoadable>
{
    public void LoadData(IDataLoader loader)
    {
        for (int i = 0; i < m_observables.Count; i++)
        {
            m_observables[i].LoadData(loader);
        }
    }
}
