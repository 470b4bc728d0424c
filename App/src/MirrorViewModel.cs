/*
 * Backs an image-recovery view with three commands. Cancel sends the close-tips message.
 * Make-image cancels first and then invokes the MirrorAction callback set by the owner. Add-image
 * asks for an .img, .bin or .zip file and passes it to the scan pipe client. Both image commands
 * report an analytics click.
 */
using System;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;

/// <summary>
/// 镜像文件恢复视图绑定类
/// </summary>
public sealed class MirrorViewModel : ViewModelBase
{
    #region .CommandManager : 命令管理器
    /// <summary>
    /// 取消命令
    /// </summary>
    public DelegateCommand ExecuteCancel
    {
        get
        {
            // Every read of the property builds a new command instance, so holders of an earlier
            // instance never see the same object again.
            return new DelegateCommand(() =>
            {
                // The same value is both payload and token, so only recipients registered for that
                // token receive it.
                Messenger.Default.Send(ViewAction.CancelTipsType, ViewAction.CancelTipsType);
            });
        }
    }

    /// <summary>
    /// 制作镜像命令
    /// </summary>
    public DelegateCommand ExecuterSelectMirror
    {
        get
        {
            return new DelegateCommand(() =>
            {
                ExecuteCancel.Execute();
                // When no callback is set, the command only closes the tips and reports analytics.
                if (MirrorAction != null)
                    MirrorAction();

                AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.ImageRecovery, AnalyticsEvent.ImageRecovery_Click_MakeImage, null);


            });
        }
    }

    /// <summary>
    /// 添加镜像命令
    /// </summary>
    public DelegateCommand ExecuterImportMirror
    {
        get
        {
            return new DelegateCommand(() =>
            {
                AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.ImageRecovery, AnalyticsEvent.ImageRecovery_Click_AddImage, null);
                var filepath = FileDialogs.PickFile("文件|*.img;*.bin;*.zip", App.LanguageSettings.GetLocalizedString("镜像文件"));

                // An empty or whitespace path ends the command before the cancel, so the view
                // stays open and no file operation starts.
                if (string.IsNullOrWhiteSpace(filepath))
                    return;

                ExecuteCancel.Execute();

                ScanPipeClient.GetInstance().StartFileOperation(filepath, false, null);
            });
        }
    }
    #endregion

    #region .Properties & Indexers : 属性与索引器
    private Action _mirrorAction;
    /// <summary>
    /// 制作镜像时执行的回调
    /// </summary>
    public Action MirrorAction
    {
        get { return _mirrorAction; }
        set { _mirrorAction = value; }
    }
    #endregion
}
