using System.Windows;

namespace App
{
    /// <summary>
    /// ConfirmDialog2.xaml 的交互逻辑
    /// </summary>
    public sealed partial class ConfirmDialog2 : Window
    {
        /// <summary>
        /// 点击确定按钮。
        /// </summary>
        private bool _isConfirmed = false;

        /// <summary>
        /// 创建 ConfirmDialog2 的新实例对象。
        /// </summary>
        public ConfirmDialog2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 获取点击某些按钮的结果，因为没有直接返回点击窗体后的结果。
        /// </summary>
        /// <returns>true 表示点击了确定，false 表示点击了取消或未点击。</returns>
        public bool IsConfirmed()
        {
            // Until a button is clicked this stays false, so closing the window with the title bar
            // or Alt+F4 reads the same as Cancel.
            return _isConfirmed;
        }

        /// <summary>
        /// 设置值。
        /// </summary>
        /// <param name="yes">点击的什么按钮。</param>
        private void SetConfirmed(bool yes)
        {
            _isConfirmed = yes;
        }

        /// <summary>
        /// 取消。
        /// </summary>
        /// <param name="sender">事件生成器。</param>
        /// <param name="e">包含事件数据的对象。</param>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            SetConfirmed(false);
            Close();
        }

        /// <summary>
        /// 确定。
        /// </summary>
        /// <param name="sender">事件生成器。</param>
        /// <param name="e">包含事件数据的对象。</param>
        private void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            // The result is set before Close, so a Closing or Closed handler that reads
            // IsConfirmed already sees true.
            SetConfirmed(true);
            Close();
        }
    }
}
