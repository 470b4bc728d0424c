/*
 * Keeps a DataGrid's column sort markers in a set state: each time the grid loads, and whenever
 * IsReset changes value, every column's SortDirection is cleared, then the first column whose
 * SortMemberPath matches this behavior's SortMemberPath gets SortDirection. Both triggers run the
 * same ResetSort routine, so SortMemberPath and SortDirection should hold their values before
 * either one fires.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TS.MvvmLight.Interactivity;
using System.ComponentModel;

namespace ValbeRia.Behaviors {
	/// <summary>
	/// DataGrid列的排序重置
	/// 目前发现有排序时，NewItemPlaceholder显示异常的bug，因此通过排序，再取消排序的操作，来恢复。
	/// </summary>
	public class DataGridSortResetBehavior : Behavior<DataGrid> {
		/// <summary>
		/// The callback runs only when the value actually changes, so a view model asks for another
		/// reset by toggling the flag; a change to true and a change to false both reset.
		/// </summary>
		public static readonly DependencyProperty IsResetProperty = DependencyProperty.Register(
			"IsReset", typeof(bool), typeof(DataGridSortResetBehavior), new PropertyMetadata(false, OnIsResetPropertyChanged));

		public static readonly DependencyProperty SortMemberPathProperty = DependencyProperty.Register(
			"SortMemberPath", typeof(string), typeof(DataGridSortResetBehavior), new PropertyMetadata(null));

		public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register(
			"SortDirection", typeof(ListSortDirection?), typeof(DataGridSortResetBehavior), new PropertyMetadata((object)null));

		public bool IsReset {
			get {
				return (bool)GetValue(IsResetProperty);
			}
			set {
				SetValue(IsResetProperty, value);
			}
		}

		public string SortMemberPath {
			get {
				return (string)GetValue(SortMemberPathProperty);
			}
			set {
				SetValue(SortMemberPathProperty, value);
			}
		}

		public ListSortDirection? SortDirection {
			get {
				return (ListSortDirection?)GetValue(SortDirectionProperty);
			}
			set {
				SetValue(SortDirectionProperty, value);
			}
		}

		protected override void OnAttached() {
			AssociatedObject.Loaded += ResetSort;
		}

		protected override void OnDetaching() {
			AssociatedObject.Loaded -= ResetSort;
		}

		private void ResetSort(object sender, RoutedEventArgs e) {
			try {
				//首先恢复正常排序
				foreach (DataGridColumn column in AssociatedObject.Columns) {
					column.SortDirection = null;
				}
				// With a blank SortMemberPath, the loop above leaves every column unsorted and
				// nothing is reapplied; a null SortDirection likewise leaves the matched column
				// unsorted.
				if (!string.IsNullOrWhiteSpace(SortMemberPath)) {
					var sortColumn = AssociatedObject.Columns.FirstOrDefault(IsSortColumn);
					//再进行指定的排序
					if (sortColumn != null) {
						sortColumn.SortDirection = SortDirection;
					}
				}
			} catch {
			}
		}

		private static void OnIsResetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			try {
				DataGridSortResetBehavior behavior = d as DataGridSortResetBehavior;
				// Before attachment AssociatedObject is null, so an IsReset change set ahead of
				// attaching resets nothing; the Loaded handler covers that case once the grid
				// loads.
				if (behavior == null || behavior.AssociatedObject == null) {
					return;
				}
				if (e.Property == IsResetProperty) {
					behavior.ResetSort(null, null);
				}
			} catch {
			}
		}
		private bool IsSortColumn(DataGridColumn c) {
			var column = c;
			// Plain string equality, so the match is case-sensitive.
			return column.SortMemberPath == SortMemberPath;
		}
	}
}
