/*
 * Holds a folder shortcut type and its display text for binding. Only a change to Text raises a
 * change notice, and Clone copies both values into a new item.
 */
using App;
using TS.MvvmLight;

public sealed class BindableItem : BindBase
{
  private FolderShortcut type;
  private string text;

  public FolderShortcut Type
  {
    get
    {
      return this.type;
    }
    set
    {
      this.type = value;
    }
  }

  public string Text
  {
    get
    {
      return this.text;
    }
    set
    {
      if (!(this.text != value))
        return;
      this.text = value;
      RaisePropertyChanged(RuntimeGuard.dpy(2051034294));
    }
  }

  public BindableItem Clone()
  {
    BindableItem item = new BindableItem();
    item.Text = this.Text;
    item.Type = this.Type;
    return item;
  }
}
