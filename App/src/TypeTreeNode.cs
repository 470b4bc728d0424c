/*
 * Tree node holding a PreviewState and an expansion flag; Type sets its field without any change
 * notification.
 */
using System;

using App;

using SytaRel.Models;

public sealed class TypeTreeNode : BindBase
{
    #region Field
    private PreviewState _type;
    private bool _isExpanded = false;

    #endregion

    #region Property
    public PreviewState Type
    {
        get => _type;
        set => _type = value;
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // The equality guard raises IsExpanded only on a real change, so setting the same
            // value notifies nothing.
            if (this._isExpanded != value)
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }
    } 
    #endregion
}
