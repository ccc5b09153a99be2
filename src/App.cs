/*
 * Plain data holder for one app's name, id, secret and child apps. BrainCloudSettings.SetApp
 * copies an App, and each of its child apps, into AppProfile values.
 */
using System.Collections.Generic;

namespace BrainCloud.Plugin
{
    public class App
    {
        public bool IsParent;
        public bool ManualEntry;
        public string Id = "";
        public string Secret = "";
        public string Name = "";
        public List<App> AdditionalApps = new List<App>();
        public string ParentAppId = "";
        public string LevelName = "";

        public App(string appName, string appId)
        {
            Name = appName;
            Id = appId;
        }
    }
}
