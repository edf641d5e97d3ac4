/*
 * Shows an emergency alarm label on a canvas and opens one detail panel for it when details are
 * requested. The panel keeps the label's collected flag in step with its own state. The
 * constructor subscribes to LabelDetailShow, which drives this. The panel's Unloaded handler
 * clears the reference and resets the selection look, so a later request can open a fresh panel.
 */
using SEngine.Common;
using SEngine.Core;
using SEngine.PluginBase;
using SEngine.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Common.Plugin.EmergencyAlarmLabelPlugin
{
    /// <summary>
    /// EmergencyAlarmLabel.xaml 的交互逻辑
    /// </summary>
    public partial class EmergencyAlarmLabel : LabelCommonControl
    {
        /// <summary>
        /// This constructor skips InitializeComponent and the LabelDetailShow subscription, so an
        /// instance built this way never opens details.
        /// </summary>
        public EmergencyAlarmLabel() { }

        public EmergencyAlarmLabel(SEngine.Model.Info.LabelInfo li)
            : base(li, null)
        {
            this.InitializeComponent();
            this.LabelDetailShow += this.EmergencyAlarmLabel_LabelDetailShow;
        }

        #region 标注详情
        private void EmergencyAlarmLabel_LabelDetailShow(LabelCommonControl sender, object labelDetailInfo)
        {
            // Only one panel exists at a time, so a repeated request while one is open does
            // nothing.
            if (LabelDetail != null) return;
            LabelDetail = new EmergencyAlarmLabelDetail(this.LabelInfo);
            LabelDetail.Unloaded += (c, e) => {
                LabelDetail = null;
                this.SetLabelSelectionStatus(SEngine.CommonControls.ImageStatus.Normal);
            };
            LabelDetail.CollectionStatusChanged += LabelDetail_CollectionStatusChanged;
            // The detail size is written onto the shared LabelInfo before the panel is shown.
            LabelInfo.Width = 324;
            LabelInfo.Height = 446;
            var parentCanvas = base.Parent as Canvas;
            // Uses the PTZ detail canvas when the parent canvas has the same name as canvasBase,
            // and the general detail canvas otherwise. The position is the label's canvas left/top
            // plus DetailShowPoint, and the last argument is the playback or preview maximum from
            // ConfigManager.
            LabelDetail.Show(
                    (parentCanvas.Name == this.canvasBase.Name ? ExpendMethod.PtzDetailCanvas : ExpendMethod.DetailCanvas),
                        new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(this) + base.DetailShowPoint.X, System.Windows.Controls.Canvas.GetTop(this) + base.DetailShowPoint.Y),
                        IsBackPlay ? ConfigManager.Instance.MaxPlaybackLabelDetail : ConfigManager.Instance.MaxPreviewLabelDetail);
            LabelDetail.SetLabelStyle += ResetLabelBG;
            // Copies the stored collected flag into the panel after Show, so the panel starts from
            // the label's current state.
            LabelDetail.IsCollected = LabelInfo.IsCollected;
        }

        private void LabelDetail_CollectionStatusChanged(bool status)
        {
            // Writes the new state back to LabelInfo so it stays with the label, then refreshes
            // the label name for that state.
            LabelInfo.IsCollected = status;
            SetLabelNameByLabelStatus(status);
        }

        public override void ResetLabelBG(object obj)
        {
            base.ResetLabelBG(obj);
        }
        #endregion
        #region 控件UI

        protected override Visibility BaseUIVisibility { get { return Visibility.Visible; } }

        public override bool IsMultiPointLabel { get { return false; } }

        /// <summary>
        /// 报警设备是否已经在标注中
        /// </summary>
        /// <returns></returns>
        public override bool IsDeviceAlarmInLabel(string deviceIndexCode)
        {
            // Always false, so no alarm device is ever reported as already present in this label.
            return false;
        }

        public override void Show(Canvas parent, LABEL[] pts, ContainerType type)
        {
            base.Show(parent, pts, type);
        }
        #endregion
    }
}
