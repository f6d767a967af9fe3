/// <summary>
/// Four SerializableDatabase subclasses, one per trap definition type, each adding only a constant
/// resource path for its data file.
/// </summary>
public class TrapDatabase : SerializableDatabase<TrapDefinition> {
    public const string ResourcesDataFile = "Data/TrapDatabase";

}

public class TrapChargeDatabase : SerializableDatabase<TrapChargeDefinition> {
    public const string ResourcesDataFile = "Data/TrapChargeDatabase";

}

public class TrapRetriggerDatabase : SerializableDatabase<TrapRetriggerDefinition> {
    public const string ResourcesDataFile = "Data/TrapRetriggerDatabase";

}


/// <summary>
/// Its rows carry a location, a weight and a first-time weight per trap ID.
/// </summary>
public class TrapUnlockDatabase : SerializableDatabase<TrapUnlockDefinition> {
    public const string ResourcesDataFile = "Data/TrapUnlockDatabase";

}
