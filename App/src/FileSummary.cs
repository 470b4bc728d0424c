/// <summary>
/// Totals files by Id for one icon index. Each distinct Id counts once and adds its Size, a
/// repeated Id changes nothing, and a missing Size adds 0.
/// </summary>
public sealed class FileSummary {
  private readonly int iconIndex;
  private ulong totalSize;
  private readonly System.Collections.Generic.HashSet<int> fileIds = new System.Collections.Generic.HashSet<int>();
  internal FileSummary(int iconIndex) {
    this.iconIndex = iconIndex;
  }

  public int IconIndex {
    get {
      return iconIndex;
    }
  }

  public int Count {
    get {
      return fileIds.Count;
    }
  }

  public bool HasFiles {
    get {
      return Count > 0;
    }
  }

  public ulong GetTotalSize() {
    return totalSize;
  }

  private void SetTotalSize(ulong value) {
    totalSize = value;
  }

  internal void AddFile(SytaRel.Models.DiskFile file) {
    // Adding Id 5 with size 100 twice gives Count 1 and a total of 100.
    if (fileIds.Add(((SytaRel.Models.DiskBase) file).Id)) {
      System.Nullable<ulong> size = ((SytaRel.Models.DiskBase) file).Size;
      SetTotalSize(GetTotalSize() + (size.HasValue ? size.GetValueOrDefault() : 0UL));
    }
  }
}
