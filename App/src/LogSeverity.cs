/// <summary>One-time notices remembered in the registry (RegistryStore.MarkFlag/ReadFlag).</summary>
public enum LogSeverity
{
    Warning,
    AiRepairGuide
}
