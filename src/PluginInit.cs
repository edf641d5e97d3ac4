/*
 * Resolves the label service address from plugin configuration and creates the browser control for
 * it at plugin load. UpdateComponentDictionary must run before componentDictionary is read. The
 * static URL it fills is later read by PassControl, so LoadingInit has to run before any panel
 * loads.
 */
using SEngine.Core;
using SEngine.Core.CEF;
using SEngine.PluginBase;
using System.Linq;

namespace Common.Plugin.EmergencyAlarmLabelPlugin
{
    public class PluginInit : SEngine.PluginBase.IPluginInit
    {
        public static string URL = "";
        public static string PluginID = "EmergencyAlarmLabel";
        public static string PluginKey = "20017";
        public void LoadingInit()
        {
            //数据源
            PluginInfo plugin = PluginManager.Instance.LabelPlugins.Find(x => x.PluginId == PluginID);
            PluginConfigManager.Instance.UpdateComponentDictionary(plugin);

            //获取标签服务的地址
            PluginConfig pluginConfig = PluginConfigManager.Instance.componentDictionary.ElementAt(0).Value.ElementAt(0);
            URL = $"{pluginConfig.ProtocalType}://{pluginConfig.ServerIP}:{pluginConfig.ServerPort}/iarrm-bldm/web/base_label_isee_emergency_alarm#/";

            //创建窗口
            int EmergencyCount = 1;
            for (int i = 0; i < EmergencyCount; i++)
            {

                CefControlEx cefWindow;
                // The address is only set when components exist. Otherwise the control is created
                // without one.
                if (PluginConfigManager.Instance.componentDictionary != null &&
                    PluginConfigManager.Instance.componentDictionary.Count > 0)
                {
                    cefWindow = new CefControlEx() { Address = URL };
                }
                else
                {
                    cefWindow = new CefControlEx();
                }
                ExpendMethod.CefInitLayer.Children.Add(cefWindow);
                // The control is registered under its own Address, the same URL that PassControl
                // passes to GetCefWindow.
                ExpendMethod.AddCefWindow(cefWindow.Address, cefWindow);
            }
        }
        public void UnLoadingInit()
        {
        }
    }
}
