/// <summary>
/// Holds a timeout in seconds, a server name and a RepairQueue. Each is read by a parameterless
/// method and written by a same-named overload; no value is checked.
/// </summary>
public sealed class ConnectionSettings
{
  private int timeoutSeconds;
  private string serverName;
  private RepairQueue options;

  public int TimeoutSeconds()
  {
    return timeoutSeconds;
  }

  public void TimeoutSeconds(int value)
  {
    this.timeoutSeconds = value;
  }

  public string ServerName()
  {
    return serverName;
  }

  public void ServerName(string value)
  {
    this.serverName = value;
  }

  public RepairQueue Options()
  {
    return options;
  }

  public void Options(RepairQueue value)
  {
    this.options = value;
  }
}
