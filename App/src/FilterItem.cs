using System.Collections.Generic;
using System.Linq;
using SytaRel.Models.Filter;

/// <summary>
/// The filter groups of the results page.
/// </summary>
public enum FilterType : byte
{
    Status,
    Type,
    ModifyTime,
    Size,
    Tags,
}

/// <summary>
/// One group of the filter panel: its kind and the choices it holds.
/// </summary>
public sealed class FilterItem
{
    public FilterType FilterType { get; set; }
    public object Condition { get; set; }
}

/// <summary>
/// The choices of one filter group; a click toggles a choice.
/// </summary>
public class CommonFilterCondition<T> where T : FilterBase
{
    public List<T> Items { get; set; }

    public bool HasCheckedItems => Items != null && Items.Any(a => a.IsChecked != false);

    public virtual void Checked(T item)
    {
        item.IsChecked = item.IsChecked != true;
    }

    public virtual void ResetChecked()
    {
        Items?.ForEach(a => a.IsChecked = false);
    }
}

/// <summary>
/// Choices with named sub-choices: a choice sets all its sub-choices, a sub-choice sets its
/// choice to checked, unchecked or partly checked (null).
/// </summary>
public class ChildFilterCondition<T> : CommonFilterCondition<T> where T : ChildFilterBase
{
    public override void Checked(T item)
    {
        base.Checked(item);
        item.Children?.ForEach(a => a.IsChecked = item.IsChecked);
    }

    public void Checked(NameFilter child)
    {
        child.IsChecked = child.IsChecked != true;
        ChildFilterBase parent = child.Parent as ChildFilterBase;
        if (parent?.Children == null)
        {
            return;
        }
        int checkedCount = parent.Children.Count(a => a.IsChecked == true);
        parent.IsChecked = checkedCount == parent.Children.Count ? true : (checkedCount == 0 ? false : (bool?)null);
    }

    public override void ResetChecked()
    {
        base.ResetChecked();
        Items?.ForEach(a => a.Children?.ForEach(c => c.IsChecked = false));
    }

    public void ResetVisiable()
    {
        Items?.ForEach(a =>
        {
            a.IsVisiable = true;
            a.VisiableCount = a.Children != null ? a.Children.Count : 0;
            a.Children?.ForEach(c => c.IsVisiable = true);
        });
    }
}
