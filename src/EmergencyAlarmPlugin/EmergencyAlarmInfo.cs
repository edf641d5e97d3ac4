/*
 * Holds the chosen emergency alarm device's name and code, plus the first talk, lock and camera
 * index found for it, as change-notifying properties through ViewModelBase's GetValue/SetValue
 * pair. PassWebInfo is a plain holder for a page name, a tag and a data object.
 */
using SEngine.Core;
using System.Xml.Serialization;

namespace Common.Plugin.EmergencyAlarmLabelPlugin
{
    class EmergencyAlarmInfo : ViewModelBase
    {
        /// <summary>
        /// Set from the selected device's index, and copied into the saved label as its alarm index
        /// code.
        /// </summary>
        public string devCode { get { return GetValue<string>(() => this.devCode); } set { SetValue<string>(() => this.devCode, value); } }

        public string talkIndex { get { return GetValue<string>(() => this.talkIndex); } set { SetValue<string>(() => this.talkIndex, value); } }

        public string lockIndex { get { return GetValue<string>(() => this.lockIndex); } set { SetValue<string>(() => this.lockIndex, value); } }

        public string cameraIndex { get { return GetValue<string>(() => this.cameraIndex); } set { SetValue<string>(() => this.cameraIndex, value); } }

        public string name { get { return GetValue<string>(() => this.name); } set { SetValue<string>(() => this.name, value); } }

        public EmergencyAlarmInfo() { }
    }

    class PassWebInfo
    {
        public string pageName;
        public string tag;
        public IseeClientData data;
    }
}
