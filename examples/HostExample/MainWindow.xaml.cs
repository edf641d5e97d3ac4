/*
 * Builds a test host window and runs the emergency-alarm label plugin in it. FillHostData fills
 * the host singletons: plugin config, current scene, camera, label list, template, organisation
 * and devices. Then the window's layers go into the static ExpendMethod properties and the
 * plugin's LoadingInit runs. An EmergencyAlarmLabelAdd control sits in addHost. On save, the
 * returned LabelInfo gets the next id, goes into the scene camera's label list and is drawn on
 * sceneCanvas, and a fresh add control replaces the old one.
 */
using Common.Plugin.EmergencyAlarmLabelPlugin;
using SEngine.Common;
using SEngine.Core;
using SEngine.Model;
using SEngine.Model.Info;
using SEngine.PluginBase;
using SEngine.Video.Core;
using System.Collections.Generic;
using System.Windows;

namespace HostExample
{
    /// <summary>
    /// 宿主的一方：填好替身的数据，加载插件，添加标注并放到场景上
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The same id goes into the template cache and onto every new LabelInfo, so the add
        /// control and the saved labels point to that one template.
        /// </summary>
        private const int EmergencyAlarmTemplateId = 20017;
        /// <summary>
        /// Starts at 0, so the first saved label gets id 1.
        /// </summary>
        private int _lastLabelId;

        public MainWindow()
        {
            InitializeComponent();
            // Runs before the ExpendMethod setup and LoadingInit, so the host data is already in
            // place when the plugin starts.
            FillHostData();
            ExpendMethod.OperateMainWindow = this;
            ExpendMethod.CefInitLayer = cefInitLayer;
            ExpendMethod.DetailCanvas = detailCanvas;
            ExpendMethod.ModalLayer = modalLayer;
            new PluginInit().LoadingInit();
            ShowAddControl();
        }

        private static void FillHostData()
        {
            PluginInfo plugin = new PluginInfo { PluginId = PluginInit.PluginID };
            plugin.Configs.Add(new PluginConfig { ProtocalType = "http", ServerIP = "127.0.0.1", ServerPort = "8080" });
            PluginManager.Instance.LabelPlugins.Add(plugin);

            CAM_INFO sceneCamera = new CAM_INFO { index = "scene-camera" };
            CacheManager.Instance.Cameras.Add(sceneCamera);
            CacheManager.Instance.CurrentScene = new SceneInfo
            {
                EyeCamera = sceneCamera,
                SCENE_INFO = new SCENE_INFO { index = "scene-1", name = "园区全景", camIndex = sceneCamera.index }
            };
            // An empty list must exist under the camera's index, because btnSave_Click adds to
            // whatever GetLabelInfos returns, and a missing key returns null there.
            CacheManager.Instance.Labels[sceneCamera.index] = new List<LabelInfo>();
            CacheManager.Instance.Templates.Add(new TemplateInfo { ID = EmergencyAlarmTemplateId, Name = "紧急报警" });

            ARClientBasicInfo.Instance.Orgs.Add(new ORG_INFO { index = "org-1", parIndex = "", name = "园区" });
            List<DEV_INFO> devices = new List<DEV_INFO>();
            // Creates emer-1 and emer-2 under org-1, each with one channel per key, e.g.
            // emer-1-talk.
            for (int i = 1; i <= 2; i++)
            {
                DEV_INFO device = new DEV_INFO { index = "emer-" + i, parIndex = "org-1", name = "紧急报警柱" + i };
                devices.Add(device);
                foreach (string key in new[] { "talk", "electricLock", "camera" })
                {
                    ARClientResourcesDALBase.Instance.Channels[(device.index, key)] = new List<CAM_INFO> { new CAM_INFO { index = device.index + "-" + key } };
                }
            }
            ARClientResourcesDALBase.Instance.Devices["emerDevice"] = devices;
        }

        private void ShowAddControl()
        {
            // Each call replaces the previous control with a new one holding a new LabelInfo that
            // has only the template id set.
            addHost.Content = new EmergencyAlarmLabelAdd(new LabelInfo { TemplateId = EmergencyAlarmTemplateId });
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            LabelInfo li = ((EmergencyAlarmLabelAdd)addHost.Content).SaveAndGetLabelInfo();
            // A null result ends the handler with no id used and the current add control left in
            // place.
            if (li == null) return;
            li.LabelId = ++_lastLabelId;
            CacheManager.Instance.GetLabelInfos(CacheManager.Instance.CurrentScene.EyeCamera.index).Add(li);
            // The x position comes from the id: label 1 at (60, 80), label 2 at (120, 80).
            new EmergencyAlarmLabel(li).Show(sceneCanvas, new[] { new LABEL { x = 60 * _lastLabelId, y = 80 } }, ContainerType.Preview);
            ShowAddControl();
        }
    }
}
