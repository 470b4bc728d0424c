/*
 * Attached properties let a GroupItem act as a tri-state check box for its CollectionViewGroup of
 * DiskBaseWrapper items. Changing IsEnabled on a GroupItem does three things: it registers the
 * item in a shared static map keyed by the group's Name, it hooks Unloaded so the entry is dropped
 * when that same container goes away, and it computes IsGroupChecked from the group's items.
 * Callers then use SetAllSelected or SetItemSelected to push or recompute the state; both act only
 * when the first item of the group they look at is a DiskFile with the requested FileScanType.
 * Clear empties the map. The callbacks and the SetAllSelected, SetItemSelected and Clear methods
 * swallow any exception.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SytaRel.Helper;
using SytaRel.Models;

namespace ValbeRia.Behaviors
{
    /// <summary>
    /// 为自带 GroupItem 控件拓展附加属性，用于实现组筛选功能
    /// </summary>
    public static class GroupItemBehvior
    {
        /// <summary>
        /// Any change of this value, to true or to false, runs TagValueChanged and registers the
        /// item again; the value itself is never read there.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled",
                typeof (bool),
                typeof (GroupItemBehvior),
                new PropertyMetadata(false, TagValueChanged));

        /// <summary>
        /// Nullable so it can carry three states: true when all items are checked, null when only
        /// some are, false when none are or the group is empty; the default is false.
        /// </summary>
        public static readonly DependencyProperty IsGroupCheckedProperty =
            DependencyProperty.RegisterAttached("IsGroupChecked",
                typeof (bool?),
                typeof (GroupItemBehvior),
                new PropertyMetadata(false));

        /// <summary>
        /// Maps a group's Name to the GroupItem that registered it, shared by every GroupItem using
        /// this behavior; a later registration under the same name replaces the earlier one.
        /// </summary>
        private static readonly SafeDictionary<object, GroupItem> groupItemMap = new SafeDictionary<object, GroupItem>();

        // GroupItem 是否可用（即绑定组信息是否可用）
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        // 组项目是否被选中
        public static bool? GetIsGroupChecked(DependencyObject obj)
        {
            return (bool?) obj.GetValue(IsGroupCheckedProperty);
        }

        public static void SetIsGroupChecked(DependencyObject obj, bool? value)
        {
            obj.SetValue(IsGroupCheckedProperty, value);
        }

        private static void TagValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var groupItem = obj as GroupItem ?? obj as GroupItem;
                if (groupItem == null)
                    return;

                // A GroupItem whose DataContext is not a CollectionViewGroup is left unregistered
                // and gets no Unloaded handler.
                var group = groupItem.DataContext as CollectionViewGroup;
                if (group == null) // 数据上下文不是组信息
                    return;

                // Removing before adding keeps exactly one handler attached when the property
                // changes more than once on the same item.
                groupItem.Unloaded -= GroupUnloaded;
                groupItem.Unloaded += GroupUnloaded;

                // GroupUnloaded and the lookup methods read the group back from Tag rather than
                // from DataContext.
                groupItem.Tag = group;
                // Groups with a null Name are not mapped and get no initial state.
                if (group.Name != null)
                {
                    groupItemMap[group.Name] = groupItem;
                    // 筛选更新时进行一次初始化
                    UpdateSelectState(groupItem, group);
                }
            }
            catch
            {
                // ignored
            }
        }

        private static void GroupUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var groupItem = sender as GroupItem ?? sender as GroupItem;
                if (groupItem == null)
                    return;

                // The handler detaches itself first, so a reloaded item stays unregistered until
                // IsEnabled changes again.
                groupItem.Unloaded -= GroupUnloaded;
                var group = groupItem.Tag as CollectionViewGroup;
                if (group == null)
                    return;

                if (group.Name != null)
                {
                    GroupItem _groupItem;
                    // The entry is removed only if it still points to this container; if a newer
                    // GroupItem has registered under the same name, its entry is kept.
                    if (groupItemMap.TryGetValue(group.Name, out _groupItem) &&
                        ReferenceEquals(groupItem, _groupItem))
                    {
                        GroupItem tmpItem;
                        groupItemMap.TryRemove(group.Name, out tmpItem);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns the group stored in the mapped item's Tag, or null for a null or unknown name.
        /// </summary>
        public static CollectionViewGroup GetCollectionViewGroup(string groupName)
        {
            if (groupName == null)
                return null;

            if (!groupItemMap.ContainsKey(groupName))
                return null;

            return groupItemMap[groupName].Tag as CollectionViewGroup;
        }

        public static GroupItem GetGroupItem(object groupName)
        {
            if (groupName == null)
                return null;

            return !groupItemMap.ContainsKey(groupName) ? null : groupItemMap[groupName];
        }

        /// <summary>
        /// 对所有组项目和组内项目进行筛选（组内某项目选中状态将会更新组项目选中状态）
        /// </summary>
        public static void SetAllSelected(bool? isChecked, FileScanType type)
        {
            try
            {
                // Any one mapped group serves as the sample: its first item decides whether the
                // scan type matches, and on a match every mapped GroupItem gets isChecked.
                var group = groupItemMap.Values.FirstOrDefault()?.Tag as CollectionViewGroup;
                if (group == null)
                    return;

                // An empty sample group makes Items[0] throw, and the catch then leaves every
                // group unchanged.
                if ((group.Items[0] as DiskBaseWrapper)?.DiskData is DiskFile item && item.ScanType == type)
                {
                    foreach (var name in groupItemMap.Keys)
                    {
                        // Only the group flags are written here; the items' IsChecked is not
                        // touched in this class.
                        SetIsGroupChecked(groupItemMap[name], isChecked);
                    }
                }
            }
            catch
            {
                //ignored
            }
        }

        /// <summary>
        /// 对指定组项目和组内项目进行筛选（组内某项目选中状态将会更新组项目选中状态）
        /// </summary>
        public static void SetItemSelected(string groupName, FileScanType type)
        {
            try
            {
                if (groupName != null && groupItemMap.ContainsKey(groupName))
                {
                    var groupItem = groupItemMap[groupName];
                    var group = groupItem.Tag as CollectionViewGroup;
                    if (group == null)
                        return;

                    // Recomputes the state from the items, but only when this group's first item
                    // is a DiskFile of the given scan type.
                    if ((group.Items[0] as DiskBaseWrapper)?.DiskData is DiskFile item && item.ScanType == type)
                    {
                        UpdateSelectState(groupItem, group);
                    }
                }
            }
            catch
            {
                //ignored
            }
        }

        /// <summary>
        /// Example: with 3 items of which 2 are checked, All fails and Any succeeds, so the group
        /// becomes null (indeterminate). An item that is not a DiskBaseWrapper counts as unchecked.
        /// </summary>
        private static void UpdateSelectState(GroupItem groupItem, CollectionViewGroup group)
        {
            if (groupItem == null || group == null)
            {
                return;
            }
            //  更新选择状态，当组内项目全部选中则表示组项目选中，
            // 部分选择组内项目则表示不确定，
            // 没选择任何组内项目则表示未选中
            if (group.ItemCount > 0)
            {
                if (group.Items.All(item =>
                {
                    var diskWrapper = item as DiskBaseWrapper;
                    if (diskWrapper != null)
                        return diskWrapper.IsChecked == true;
                    else
                        return false;
                }))
                {
                    SetIsGroupChecked(groupItem, true);
                }
                else if (group.Items.Any(item =>
                {
                    var diskWrapper = item as DiskBaseWrapper;
                    if (diskWrapper != null)
                        return diskWrapper.IsChecked == true;
                    else
                        return false;
                }))
                {
                    SetIsGroupChecked(groupItem, null);
                }
                else
                {
                    SetIsGroupChecked(groupItem, false);
                }
            }
            else
            {
                // An empty group is shown as unchecked, whereas All on no items would otherwise
                // report it as fully checked.
                SetIsGroupChecked(groupItem, false);
            }
        }

        public static void Clear()
        {
            try
            {
                // Drops all registrations; the Unloaded handlers stay attached and later find
                // nothing to remove.
                groupItemMap?.Clear();
            }
            catch
            {
                // ignored
            }
        }
    }
}
