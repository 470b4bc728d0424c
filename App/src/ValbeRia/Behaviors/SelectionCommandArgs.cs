using System.Collections;

namespace ValbeRia.Behaviors
{
    /// <summary>
    /// What a selection change did.
    /// </summary>
    public enum SelectionOperation
    {
        None,
        Set,
        Update,
        Toggle,
        Range,
        ContextSelect,
        Clear
    }

    /// <summary>
    /// One selection change as DragSelectBehavior sends it to its SyncCommand.
    /// </summary>
    public sealed class SelectionCommandArgs
    {
        public SelectionCommandArgs(SelectionOperation operation, IList updateItems, IList addItems, IList removeItems, IList clearItems, object selectedItem)
        {
            Operation = operation;
            UpdateItems = updateItems;
            AddItems = addItems;
            RemoveItems = removeItems;
            ClearItems = clearItems;
            SelectedItem = selectedItem;
        }

        public SelectionOperation Operation { get; }
        public IList UpdateItems { get; }
        public IList AddItems { get; }
        public IList RemoveItems { get; }
        public IList ClearItems { get; }
        public object SelectedItem { get; }
    }
}
