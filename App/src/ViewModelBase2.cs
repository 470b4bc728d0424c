using TS.MvvmLight;
using TS.MvvmLight.Command;

/// <summary>
/// Base of the page view models that follow their view: the view's Loaded runs LoadedCommand
/// (OnInitialized the first time, then the activation hooks), its Unloaded runs UnloadedCommand.
/// </summary>
public abstract class ViewModelBase2 : ViewModelBase
{
    private bool _isInitialized;

    public DelegateCommand LoadedCommand => new DelegateCommand(Activate);

    public DelegateCommand UnloadedCommand => new DelegateCommand(OnDeactivated);

    public void Activate()
    {
        if (!_isInitialized)
        {
            _isInitialized = true;
            OnInitialized();
        }
        OnActivated();
        OnPageLoaded();
    }

    protected virtual void OnInitialized()
    {
    }

    protected virtual void OnActivated()
    {
    }

    /// <summary>
    /// The page's per-load hook, run after OnActivated.
    /// </summary>
    protected virtual void OnPageLoaded()
    {
    }

    protected virtual void OnDeactivated()
    {
    }
}
