/// <summary>
/// Plain mutable record of a sequence number, payload bytes, timestamp and flags. Payload keeps the
/// array reference it is given, so later changes to that array show through.
/// </summary>
internal sealed class ProcessingState : StateBase {
  private int sequence;
  private byte[] payload;
  private long timestamp;
  private int flags;

  public int Sequence {
    get {
      return sequence;
    }
    set {
      sequence = value;
    }
  }

  public byte[] Payload {
    get {
      return payload;
    }
    set {
      payload = value;
    }
  }

  public long Timestamp {
    get {
      return timestamp;
    }
    set {
      timestamp = value;
    }
  }

  public int GetFlags() {
    return flags;
  }

  public void SetFlags(int value) {
    flags = value;
  }
}
