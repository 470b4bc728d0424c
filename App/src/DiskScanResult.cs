/*
 * Carries one scan's results: total size and file count, the file list, the scan context and two
 * promo fields, all settable.
 */
using System.Collections.Generic;
using App;
using SytaRel.Models;

public sealed class DiskScanResult
{
    private List<DiskFile> files;

    public ulong FileSize { get; set; }

    public ulong FileCount { get; set; }

    public List<DiskFile> GetFiles()
    {
        return files;
    }

    public void SetFiles(List<DiskFile> value)
    {
        files = value;
    }

    public ScanContext Status { get; set; }

    public PromoCategory Type { get; set; }

    public PromoPlacement Source { get; set; }
}
