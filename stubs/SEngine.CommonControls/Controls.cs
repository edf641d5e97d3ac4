// SEngine 宿主的替身（stand-in for the SEngine host, assembly SEngine.CommonControls）：
// 朴素的控件，只显示给它们的内容；没有视频解码和皮肤。
using SEngine.CommonControls;
using SEngine.Core;
using SEngine.Video.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SEngine.CommonControls
{
    public enum ImageStatus
    {
        Normal
    }

    public class ThreeStateButton : Button
    {
    }

    /// <summary>
    /// 视频预览的替身：不解码，显示正在播放的监控点
    /// </summary>
    public class PreviewVideoCtrl : UserControl
    {
        private readonly TextBlock _text = new TextBlock { Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap };

        public PreviewVideoCtrl()
        {
            Background = Brushes.Black;
            MinHeight = 180;
            Content = _text;
        }

        public bool ShowArrow { get; set; }
        public bool ShowRect { get; set; }
        public bool IsLarge { get; set; }

        public Task StartVideo(string index, ARClientSDK.PlayParam_INFO playParam, bool isPreview, bool isBackPlay = false)
        {
            _text.Text = $"{index} (netzone {playParam.netzone}, stream {playParam.iStreamType})";
            return Task.CompletedTask;
        }

        public Task StopVideo()
        {
            _text.Text = "";
            return Task.CompletedTask;
        }
    }

    public class VideoTree : ViewModelBase
    {
        public Visibility Visible { get { return GetValue(() => Visible); } set { SetValue(() => Visible, value); } }
        public bool IsEnabled { get; set; }
        public string StrIndex { get; set; }
        public string NodeName { get; set; }
        public bool IsVideoOrInfo { get; set; }
        public bool IsExpanded { get; set; }
        public object Tag { get; set; }
        public VideoTree ParentNode { get; set; }
        public ObservableCollection<VideoTree> Nodes { get; } = new ObservableCollection<VideoTree>();
    }

    public static class TextBoxExtension
    {
        /// <summary>
        /// 名称中不允许的字符
        /// </summary>
        public const string SpecialCharEC = "\\/:*?\"<>|'%&";
    }
}

namespace SEngine.CommonControls.UserControls
{
    public enum MessageState
    {
        Info,
        Error,
        Finish
    }

    public enum MessageBoxButtonState
    {
        OK
    }

    public enum MesssageBoxDialogResult
    {
        OK
    }

    /// <summary>
    /// 页内确认框：确定时发出结果，取消只关闭
    /// </summary>
    public class WeakMessageBoxControl : UserControl
    {
        public event Action<MesssageBoxDialogResult> MessageBoxDialogResultHandler;

        public WeakMessageBoxControl(string message, MessageState state)
        {
            Width = 300;
            Background = Brushes.White;
            Button ok = new Button { Content = "确定" };
            Button cancel = new Button { Content = "取消" };
            ok.Click += (s, e) =>
            {
                Close();
                MessageBoxDialogResultHandler?.Invoke(MesssageBoxDialogResult.OK);
            };
            cancel.Click += (s, e) => Close();
            Content = new StackPanel { Children = { new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap }, ok, cancel } };
        }

        private void Close()
        {
            (Parent as Panel)?.Children.Remove(this);
        }
    }

    public class WeakMessageBoxWindow : Window
    {
        public WeakMessageBoxWindow(string message, MessageState state, MessageBoxButtonState buttons = MessageBoxButtonState.OK, bool autoClose = false)
        {
            Title = state.ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
            Button ok = new Button { Content = "确定" };
            ok.Click += (s, e) => Close();
            Content = new StackPanel { Margin = new Thickness(10), Children = { new TextBlock { Text = message }, ok } };
            if (autoClose)
            {
                Loaded += async (s, e) => { await Task.Delay(2000); Close(); };
            }
        }
    }
}

namespace SEngine.UI
{
    /// <summary>
    /// 资源选择树：由 loader 在后台填充，选中叶子节点时发出事件
    /// </summary>
    public class CameraSelectorControl : UserControl
    {
        private readonly TextBlock _title = new TextBlock();

        public event Action<VideoTree> CameraSelectedChangedEventHandler;

        public CameraSelectorControl(Action<ObservableCollection<VideoTree>, List<VideoTree>> loader)
        {
            ObservableCollection<VideoTree> source = new ObservableCollection<VideoTree>();
            Style node = new Style(typeof(TreeViewItem));
            node.Setters.Add(new Setter(VisibilityProperty, new Binding("Visible")));
            node.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding("IsExpanded")));
            node.Setters.Add(new Setter(IsEnabledProperty, new Binding("IsEnabled")));
            HierarchicalDataTemplate item = new HierarchicalDataTemplate { ItemsSource = new Binding("Nodes"), ItemContainerStyle = node };
            item.VisualTree = new FrameworkElementFactory(typeof(TextBlock));
            item.VisualTree.SetBinding(TextBlock.TextProperty, new Binding("NodeName"));
            TreeView tree = new TreeView { ItemsSource = source, ItemTemplate = item, ItemContainerStyle = node };
            tree.SelectedItemChanged += (s, e) =>
            {
                VideoTree vt = e.NewValue as VideoTree;
                if (vt != null && vt.IsVideoOrInfo)
                {
                    CameraSelectedChangedEventHandler?.Invoke(vt);
                }
            };
            DockPanel.SetDock(_title, Dock.Top);
            Content = new DockPanel { Children = { _title, tree } };
            Task.Run(() => loader(source, new List<VideoTree>()));
        }

        public ImageSource LeafNodeIcon { get; set; }
        public ImageSource SelectedLeafNodeIcon { get; set; }
        public ImageSource DisabledLeafNodeIcon { get; set; }
        public string ControlTitle { get { return _title.Text; } set { _title.Text = value; } }
    }
}

namespace SEngine.Resources
{
    public static class SkinsManager
    {
        /// <summary>
        /// 按键名在应用程序资源中查找图片，没有则为 null
        /// </summary>
        public static ImageSource GetImageSource(string key)
        {
            return Application.Current?.TryFindResource(key) as ImageSource;
        }
    }
}
