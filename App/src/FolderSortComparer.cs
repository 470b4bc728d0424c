/*
 * Orders folders by name prefix, ignoring case, scaled by SortDirection; with 1 nulls sort first,
 * and with -1 both the order and the null placement reverse.
 */
using System.Collections.Generic;
using SytaRel.Models;

public sealed class FolderSortComparer : IComparer<DiskFolder>
{
    public int SortDirection { get; set; }

    public int Compare(DiskFolder x, DiskFolder y)
    {
        if ((object)x == null && (object)y == null)
        {
            return 0;
        }
        if ((object)x == null)
        {
            return SortDirection * -1;
        }
        if ((object)y == null)
        {
            return SortDirection;
        }
        return SortDirection * string.Compare(DiskListExtensions.GetNamePrefix(x), DiskListExtensions.GetNamePrefix(y), true);
    }
}
