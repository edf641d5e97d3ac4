/*
 * Shows a movable panel that hosts an embedded browser control and hands the web page a JSON
 * payload describing the selected index code. On first load, the control is fetched for
 * PluginInit.URL, placed in gridWeb and sent the payload. Dragging is split over three thumb
 * events that share _container, _isDragging and _startPoint: mouse-down captures the parent Canvas
 * and the current position, each drag delta moves the panel only while it stays inside the canvas,
 * and mouse-up recenters it if it ended out of bounds. Closing removes the panel from its Canvas
 * and that Canvas from its Grid.
 */
using SEngine.Core;
using SEngine.Core.CEF;
using SEngine.PluginBase;
using SEngine.Video.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Common.Plugin.EmergencyAlarmLabelPlugin
{
    public struct IseeClientData
    {
        public Dictionary<string, string> list;
        public string current;
    }
    /// <summary>
    /// PassControl.xaml 的交互逻辑
    /// </summary>
    public partial class PassControl : System.Windows.Controls.UserControl
    {
        public PassControl(string indexcode, Dictionary<string, string> indexCodes, string name, string skinType)
        {
            InitializeComponent();
            this._selectIndexCode = indexcode;
            this._indexCodes = indexCodes;
            this._name = name;
            this._skinType = skinType;//区分本地skin[menu/...]
            this.Loaded += new RoutedEventHandler(PassControl_Loaded);           
        }

        private void PassControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching the handler makes the setup run once, so the panel is not given a second
            // browser control or payload if it is loaded again.
            this.Loaded -= new RoutedEventHandler(PassControl_Loaded);

            string url = PluginInit.URL;

            CefControlEx cefWindow = SEngine.Core.ExpendMethod.GetCefWindow(url);
            cefWindow.BorderBrush = Brushes.Transparent;
            cefWindow.BorderThickness = new Thickness(0);
            // Inserting at index 0 puts the browser first in gridWeb, so any later children draw
            // over it.
            gridWeb.Children.Insert(0, cefWindow);
            string cefJs;
            // For example, a selected code "A1" and skin "menu" produce a payload with pageName
            // "history", tag "menu", and data holding the full code map plus current "A1".
            var passInfo = new PassWebInfo { pageName = "history", tag = _skinType, data = new IseeClientData { list = _indexCodes, current = _selectIndexCode } };
            SEngine.Core.JsonController.SerializeObject(out var err, out cefJs, passInfo);
            LogHelper.WriteInfo(this, $"face humanInfo url:[{url}],cefjson:[{cefJs}]");
            cefWindow.SendJs(ARNotify.FACE_Common.ToString(), cefJs);
        }

        private string _name;
        private string _selectIndexCode;
        private Dictionary<string, string> _indexCodes;
        private string _skinType;
        /// <summary>
        /// _isDragging is set on mouse-down and cleared on mouse-up. DragDelta does nothing while
        /// it is false.
        /// </summary>
        bool _isDragging;
        /// <summary>
        /// Last accepted panel position. Each drag delta is added to it, and it only advances when
        /// a move is accepted.
        /// </summary>
        Point _startPoint;

        /// <summary>
        /// Parent Canvas captured on mouse-down. Its size bounds both dragging and the mouse-up
        /// check.
        /// </summary>
        private Canvas _container;

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The web content is dropped before the panel leaves the visual tree.
            gridWeb.Children.Clear();
            Close();
        }
        /// <summary>
        /// Each step stops quietly when the parent chain is not Canvas inside Grid, so a partly
        /// detached panel is left as it is.
        /// </summary>
        private void Close()
        {
            if (!(this.Parent is Canvas canvas))
            {
                //do nothing
                return;
            }

            if (canvas.Children.Contains(this))
            {
                canvas.Children.Remove(this);
            }

            if (!(canvas.Parent is Grid grid))
            {
                return;
            }

            if (!grid.Children.Contains(canvas))
            {
                return;
            }

            grid.Children.Remove(canvas);
            grid.Background = null;
        }
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_container == null)
            {
                return;
            }

            if (!_isDragging)
            {
                return;
            }

            var containerHeight = _container.ActualHeight;
            var containerWidth = _container.ActualWidth;
            // For example, in an 800 by 600 canvas at (100, 100), a change of (30, -120) gives
            // (130, -20). Y is not above 0, so the move is ignored and _startPoint stays at (100,
            // 100).
            var pt = new Point(_startPoint.X + e.HorizontalChange, _startPoint.Y + e.VerticalChange);
            // 检查 pt 是否在画布范围中
            if (pt.X <= 0 || pt.Y <= 0 || !(pt.X + 50 < containerWidth) || !(pt.Y + 50 < containerHeight))
            {
                return;
            }

            SetPosition(pt);
            _startPoint = pt;
        }

        private void Thumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Parent == null)
            {
                return;
            }

            _container = this.Parent as Canvas;
            if (_container == null)
            {
                return;
            }

            // The start point is read from the Canvas.Left and Canvas.Top attached values, not
            // from the mouse position.
            _startPoint = GetPosition(this);
            _isDragging = true;
        }
        private Point GetPosition(FrameworkElement uc)
        {
            return new Point(Canvas.GetLeft(uc), Canvas.GetTop(uc));
        }
        private void SetPosition(Point pt)
        {
            Canvas.SetLeft(this, pt.X);
            Canvas.SetTop(this, pt.Y);
        }

        private void Thumb_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            this.Cursor = Cursors.Arrow;
            if (_container == null)
            {
                return;
            }

            var height = _container.ActualHeight;
            var width = _container.ActualWidth;
            var currentpt = GetPosition(this);
            // A position is kept only when its top-left corner is above zero and more than 50
            // units inside the right and bottom edges.
            if (!(currentpt.X <= 0) && !(currentpt.Y <= 0) && currentpt.X + 50 < width && currentpt.Y + 50 < height)
            {
                return;
            }

            // For example, a 400 by 300 panel in an 800 by 600 canvas is centered at (200, 150).
            SetPosition(new Point((width - this.ActualWidth) / 2, (height - this.ActualHeight) / 2));
        }
    }
}
