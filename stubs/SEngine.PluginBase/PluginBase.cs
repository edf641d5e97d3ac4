// SEngine 宿主的替身（stand-in for the SEngine host, assembly SEngine.PluginBase）：
// 插件的注册、配置与标注基类，只有插件调用到的成员；基类控件把自己放到给定的画布上。
using SEngine.CommonControls;
using SEngine.Model.Info;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SEngine.PluginBase
{
    public interface IPluginInit
    {
        void LoadingInit();
        void UnLoadingInit();
    }

    public class PluginConfig
    {
        public string ProtocalType { get; set; }
        public string ServerIP { get; set; }
        public string ServerPort { get; set; }
    }

    public class PluginInfo
    {
        public string PluginId { get; set; }
        public List<PluginConfig> Configs { get; } = new List<PluginConfig>();
    }

    public class PluginManager
    {
        public static PluginManager Instance { get; } = new PluginManager();

        public List<PluginInfo> LabelPlugins { get; } = new List<PluginInfo>();
    }

    public class PluginConfigManager
    {
        public static PluginConfigManager Instance { get; } = new PluginConfigManager();

        public Dictionary<string, List<PluginConfig>> componentDictionary = new Dictionary<string, List<PluginConfig>>();

        public void UpdateComponentDictionary(PluginInfo plugin)
        {
            componentDictionary[plugin.PluginId] = plugin.Configs;
        }
    }

    public struct LABEL
    {
        public double x;
        public double y;
    }

    public enum ContainerType
    {
        Preview
    }

    public delegate void LabelDetailShowHandler(LabelCommonControl sender, object labelDetailInfo);

    /// <summary>
    /// 场景上的标注：一块带名称提示的色块，点击时发出 LabelDetailShow
    /// </summary>
    public class LabelCommonControl : UserControl
    {
        public LabelCommonControl() { }

        public LabelCommonControl(LabelInfo labelInfo, object param)
        {
            LabelInfo = labelInfo;
            Background = Brushes.OrangeRed;
            MinWidth = MinHeight = 24;
            DetailShowPoint = new Point(30, 0);
            SetLabelNameByLabelStatus(labelInfo.IsCollected);
            MouseLeftButtonUp += (s, e) => LabelDetailShow?.Invoke(this, LabelInfo);
        }

        public event LabelDetailShowHandler LabelDetailShow;

        public LabelInfo LabelInfo { get; set; }
        public LabelDetailCommonControl LabelDetail { get; set; }
        public Point DetailShowPoint { get; set; }
        public bool IsBackPlay { get; set; }

        protected virtual Visibility BaseUIVisibility { get { return Visibility.Visible; } }
        public virtual bool IsMultiPointLabel { get { return false; } }

        //替身不画选中态
        public void SetLabelSelectionStatus(ImageStatus status) { }

        public void SetLabelNameByLabelStatus(bool isCollected)
        {
            ToolTip = (isCollected ? "★ " : "") + LabelInfo.LabelDetailTitle;
        }

        public virtual void ResetLabelBG(object obj) { }

        public virtual bool IsDeviceAlarmInLabel(string deviceIndexCode)
        {
            return false;
        }

        public virtual void Show(Canvas parent, LABEL[] pts, ContainerType type)
        {
            if (pts != null && pts.Length > 0)
            {
                Canvas.SetLeft(this, pts[0].x);
                Canvas.SetTop(this, pts[0].y);
            }
            parent.Children.Add(this);
        }
    }

    public class LabelAddCommonControl : UserControl
    {
        public LabelAddCommonControl() { }

        public LabelAddCommonControl(LabelInfo labelInfo)
        {
            LabelInfo = labelInfo;
        }

        public LabelInfo LabelInfo { get; set; }

        protected virtual Visibility BaseUIVisibility { get { return Visibility.Visible; } }

        /// <summary>
        /// 在一个窗口中显示资源选择器
        /// </summary>
        public void OnResourcesSelecterShow(object sender, UserControl selector)
        {
            selector.Visibility = Visibility.Visible;
            new Window { Content = selector, Owner = Window.GetWindow(this), Width = 300, Height = 400 }.Show();
        }

        public virtual LabelInfo SaveAndGetLabelInfo()
        {
            return LabelInfo;
        }
    }

    /// <summary>
    /// 标注详情：按 LabelInfo 的宽高放到给定画布的给定位置，Close 时取下并释放（Dispose）
    /// </summary>
    public class LabelDetailCommonControl : UserControl
    {
        protected FrameworkElement mirror;
        protected string _curSkinType;

        public LabelDetailCommonControl()
        {
            Background = Brushes.White;
        }

        public event Action<bool> CollectionStatusChanged;
        public event Action<object> SetLabelStyle;

        public LabelInfo LabelInfo { get; set; }
        public bool IsReadOnly { get; set; } = true;
        public bool IsCollected { get; set; }

        public virtual Visibility BaseUIVisibility { get { return Visibility.Visible; } }

        //宿主在此把标题栏绑定到标注信息；替身没有标题栏
        public void SetBindings(LabelInfo info) { }

        public void Show(Canvas parent, Point at, int maxOpen)
        {
            if (LabelInfo.Width > 0 && LabelInfo.Height > 0)
            {
                Width = LabelInfo.Width;
                Height = LabelInfo.Height;
            }
            Canvas.SetLeft(this, at.X);
            Canvas.SetTop(this, at.Y);
            parent.Children.Add(this);
        }

        public virtual void Delete()
        {
            Close();
        }

        public virtual void Edit() { }

        public virtual void Save() { }

        public virtual void Collect()
        {
            IsCollected = !IsCollected;
            CollectionStatusChanged?.Invoke(IsCollected);
        }

        public virtual void Cancel() { }

        public virtual void Close()
        {
            (Parent as Panel)?.Children.Remove(this);
            Dispose();
        }

        public virtual void Dispose() { }
    }
}
