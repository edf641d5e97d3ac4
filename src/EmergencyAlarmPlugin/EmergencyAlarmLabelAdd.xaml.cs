/*
 * Lets the user pick an emergency alarm device from an organisation tree, previews the device's
 * first linked camera, and saves the choice as label JSON. Clicking select builds a
 * CameraSelectorControl whose loader, GetEmergencyAlarmDevices, fetches organisations and devices.
 * The loader roots the tree at organisations whose parent is not itself an organisation, and
 * reveals only the branches that hold devices. Picking a device looks up its talk, lock and camera
 * resources, fills _eaInfo and restarts the preview. SaveAndGetLabelInfo returns null until such a
 * pick has happened.
 */
using SEngine.Common;
using SEngine.Core;
using SEngine.PluginBase;
using SEngine.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SEngine.CommonControls;
using SEngine.Video.Core;
using SEngine.Model;
using SEngine.UI;

namespace Common.Plugin.EmergencyAlarmLabelPlugin
{
    /// <summary>
    /// EmergencyAlarmLabelAdd.xaml 的交互逻辑
    /// </summary>
    public partial class EmergencyAlarmLabelAdd : LabelAddCommonControl
    {
        /// <summary>
        /// Set only by the selection handler, and its presence decides whether SaveAndGetLabelInfo
        /// has anything to save.
        /// </summary>
        EmergencyAlarmInfo _eaInfo;
        public EmergencyAlarmLabelAdd() { }

        public EmergencyAlarmLabelAdd(SEngine.Model.Info.LabelInfo li) : base(li)
        {
            this.InitializeComponent();
            this.Loaded += EmergencyAlarmLabelAdd_Loaded;
        }

        private void EmergencyAlarmLabelAdd_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the text box handlers are attached once, even if the
            // control is loaded again.
            this.Loaded -= EmergencyAlarmLabelAdd_Loaded;

            textBoxPopup.PlacementTarget = txtBodyName;

            txtBodyName.PreviewTextInput += delegate (object s, TextCompositionEventArgs e1)
            {
                // When the typed text occurs in TextBoxExtension.SpecialCharEC, the input is
                // swallowed and a warning popup opens under the name box.
                if (-1 != TextBoxExtension.SpecialCharEC.IndexOf(e1.Text))
                {
                    popupLabelName.Text = "输入字符不合法!";
                    textBoxPopup.IsOpen = true;
                    e1.Handled = true;
                }
            };

            txtBodyName.TextChanged += async delegate (object s1, TextChangedEventArgs e2)
            {
                // On reaching MaxLength, the warning stays up for about a second. The sleep runs
                // on a pool thread, so the UI stays responsive, and the await returns to the UI
                // thread before the popup closes.
                if (txtBodyName.Text.Length >= txtBodyName.MaxLength)
                {
                    popupLabelName.Text = "超出最大字符数限制!";
                    textBoxPopup.IsOpen = true;
                    await Task.Run(() => { System.Threading.Thread.Sleep(1000); });
                    textBoxPopup.IsOpen = false;
                }
                else
                {
                    textBoxPopup.IsOpen = false;
                }
                // Deleting a single character also closes any open warning.
                if (e2.Changes.First().RemovedLength == 1)
                {
                    textBoxPopup.IsOpen = false;
                }
            };
            // Backspace closes the popup as soon as the key is pressed, before the text changes.
            txtBodyName.PreviewKeyDown += delegate (object s2, KeyEventArgs e3)
                {
                    if (e3.Key == Key.Back)
                    {
                        textBoxPopup.IsOpen = false;
                    }
                };
        }

        protected override System.Windows.Visibility BaseUIVisibility { get { return Visibility.Visible; } }

        #region 标注操作
        /// <summary>
        /// 保存并返回标注数据信息
        /// </summary>
        /// <returns></returns>
        public override SEngine.Model.Info.LabelInfo SaveAndGetLabelInfo()
        {
            // With no device picked there is nothing to save, and null is returned.
            if (_eaInfo != null)
            {
                // The device code and camera code go into the common fields, and the whole info
                // object is nested as ConcreteLabelInfo before it is serialized. The title comes
                // from the text box, which the user may have edited after the pick.
                var commonLabelInfo = new SEngine.Model.Info.CommonLabelInfo<EmergencyAlarmInfo>() { DeviceAlarmIndexCode = _eaInfo?.devCode, CameraIndexCode = _eaInfo?.cameraIndex, ConcreteLabelInfo = _eaInfo };
                string err;
                string labelInfoJson = "";
                JsonController.SerializeObject<SEngine.Model.Info.CommonLabelInfo<EmergencyAlarmInfo>>(out err, out labelInfoJson, commonLabelInfo);
                LabelInfo.LabelDetailTitle = this.txtBodyName.Text;
                LabelInfo.LabelInfoJson = labelInfoJson;

                return this.LabelInfo;
            }

            return null;
        }
        #endregion

