// SEngine 宿主的替身（stand-in for the SEngine host, assembly SEngine.CommonControls）：
// 配置、缓存、组织与设备资源都是调用者填入的内存列表。
using SEngine.Core;
using SEngine.Model;
using SEngine.Model.Info;
using SEngine.Video.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SEngine.Common
{
    public class ConfigManager
    {
        public static ConfigManager Instance { get; } = new ConfigManager();

        public int MaxPlaybackLabelDetail { get; set; }
        public int MaxPreviewLabelDetail { get; set; }
        public string LabelVideoStreamType { get; set; }
    }

    public struct SCENE_INFO
    {
        public string index;
        public string name;
        public string camIndex;
    }

    public class SceneInfo
    {
        public CAM_INFO EyeCamera;
        public SCENE_INFO SCENE_INFO;
    }

    public class TemplateInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class CacheManager
    {
        public static CacheManager Instance { get; } = new CacheManager();

        public SceneInfo CurrentScene { get; set; }
        public List<TemplateInfo> Templates { get; } = new List<TemplateInfo>();
        public List<CAM_INFO> Cameras { get; } = new List<CAM_INFO>();

        /// <summary>
        /// 各摄像机下的标签，键为摄像机编号
        /// </summary>
        public Dictionary<string, List<LabelInfo>> Labels { get; } = new Dictionary<string, List<LabelInfo>>();

        public List<LabelInfo> GetLabelInfos(string camIndex)
        {
            List<LabelInfo> labels;
            return camIndex != null && Labels.TryGetValue(camIndex, out labels) ? labels : null;
        }

        public List<LabelInfo> GetLabelInfos_DeviceChannel23(string camIndex)
        {
            return GetLabelInfos(camIndex);
        }

        public CAM_INFO GetCAM_INFO_DeviceChannel1(string camIndex, ref CAM_INFO cam)
        {
            cam = Cameras.Find(c => c.index == camIndex);
            return cam;
        }
    }

    public class ARClientBasicInfo
    {
        public static ARClientBasicInfo Instance { get; } = new ARClientBasicInfo();

        public List<ORG_INFO> Orgs { get; } = new List<ORG_INFO>();

        public List<ORG_INFO> GetAllOrgs()
        {
            return Orgs;
        }
    }

    public class ARClientResourcesDALBase
    {
        public static ARClientResourcesDALBase Instance { get; } = new ARClientResourcesDALBase();

        private readonly HashSet<int> _talks = new HashSet<int>();
        private int _lastTalkId;

        /// <summary>
        /// 设备，键为设备类型（如 "emerDevice"）
        /// </summary>
        public Dictionary<string, List<DEV_INFO>> Devices { get; } = new Dictionary<string, List<DEV_INFO>>();

        /// <summary>
        /// 设备的通道，键为设备编号与通道类型（"talk"、"electricLock"、"camera"）
        /// </summary>
        public Dictionary<(string devIndex, string key), List<CAM_INFO>> Channels { get; } = new Dictionary<(string devIndex, string key), List<CAM_INFO>>();

        public string NetZone { get; set; }

        public List<DEV_INFO> GetAllDevInfosV3(string type, out string err)
        {
            List<DEV_INFO> devices;
            err = Devices.TryGetValue(type, out devices) ? null : "没有此类设备：" + type;
            return devices ?? new List<DEV_INFO>();
        }

        public List<CAM_INFO> GetCamInfosByQueryKey(string devIndex, int maxCount, ref string err, string key)
        {
            List<CAM_INFO> cams;
            if (Channels.TryGetValue((devIndex, key), out cams))
            {
                return cams.Take(maxCount).ToList();
            }
            err = $"设备 {devIndex} 没有 {key} 通道";
            return new List<CAM_INFO>();
        }

        public string GetNetZone()
        {
            return NetZone;
        }

        /// <summary>
        /// 开始对讲，返回对讲编号，负数为失败
        /// </summary>
        public int StartTalk(string talkIndex)
        {
            if (!Channels.Any(c => c.Key.key == "talk" && c.Value.Any(cam => cam.index == talkIndex)))
            {
                return -1;
            }
            _talks.Add(++_lastTalkId);
            return _lastTalkId;
        }

        public int StopTalk(int talkId)
        {
            return _talks.Remove(talkId) ? 0 : -1;
        }

        public int AR_Client_EnableElectricLock(string lockIndex, string devIndex, string channelNo, bool open)
        {
            List<CAM_INFO> locks;
            if (!Channels.TryGetValue((devIndex, "electricLock"), out locks) || !locks.Any(c => c.index == lockIndex))
            {
                return -1;
            }
            LogHelper.WriteInfo(this, $"门锁 {lockIndex} {(open ? "开" : "关")}");
            return 0;
        }
    }

    public static class ErrorTransfer
    {
        public static string ErrorCodeTransfer(int code)
        {
            return "错误码 " + code;
        }
    }
}

namespace SEngine.Model
{
    public struct ORG_INFO
    {
        public string index;
        public string parIndex;
        public string name;
    }

    public struct DEV_INFO
    {
        public string index;
        public string parIndex;
        public string name;
    }
}

namespace SEngine.Model.Info
{
    public class LabelInfo
    {
        public long LabelId { get; set; }
        public int TemplateId { get; set; }
        public string LabelDetailTitle { get; set; }
        public string LabelInfoJson { get; set; }
        public bool IsCollected { get; set; }
        public bool IsLabelNameRepeatable { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public object Copy()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// 从 LabelInfoJson 读出具体标签信息
        /// </summary>
        public T GetInfoFromParent<T>()
        {
            T info = default(T);
            string err = null;
            JsonController.DeserializeObject(ref err, ref info, LabelInfoJson);
            return info;
        }

        public void SaveInfoToParent(object info)
        {
            string err, json;
            JsonController.SerializeObject(out err, out json, info);
            LabelInfoJson = json;
        }
    }

    public class CommonLabelInfo<T>
    {
        public string DeviceAlarmIndexCode { get; set; }
        public string CameraIndexCode { get; set; }
        public T ConcreteLabelInfo { get; set; }
        public string LabelStyleJson { get; set; }
    }
}

namespace SEngine.Video.Core
{
    public struct CAM_INFO
    {
        public string index;
    }

    public static class ARClientSDK
    {
        public struct PlayParam_INFO
        {
            public string netzone;
            public int iStreamType;
            public IntPtr pUser;
        }
    }
}
