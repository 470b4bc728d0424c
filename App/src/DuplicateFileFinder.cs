using System;
using System.Collections.Generic;
using App;
using SytaRel.Helper;
using SytaRel.Models;
using ValbeRia.Models;

/// <summary>
/// Finds, among the found files, the ones like the previewed file: copies under the same name
/// (Copy), and files of the same extension and size, that is most likely the same content
/// (Content).
/// </summary>
public static class DuplicateFileFinder
{
    /// <summary>
    /// Ids in checkedIds come back checked. Returns null when the preview was cancelled meanwhile.
    /// </summary>
    public static List<FileListItem> FindSimilarFiles(PreviewDiskFile preview, IEnumerable<int> fileIds, Dictionary<int, bool> checkedIds)
    {
        var source = preview?.DiskFile;
        if (source == null || fileIds == null)
            return null;
        var result = new List<FileListItem>();
        foreach (var id in fileIds)
        {
            if (preview.IsCanceled)
                return null;
            if (id == source.Id || !DataParseHelper.FileDic.TryGetValue(id, out DiskFile file) || file == null)
                continue;
            var reason = CopyMode.None;
            if (string.Equals(file.FileName, source.FileName, StringComparison.OrdinalIgnoreCase))
                reason = CopyMode.Copy;
            else if (source.Size > 0 && file.Size == source.Size && string.Equals(file.Extension, source.Extension, StringComparison.OrdinalIgnoreCase))
                reason = CopyMode.Content;
            if (reason == CopyMode.None)
                continue;
            result.Add(new FileListItem
            {
                ParentFileId = source.Id,
                DiskFile = file,
                Reason = reason,
                IsPreviewChecked = checkedIds != null && checkedIds.ContainsKey(id)
            });
        }
        return result;
    }
}
