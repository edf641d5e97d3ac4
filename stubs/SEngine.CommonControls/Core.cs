// SEngine 宿主的替身（stand-in for the SEngine host, assembly SEngine.CommonControls）：
// 宿主程序无法获得，这里只有插件调用到的成员，数据存在内存里。
using Newtonsoft.Json;
using SEngine.Common;
using SEngine.Core.CEF;
using SEngine.Model.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace SEngine.Core
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T GetValue<T>(Expression<Func<T>> property)
        {
            object value;
            return _values.TryGetValue(NameOf(property), out value) ? (T)value : default(T);
        }

        protected void SetValue<T>(Expression<Func<T>> property, T value)
        {
            string name = NameOf(property);
            _values[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private static string NameOf<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }

    public static class JsonController
    {
        public static void SerializeObject<T>(out string err, out string json, T obj)
        {
            err = null;
            json = null;
            try
            {
                json = JsonConvert.SerializeObject(obj);
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
        }

        public static bool DeserializeObject<T>(ref string err, ref T obj, string json)
        {
            try
            {
                obj = JsonConvert.DeserializeObject<T>(json);
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
    }

    public static class LogHelper
    {
        public static void WriteInfo(object sender, string message)
        {
            Trace.WriteLine($"[INFO] {sender?.GetType().Name}: {message}");
        }

        public static void WriteError(object sender, Exception ex)
        {
            WriteError(sender, ex.ToString());
        }

        public static void WriteError(object sender, string message)
        {
            Trace.WriteLine($"[ERROR] {sender?.GetType().Name}: {message}");
        }
    }

    public static class ExpendMethod
    {
        private static readonly Dictionary<string, CefControlEx> _cefWindows = new Dictionary<string, CefControlEx>();

        public static Canvas PtzDetailCanvas { get; set; }
        public static Canvas DetailCanvas { get; set; }
        public static Grid ModalLayer { get; set; }
        public static Window OperateMainWindow { get; set; }
        public static Panel CefInitLayer { get; set; }
        public static double SysScale { get; set; } = 1;

        //替身没有语言包，按键名显示
        public static string GetLanguageStringByKey(string key)
        {
            return key;
        }

        public static UserControl GetLoadingCtrl(string text)
        {
            return new UserControl { Content = new TextBlock { Text = text } };
        }

        public static void AddCefWindow(string url, CefControlEx window)
        {
            _cefWindows[url ?? ""] = window;
        }

        /// <summary>
        /// 取出预先创建的网页窗口，从它所在的层上摘下，交给调用者放置
        /// </summary>
        public static CefControlEx GetCefWindow(string url)
        {
            CefControlEx window;
            if (!_cefWindows.TryGetValue(url ?? "", out window))
            {
                window = new CefControlEx { Address = url };
                AddCefWindow(url, window);
            }
            (window.Parent as Panel)?.Children.Remove(window);
            return window;
        }
    }

    public class ClientLogInfo
    {
        public string Object { get; set; }
        public string ObjectName { get; set; }
        public string Detail { get; set; }
        public string TagName { get; set; }
    }

    public static class LogInfoTags
    {
        public static string SetTagLogObjectType(string templateId)
        {
            return "LABEL_" + templateId;
        }
    }

    public static class SCSHelperV2
    {
        /// <summary>
        /// 删除标签：从 CacheManager 的标签中移除，0 为成功
        /// </summary>
        public static int DeleteTagInfo(int labelId, ClientLogInfo log)
        {
            foreach (List<LabelInfo> labels in CacheManager.Instance.Labels.Values)
            {
                if (labels.RemoveAll(l => l.LabelId == labelId) > 0)
                {
                    LogHelper.WriteInfo(log, log.Detail);
                    return 0;
                }
            }
            return -1;
        }
    }

    public class SCSManager
    {
        public static SCSManager Instance { get; } = new SCSManager();

        /// <summary>
        /// 修改标签：替换 CacheManager 中同 LabelId 的标签，0 为成功
        /// </summary>
        public int ModifyTagInfo(LabelInfo info, ClientLogInfo log)
        {
            foreach (List<LabelInfo> labels in CacheManager.Instance.Labels.Values)
            {
                int i = labels.FindIndex(l => l.LabelId == info.LabelId);
                if (i >= 0)
                {
                    labels[i] = info;
                    LogHelper.WriteInfo(log, log.Detail);
                    return 0;
                }
            }
            return -1;
        }
    }

    public static class SCSClientSDK
    {
        public static string TranslateErrorCode(int code)
        {
            return ErrorTransfer.ErrorCodeTransfer(code);
        }
    }
}

namespace SEngine.Core.CEF
{
    public enum ARNotify
    {
        FACE_Common
    }

    /// <summary>
    /// 网页窗口的替身：没有浏览器内核，显示地址和发给页面的消息
    /// </summary>
    public class CefControlEx : UserControl
    {
        private readonly TextBlock _text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private string _address;

        public CefControlEx()
        {
            Content = _text;
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; _text.Text = value; }
        }

        public void SendJs(string name, string json)
        {
            _text.Text = Address + "\n" + name + ": " + json;
        }
    }
}
