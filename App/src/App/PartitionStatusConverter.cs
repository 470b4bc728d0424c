/*
 * Maps a DiskPartition to the PartitionState used for display, and any other value to Normal. The
 * checks run in order: a BitLocker partition locked with no access is Locked even if it is lost, a
 * lost partition is Unallocated, and then the file system type decides. The listed readable types
 * are Normal, while the listed unsupported types and any type not listed at all are Damaged.
 */
using System;
using System.Windows.Data;
using SytaRel.Models;

namespace App
{
	/// <summary>
	/// 分区风格
	/// </summary>
	public sealed class PartitionStatusConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value is DiskPartition diskPartition))
			{
				return PartitionState.Normal;
			}

			if (diskPartition.BitLockerStatus == BitLockerStatus.LockedAndNoAccess)
			{
				return PartitionState.Locked;
			}

			if (diskPartition.IsLostPartition)
			{
				return PartitionState.Unallocated;
			}

			switch (diskPartition.SystemType)
			{
				case FileSystemType.NTFS:
				case FileSystemType.FAT12:
				case FileSystemType.FAT16:
				case FileSystemType.FAT32:
				case FileSystemType.FAT64:
				case FileSystemType.EXT2:
				case FileSystemType.Reiserfs:
				case FileSystemType.Unallocated:
					return PartitionState.Normal;

				case FileSystemType.Uninitialized:
				case FileSystemType.UFS:
				case FileSystemType.XFS:
				case FileSystemType.APFS:
				case FileSystemType.APFS_CS:
				case FileSystemType.APFS_Encrypted:
				case FileSystemType.Unknown:
					return PartitionState.Damaged;
			}
			return PartitionState.Damaged;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}
}