        private void GetEmergencyAlarmDevices(ObservableCollection<VideoTree> source, List<VideoTree> leafNodes)
        {
            try
            {
                // A duplicate organisation index makes ToDictionary throw; the outer catch logs it
                // and the tree stays empty.
                List<ORG_INFO> allOrgs = ARClientBasicInfo.Instance.GetAllOrgs();
                Dictionary<string, ORG_INFO> orgDict = allOrgs.ToDictionary(c => c.index, c => c);

                // Groups organisations by parent index, so each key lists that node's child
                // organisations.
                Dictionary<string, List<ORG_INFO>> gDict = allOrgs.GroupBy(c => c.parIndex).ToDictionary(c => c.Key, c => c.ToList());
                List<ORG_INFO> roots = GetRoot(allOrgs, orgDict, gDict);

                string strErrMsg;
                // Devices are fetched with the "emerDevice" key and grouped by their parent
                // organisation index in the same way.
                List<DEV_INFO> lstDevice = ARClientResourcesDALBase.Instance.GetAllDevInfosV3("emerDevice", out strErrMsg);
                var deviceDict = lstDevice.GroupBy(c => c.parIndex).ToDictionary(c => c.Key, c => c.ToList());

                // Nodes are added through Dispatcher.Invoke, so the tree collections are changed
                // on the control's UI thread.
                base.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        foreach (ORG_INFO org in roots)
                        {
                            VideoTree vt = OrgTransToVideoTree(org);
                            vt.Visible = Visibility.Visible;
                            source.Add(vt);
                            this.CreateSubNodes(vt, gDict, deviceDict, leafNodes);
                        }
                        // Organisation nodes start collapsed, so walking up from every device leaf
                        // makes only device-bearing branches visible.
                        foreach (VideoTree vt in leafNodes)
                        {
                            this.SetParentNodeVisible(vt);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteError(this, ex);
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(this, "GetEmergencyAlarmDevices err:" + ex);
            }
        }

        private void SetParentNodeVisible(VideoTree vt)
        {
            // Stops at the first visible ancestor, since everything above it was already revealed.
            // Roots are made visible when added, so the walk ends at a root at the latest and
            // never reads a root's unset parent.
            if (vt.ParentNode.Visible == Visibility.Visible) return;

            vt.ParentNode.Visible = Visibility.Visible;
            this.SetParentNodeVisible(vt.ParentNode);
        }

        private void CreateSubNodes(VideoTree pNode, Dictionary<string, List<ORG_INFO>> gDict, Dictionary<string, List<DEV_INFO>> gDevices, List<VideoTree> leafNodes)
        {
            // Depth-first: child organisations are added and expanded before this node's devices.
            // Each device becomes a leaf and is recorded for the visibility pass.
            if (gDict.ContainsKey(pNode.StrIndex))
            {
                foreach (ORG_INFO org in gDict[pNode.StrIndex])
                {
                    VideoTree vt = OrgTransToVideoTree(org);
                    vt.ParentNode = pNode;
                    pNode.Nodes.Add(vt);
                    CreateSubNodes(vt, gDict, gDevices, leafNodes);
                }
            }

            if (gDevices.ContainsKey(pNode.StrIndex))
            {
                foreach (DEV_INFO device in gDevices[pNode.StrIndex])
                {
                    VideoTree vt = AlarmDeviceVideoTree(device);
                    vt.ParentNode = pNode;
                    pNode.Nodes.Add(vt);
                    leafNodes.Add(vt);
                }
            }
        }

        /// <summary>
        /// A root is any organisation whose parent index matches no organisation. Example: A with
        /// parent X and B with parent A give keys X and A; X is not an organisation, so A is a
        /// root, while B is not.
        /// </summary>
        private List<ORG_INFO> GetRoot(List<ORG_INFO> allOrgs, Dictionary<string, ORG_INFO> orgDict, Dictionary<string, List<ORG_INFO>> gDict)
        {
            List<ORG_INFO> roots = new List<ORG_INFO>();
            foreach (string key in gDict.Keys)
            {
                if (!orgDict.ContainsKey(key))
                {
                    roots.AddRange(gDict[key]);
                }
            }
            return roots;
        }

        private VideoTree OrgTransToVideoTree(ORG_INFO org)
        {
            VideoTree vt = new VideoTree();
            // Organisation nodes start hidden until a device below them reveals them.
            // IsVideoOrInfo false marks them apart from device nodes.
            vt.Visible = Visibility.Collapsed;
            vt.IsEnabled = true;
            vt.StrIndex = org.index;
            vt.NodeName = org.name;
            vt.IsVideoOrInfo = false;
            vt.IsExpanded = true;
            // Tag keeps the source record for the node.
            vt.Tag = org;
            return vt;
        }


        private VideoTree AlarmDeviceVideoTree(DEV_INFO device)
        {
            VideoTree vt = new VideoTree();
            // Device nodes are visible from the start, and their Tag holds the DEV_INFO that the
            // selection handler casts back.
            vt.Visible = Visibility.Visible;
            vt.IsEnabled = true;
            vt.StrIndex = device.index;
            vt.NodeName = device.name;
            vt.IsVideoOrInfo = true;
            vt.IsExpanded = true;
            vt.Tag = device;
            LogHelper.WriteInfo(this, string.Format("name:{0};index:{1}", vt.NodeName, vt.StrIndex));
            return vt;
        }

        /// <summary>
        /// Each click builds a new selector and a new preview control, replacing whatever
        /// video.Child held before.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            var bIsEnd = true;
            Stack<string> camIndexlst = null;
            PreviewVideoCtrl pvc = null;

            // The selector is given GetEmergencyAlarmDevices as the delegate that fills its tree.
            CameraSelectorControl ctrl = new CameraSelectorControl(this.GetEmergencyAlarmDevices);
            ctrl.LeafNodeIcon = SkinsManager.GetImageSource("model_20017");
            ctrl.SelectedLeafNodeIcon = SkinsManager.GetImageSource("model_20017_Selected");
            ctrl.DisabledLeafNodeIcon = SkinsManager.GetImageSource("model_20017");
            ctrl.Visibility = System.Windows.Visibility.Collapsed;
            ctrl.ControlTitle = "设备列表";
            OnResourcesSelecterShow(this, ctrl);
            pvc = new PreviewVideoCtrl() { ShowArrow = false, ShowRect = false, Height = this.video.Height, Width = this.video.Width, Visibility = System.Windows.Visibility.Collapsed };

            video.Child = pvc;
            pvc.Visibility = System.Windows.Visibility.Visible;
            camIndexlst = new Stack<string>();
            bIsEnd = true;
            ctrl.CameraSelectedChangedEventHandler += async (vtree) =>
            {
                // While a pick is still being handled, including the awaited video restart,
                // further picks are ignored. The finally block re-opens the guard even when
                // handling fails.
                if (!bIsEnd) return;
                bIsEnd = false;
                try
                {
                    DEV_INFO di = (DEV_INFO)vtree.Tag;
                    string strErrMsg = null;
                    // Three lookups run for the device index with different query keys. Only the
                    // first result of each is used, and an empty list leaves that index null.
                    List<CAM_INFO> talkList = ARClientResourcesDALBase.Instance.GetCamInfosByQueryKey(di.index, 10, ref strErrMsg, "talk");
                    List<CAM_INFO> lockList = ARClientResourcesDALBase.Instance.GetCamInfosByQueryKey(di.index, 10, ref strErrMsg, "electricLock");
                    List<CAM_INFO> cameraList = ARClientResourcesDALBase.Instance.GetCamInfosByQueryKey(di.index, 10, ref strErrMsg, "camera");

                    this._eaInfo = new EmergencyAlarmInfo();
                    this._eaInfo.name = di.name;
                    this._eaInfo.devCode = di.index;
                    LogHelper.WriteInfo(this, string.Format("talk no:{0},lock no:{1},camera no:{2}", talkList.Count, lockList.Count, cameraList.Count));
                    if (0 < cameraList.Count)
                    {
                        this._eaInfo.cameraIndex = cameraList[0].index;
                    }
                    if (0 < lockList.Count)
                    {
                        this._eaInfo.lockIndex = lockList[0].index;
                    }
                    if (0 < talkList.Count)
                    {
                        this._eaInfo.talkIndex = talkList[0].index;
                    }
                    this.txtBodyName.Text = di.name;
                    // Binding the info object as DataContext lets the view show the chosen
                    // device's fields.
                    this.DataContext = this._eaInfo;
                    camIndexlst.Push(_eaInfo.cameraIndex);

                    LogHelper.WriteInfo(this, string.Format("info name:{0},info cameraIndex:{1}", di.name, _eaInfo.cameraIndex));

                    // The stream type is 0 only when the configured value is exactly "0"; any
                    // other value, such as "1" or an empty string, gives 1.
                    ARClientSDK.PlayParam_INFO playparam = new ARClientSDK.PlayParam_INFO
                    {
                        netzone = ARClientResourcesDALBase.Instance.GetNetZone(),
                        iStreamType = (ConfigManager.Instance.LabelVideoStreamType == "0") ? 0 : 1,
                        pUser = IntPtr.Zero
                    };
                    // The current stream is stopped before the newly chosen camera starts, so the
                    // preview switches cameras.
                    await pvc.StopVideo();
                    await pvc.StartVideo(_eaInfo.cameraIndex, playparam, true);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(this, ex);
                }
                finally
                {
                    bIsEnd = true;
                }
            };
        }
    }
}
