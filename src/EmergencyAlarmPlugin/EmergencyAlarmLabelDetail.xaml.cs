/*
 * Shows and edits one emergency alarm label: a live camera video, a talk toggle, a door unlock
 * button and an entry/exit pass dialog. The constructor works on a copy of the label info and
 * pulls the alarm data out of it. On first load the control collects the names of the emergency
 * alarm labels on the current camera and starts the video. Edit, Save, Cancel, Delete and Collect
 * override the base detail control: Save checks the title and writes the copy back through the tag
 * service, and Delete asks for confirmation, then removes the tag on a background task. Dispose
 * ends any open talk session and stops the video before the base cleanup.
 */
using Common.Plugin.EmergencyAlarmLabelPlugin.Controls;
using SEngine.Common;
using SEngine.CommonControls;
using SEngine.CommonControls.UserControls;
using SEngine.Core;
using SEngine.Model.Info;
using SEngine.PluginBase;
using SEngine.Resources;
using SEngine.Video.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Common.Plugin.EmergencyAlarmLabelPlugin
{
    /// <summary>
    /// EmergencyAlarmLabelDetail.xaml
    /// </summary>
    public partial class EmergencyAlarmLabelDetail : LabelDetailCommonControl
    {
        /// <summary>
        /// Edits go to TempLabelInfo, a copy, so LabelInfo stays unchanged until Save writes the
        /// copy back. EAInfo is read from that copy and is null when the copy holds no alarm data.
        /// </summary>
        public EmergencyAlarmLabelDetail(LabelInfo li)
        {
            InitializeComponent();
            LabelInfo = li;
            this.TempLabelInfo = LabelInfo.Copy() as LabelInfo;
            this.EAInfo = TempLabelInfo.GetInfoFromParent<CommonLabelInfo<EmergencyAlarmInfo>>()?.ConcreteLabelInfo;
            SetBindings(TempLabelInfo);
            DataContext = li;
            // This replaces li, which was set on the line before, so the XAML bindings read the
            // EmergencyAlarmInfo fields.
            DataContext = EAInfo;
            Loaded += new RoutedEventHandler(EmergencyAlarmLabelDetail_Loaded);
            SizeChanged += new SizeChangedEventHandler(EmergencyAlarmLabelDetail_SizeChanged);
        }

        /// <summary>
        /// Working copy that Edit, Save and Collect change instead of LabelInfo.
        /// </summary>
        private LabelInfo TempLabelInfo { get; set; }

        private EmergencyAlarmInfo EAInfo;

        /// <summary>
        /// -1 means no talk session is open. A non-negative value is the handle returned by
        /// StartTalk and is needed to stop that session.
        /// </summary>
        int _talkID = -1;

        /// <summary>
        /// Both key and value are the label name. Keying by name means each name is added only
        /// once. The dictionary is passed to PassControl.
        /// </summary>
        private Dictionary<string, string> _devCameraCodes = new Dictionary<string, string>();

        /// <summary>
        /// Keeps mirror as tall as the control whenever the control is resized.
        /// </summary>
        private void EmergencyAlarmLabelDetail_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mirror != null)
            {
                mirror.Height = ActualHeight;
            }
        }

        private void EmergencyAlarmLabelDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the label scan and the video start run only once, even if Loaded
            // fires again when the control is re-added to the visual tree.
            Loaded -= EmergencyAlarmLabelDetail_Loaded;
            var allLabelInfo = CacheManager.Instance.GetLabelInfos_DeviceChannel23(CacheManager.Instance.CurrentScene.EyeCamera.index);
            // Appending string.Empty turns TemplateId into a string so it can be compared with
            // PluginKey. If the cache returns null, the result is null and the loop is skipped.
            var emergencyAlarmLabels = allLabelInfo?.FindAll((x) => x.TemplateId + string.Empty == PluginInit.PluginKey);
            string err = null;
            CommonLabelInfo<EmergencyAlarmInfo> label = null;
            if (emergencyAlarmLabels != null && emergencyAlarmLabels.Count > 0)
            {
                foreach (LabelInfo l in emergencyAlarmLabels)
                {
                    // label is passed by ref and reused for each entry. Entries whose JSON fails
                    // to deserialize are skipped.
                    if (JsonController.DeserializeObject(ref err, ref label, l.LabelInfoJson))
                    {
                        // Labels with no cameraIndex are skipped. The ContainsKey check keeps Add
                        // from throwing on a duplicate name.
                        if (label.ConcreteLabelInfo?.cameraIndex != null && !_devCameraCodes.ContainsKey(label.ConcreteLabelInfo?.name))
                        {
                            _devCameraCodes.Add(label.ConcreteLabelInfo?.name, label.ConcreteLabelInfo?.name);
                        }
                    }
                }
            }
            // Starts the video for this label's own camera, after the name list has been built.
            PlayVideo(EAInfo.cameraIndex);
        }

        private async void PlayVideo(string strIndex)
        {
            // A LabelVideoStreamType of "0" selects stream 0. Any other value, null included,
            // selects stream 1.
            ARClientSDK.PlayParam_INFO playParam = new ARClientSDK.PlayParam_INFO
            {
                netzone = ARClientResourcesDALBase.Instance.GetNetZone(),
                iStreamType = ConfigManager.Instance.LabelVideoStreamType == "0" ? 0 : 1,
                pUser = IntPtr.Zero
            };
            await bodyLabelVideo.StartVideo(strIndex, playParam, true, false);

        }

        public override Visibility BaseUIVisibility => Visibility.Visible;

        #region 功能实现
        /// <summary>
        /// Works as a toggle: a negative _talkID starts a session, otherwise the open one is
        /// stopped. If starting fails, _talkID keeps the negative error code, so the next click
        /// tries to start again.
        /// </summary>
        private void BtnTalk_Click(object sender, RoutedEventArgs e)
        {
            if (_talkID < 0)
            {
                // A null talkIndex is passed as an empty string.
                _talkID = ARClientResourcesDALBase.Instance.StartTalk(EAInfo.talkIndex ?? "");
                if (_talkID < 0)
                {
                    LogHelper.WriteInfo(this, $"对讲启动失败:[{_talkID},{ErrorTransfer.ErrorCodeTransfer(_talkID)}] ");
                    return;
                }
                LogHelper.WriteInfo(this, "正在对讲中");
                btnTalk.Content = "对讲中";
            }
            else
            {
                // If stopping fails, _talkID keeps its handle, so the next click tries to stop
                // again.
                var error = ARClientResourcesDALBase.Instance.StopTalk(_talkID);
                if (error < 0)
                {
                    LogHelper.WriteInfo(this, $"停止对讲失败 [{_talkID},{ErrorTransfer.ErrorCodeTransfer(error)}] ");
                    return;
                }
                LogHelper.WriteInfo(this, "停止对讲成功");
                // The handle is cleared only after a successful stop, which sends the next click
                // back to the start branch.
                _talkID = -1;
                btnTalk.Content = "对讲";
            }



        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // A null lock index or device code is sent as an empty string. The call's return value
            // is not checked.
            ARClientResourcesDALBase.Instance.AR_Client_EnableElectricLock(EAInfo.lockIndex ?? "", EAInfo.devCode ?? "", "0", true);
        }
        /// <summary>
        /// 出入证按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEntryExitPass_Click(object sender, RoutedEventArgs e)
        {
            // Without a modal layer or main window the click does nothing.
            if (ExpendMethod.ModalLayer == null || ExpendMethod.OperateMainWindow == null) return;
            PassControl pc = new PassControl(EAInfo.name, _devCameraCodes,EAInfo?.name,_curSkinType);
            // Drops the local reference once the pass dialog is unloaded.
            pc.Unloaded += delegate (object o, RoutedEventArgs ea) { pc = null; };
            Canvas c = new Canvas();
            c.Width = ExpendMethod.ModalLayer.ActualWidth;
            c.Height = ExpendMethod.ModalLayer.ActualHeight;
            // The canvas is sized to the modal layer so the centring below uses the layer's size.
            // For example, a 1920x1080 layer and a 600x400 dialog give left 660 and top 340.
            ExpendMethod.ModalLayer.Children.Add(c);//ModalLayer 遮罩的层
            c.Children.Add(pc);
            Canvas.SetLeft(pc, (c.Width - pc.Width) / 2);
            Canvas.SetTop(pc, (c.Height - pc.Height) / 2);
            ExpendMethod.ModalLayer.Background = Brushes.Transparent;
            pc.HorizontalAlignment = HorizontalAlignment.Center;
            pc.VerticalAlignment = VerticalAlignment.Center;
        }

        #endregion
        /// <summary>
        /// Only shows the confirmation box; the deletion itself happens in the result handler. The
        /// box sits a third of the way down, at x = (width − 300 − box width × SysScale) / 2. For
        /// example, a width of 1000, a box width of 400 and scale 1 give x = 150.
        /// </summary>
        public override void Delete()
        {

            var mbc = new WeakMessageBoxControl(ExpendMethod.GetLanguageStringByKey("Sengine_TrafficControl_LabelDetailControl_DeleteTheTag"), MessageState.Info);
            mbc.MessageBoxDialogResultHandler += DeleteWindow_MessageBoxDialogResultHandler;
            mbc.UpdateLayout();
            double top = gridContainer.ActualHeight / 3.0;
            Point p = new Point((gridContainer.ActualWidth - 300 - mbc.Width * ExpendMethod.SysScale) / 2, top);
            mbc.VerticalAlignment = VerticalAlignment.Top;
            mbc.HorizontalAlignment = HorizontalAlignment.Left;
            mbc.Margin = new Thickness(p.X, p.Y, 0, 0);
            gridContainer.Children.Add(mbc);
        }

        /// <summary>
        /// Any answer other than OK leaves the label untouched. The loading control stays up while
        /// DeleteTagInfo runs on the thread pool, which keeps the UI responsive, and is removed
        /// when the call returns.
        /// </summary>
        private async void DeleteWindow_MessageBoxDialogResultHandler(MesssageBoxDialogResult obj)
        {
            if (obj != MesssageBoxDialogResult.OK)
                return;

            UserControl loadingCtrl = ExpendMethod.GetLoadingCtrl("删除中...");
            if (loadingCtrl != null)
                gridContainer.Children.Add(loadingCtrl);
            var arTagType = LogInfoTags.SetTagLogObjectType(LabelInfo.TemplateId + "");
            string arTagTypeName = CacheManager.Instance?.Templates.FirstOrDefault(c => c.ID == LabelInfo.TemplateId)?.Name;
            // The log detail records the current scene's name and index.
            string arTagDetail = string.Format("删除的标签所在场景:{0}[{1}]", CacheManager.Instance.CurrentScene?.SCENE_INFO.name,
                CacheManager.Instance.CurrentScene?.SCENE_INFO.index,
                CacheManager.Instance?.Templates.FirstOrDefault(c => c.ID == LabelInfo.TemplateId)?.Name);
            int result = await System.Threading.Tasks.Task.Run(() => SCSHelperV2.DeleteTagInfo((int)LabelInfo.LabelId,
                        new ClientLogInfo(){
                            Object = arTagType,
                            ObjectName = arTagTypeName,
                            Detail = arTagDetail,
                            TagName=LabelInfo.LabelDetailTitle
                        }));

            if (loadingCtrl != null)
                gridContainer.Children.Remove(loadingCtrl);

            // A non-zero result means failure: the translated error is shown and the method
            // returns, so base.Delete runs only after a successful delete.
            if (result != 0)
            {
                string msg = string.Format("标签删除失败：{0}！", SCSClientSDK.TranslateErrorCode(result));
                WeakMessageBoxWindow mb = new WeakMessageBoxWindow(msg, MessageState.Error);
                Point mp0 = gridBase.PointToScreen(new Point(17, 40));
                mb.Left = mp0.X;
                mb.Top = mp0.Y;
                mb.ShowDialog();
                return;
            }

            base.Delete();
        }



        /// <summary>
        /// Entering edit mode shows the button border and makes the fields editable. Cancel and
        /// Save undo both.
        /// </summary>
        public override void Edit()
        {
            base.Edit();
            borderButton.Visibility = Visibility.Visible;
            IsReadOnly = false;
        }
        /// <summary>
        /// The checks run before any state changes: an empty title or a clash with another label's
        /// title returns early with an error and leaves the control in edit mode. After the checks,
        /// the control goes read-only, the alarm data is packed into the copy and sent to
        /// ModifyTagInfo.
        /// </summary>
        public override void Save()
        {
            if (string.IsNullOrEmpty(this.TempLabelInfo.LabelDetailTitle))
            {
                WeakMessageBoxWindow mb = new WeakMessageBoxWindow("标签名称不可为空！", MessageState.Error);
                Point mp0 = gridBase.PointToScreen(new Point(17, 40));
                mb.Left = mp0.X;
                mb.Top = mp0.Y;
                mb.ShowDialog();
                return;
            }
            // The title is trimmed before the duplicate check, so it is compared without leading
            // or trailing spaces.
            this.TempLabelInfo.LabelDetailTitle = this.TempLabelInfo.LabelDetailTitle.Trim();
            //根据当前场景获取相应的摄像头
            CAM_INFO camInfo = default(CAM_INFO);
            // Looks up the camera of the current scene, whose index selects the labels to compare
            // against.
            CAM_INFO cameraInfo = CacheManager.Instance.GetCAM_INFO_DeviceChannel1(CacheManager.Instance.CurrentScene.SCENE_INFO.camIndex, ref camInfo);

            //查找场景内的所有所有标签
            List<LabelInfo> labelInfos = CacheManager.Instance.GetLabelInfos(cameraInfo.index);
            //判断需要绘制的标签名字是否和查询中的所有标签名字重复
            if (labelInfos != null && labelInfos.Count > 0)
            {
                // Find returns the first label with the same title. A match with the same LabelId
                // is this label itself and does not block saving.
                LabelInfo existLabelInfo = labelInfos.Find((x) => x.LabelDetailTitle == this.TempLabelInfo.LabelDetailTitle);
                if (existLabelInfo != null)
                {
                    if (existLabelInfo.LabelId != TempLabelInfo.LabelId)
                    {
                        //场景内标签名称不可以重复
                        if (!TempLabelInfo.IsLabelNameRepeatable)
                        {
                            WeakMessageBoxWindow mb = new WeakMessageBoxWindow("场景中已存在同名标签，请重新修改名称！", MessageState.Error);
                            Point mp0 = gridBase.PointToScreen(new Point(17, 40));
                            mb.Left = mp0.X;
                            mb.Top = mp0.Y;
                            mb.ShowDialog();
                            return;
                        }
                    }
                }
            }

            IsReadOnly = true;
            borderButton.Visibility = Visibility.Collapsed;
            base.Save();
            CommonLabelInfo<EmergencyAlarmInfo> commonLabelInfo = new CommonLabelInfo<EmergencyAlarmInfo>()
            {
                DeviceAlarmIndexCode = EAInfo?.devCode,
                CameraIndexCode = EAInfo?.cameraIndex,
                ConcreteLabelInfo = EAInfo
            };
            // The new wrapper holds only the alarm fields, so the style JSON is copied over from
            // the stored info to keep it.
            var savedInfo = TempLabelInfo.GetInfoFromParent<CommonLabelInfo<object>>();
            commonLabelInfo.LabelStyleJson = savedInfo.LabelStyleJson;
            TempLabelInfo.SaveInfoToParent(commonLabelInfo);

            string arTagType = LogInfoTags.SetTagLogObjectType(LabelInfo.TemplateId + "");
            string arTagTypeName = CacheManager.Instance?.Templates.FirstOrDefault(c => c.ID == LabelInfo.TemplateId)?.Name;
            string arTagDetail = string.Format("标签修改的场景为:{0}[{1}]", CacheManager.Instance.CurrentScene?.SCENE_INFO.name,
                CacheManager.Instance.CurrentScene?.SCENE_INFO.index,
                CacheManager.Instance?.Templates.FirstOrDefault(c => c.ID == LabelInfo.TemplateId)?.Name);
            int result = SCSManager.Instance.ModifyTagInfo(TempLabelInfo,
                new ClientLogInfo
                {
                    Object = arTagType,
                    ObjectName = arTagTypeName,
                    Detail = arTagDetail
                });
            // A failed modify shows the translated error, but Close still runs afterwards in both
            // cases.
            if (result != 0)
            {
                string msg = string.Format("标签修改失败：{0}！", SCSClientSDK.TranslateErrorCode(result));
                WeakMessageBoxWindow mb = new WeakMessageBoxWindow(msg, MessageState.Error);
                Point mp0 = gridBase.PointToScreen(new Point(17, 40));
                mb.Left = mp0.X;
                mb.Top = mp0.Y;
                mb.ShowDialog();
            }

            Close();
        }
        /// <summary>
        /// After base.Collect, IsCollected is copied into TempLabelInfo and a tip reports whether
        /// the label is now followed or unfollowed.
        /// </summary>
        public override void Collect()
        {
            base.Collect();
            if (IsCollected)
            {
                TempLabelInfo.IsCollected = true;
                ShowTipWindow(IsCollected);
            }
            else
            {
                TempLabelInfo.IsCollected = false;
                ShowTipWindow(IsCollected);
            }
        }

        /// <summary>
        /// Restores read-only mode and hides the button border before the base cancel.
        /// </summary>
        public override void Cancel()
        {
            IsReadOnly = true;
            borderButton.Visibility = Visibility.Collapsed;
            base.Cancel();
        }
        public override void Close()
        {
            base.Close();
        }
        /// <summary>
        /// Any open talk session is stopped first, and its result is ignored. Because the method is
        /// async void, the caller returns at the first await that does not finish at once, so
        /// base.Dispose may run after the caller has moved on.
        /// </summary>
        public override async void Dispose()
        {
            if (_talkID >= 0)
            {
                ARClientResourcesDALBase.Instance.StopTalk(_talkID);
                _talkID = -1;
            }
            await bodyLabelVideo.StopVideo();
            base.Dispose();
        }

        /// <summary>
        /// Placed at the screen point of (17, 40) in gridBase, the same spot used for the error
        /// windows.
        /// </summary>
        private void ShowTipWindow(bool isCollected)
        {
            WeakMessageBoxWindow result;
            if (isCollected)
            {
                result = new WeakMessageBoxWindow("已关注！", MessageState.Finish, MessageBoxButtonState.OK, true);
            }
            else
            {
                result = new WeakMessageBoxWindow("关注已取消！", MessageState.Finish, MessageBoxButtonState.OK, true);
            }
            result.Margin = new Thickness(0);
            result.UpdateLayout();
            var point = gridBase.PointToScreen(new Point(17, 40));
            result.Left = point.X;
            result.Top = point.Y;
            result.ShowDialog();
        }

        /// <summary>
        /// A double click opens the large video window unless the video is already large. Marking
        /// the event handled means it is not passed on.
        /// </summary>
        private void bodyLabelVideo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                if (bodyLabelVideo.IsLarge)
                {
                    return;
                }
                e.Handled = true;
                WindowLargeVideoView wvw = new WindowLargeVideoView(bcamera, bodyLabelVideo, ExpendMethod.OperateMainWindow, LabelInfo.LabelDetailTitle);
                wvw.Show();
            }
        }
    }
}
