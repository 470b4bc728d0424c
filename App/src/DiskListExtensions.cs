/*
 * Finds where to insert a folder into an already sorted list by binary search, either through a
 * comparer or by descending Count, and cuts item names and extensions to short prefixes. The
 * searches never change the list; callers insert at the returned index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SytaRel.Models;

/// <summary>
/// Set all extensions in the same namespace, so that it can be called more conveniently.
/// </summary>
public static class DiskListExtensions
{
   private static readonly FolderSortComparer folderComparer = new FolderSortComparer { SortDirection = -1 };

   public static int FindInsertPosition(this IList<DiskFolder> list, DiskFolder folder)
   {
     // A null or empty list gives 0 without calling the comparer.
     return !(list == null || list.Count == 0) ? FindInsertPosition(list, folder, folderComparer) : 0;
   }

   //二分法 定位插入位置 [不修改原列表]
   public static int FindInsertPosition<T>(IList<T> list, T item, IComparer<T> comparer)
   {
     int low = 0;
     int high = list.Count - 1;
     while (low <= high)
     {
       int mid = low + (high - low) / 2;
       int result = comparer.Compare(list[mid], item);
       if (result == 0)
       {
         // On a match, it returns the slot just after whichever equal element the search landed
         // on.
         return mid + 1;
       }
       else if (result < 0)
       {
         low = mid + 1;
       }
       else
       {
         high = mid - 1;
       }
     }

     // With no match, low ends at the first element that compares greater. For values [1,3,5] and
     // item 4, low moves to 2, high drops to 1, and 2 is returned.
     return low;
   }
  /// <summary>
  /// 降序排列 返回插入位置
  /// </summary>
  public static int FindPositionByCount(this IList<DiskFolder> list, DiskFolder folder)
    {
      if (list == null || list.Count == 0)
      {
        return 0;
      }
      #region 二分法


      int low = 0;
      int high = list.Count - 1;
      
      while (low <= high)
      {
        int mid = low + (high - low) / 2;
        if (list[mid].Count == folder.Count)
        {    
          return mid + 1;
        }
        else if (list[mid].Count > folder.Count)
        {
          // The list runs by Count descending, so larger counts sit to the left. For counts
          // [9,5,2] and a folder of 4, the search returns 2.
          low =  mid + 1;
        }
        else
        {
          high = mid - 1; 
        }
      }

      return low;
       #endregion
    }

  public static string GetNamePrefix(this DiskBase item)
    {
      if (item is null || item.FileName is null)
      {
        return null;
      }

      // Names of ten characters or fewer come back whole.
      return item.FileName.Length <= 10 ? item.FileName : item.FileName.Substring(0, 10);
    }

    public static string GetExtensionPrefix(this DiskBase item)
    {
      if (item is null || item.Extension is null)
      {
        return null;
      }

      string extension = item.Extension;
      return extension.Length <= 6 ? extension : extension.Substring(0, 6);
    }
}
