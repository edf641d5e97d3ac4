/*
 * Lends a PreviewVideoCtrl from its Border to this window while it is open and returns it to the
 * same Border on close.
 */
using SEngine.CommonControls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Common.Plugin.EmergencyAlarmLabelPlugin.Controls
{
    /// <summary>
    /// WindowLargeVideoView.xaml 的交互逻辑
    /// </summary>
    public partial class WindowLargeVideoView : Window
    {
        private Border _videoBorder;
        private PreviewVideoCtrl _video;

        public WindowLargeVideoView(Border videoBorder, PreviewVideoCtrl video, Window owner, string title)
        {
            InitializeComponent();
            _videoBorder = videoBorder;
            _video = video;
            Owner = owner;
            Title = title;

            //把视频从详情中移到大窗
            _videoBorder.Child = null;
            // The Border must release the video first, because a WPF element can have only one
            // parent.
            Content = _video;
            _video.IsLarge = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            //关闭时放回原处
            Content = null;
            // Content is cleared first for the same single-parent reason.
            _videoBorder.Child = _video;
            _video.IsLarge = false;
        }
    }
}
