/*
 * Unity asset holding the dispatcher URL, the active app profile, profiles for additional apps, a
 * logging flag and a version string. Plugin reads it, and SetApp refills it from an App tree.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrainCloud.Plugin
{
    public class BrainCloudSettings : ScriptableObject
    {
        [SerializeField]
        public ConfigValue DispatcherURL = new ConfigValue("https://api.braincloudservers.com");
        [SerializeField]
        public AppProfile ActiveApp = new AppProfile(null);
        [SerializeField]
        public List<AppProfile> AdditionalApps = new List<AppProfile>();
        [SerializeField]
        public bool EnableLogging;
        [SerializeField]
        public string Version = "";

        private void OnEnable()
        {
            DontDestroyOnLoad(this);
        }

        public void SetApp(App app)
        {
            ActiveApp.SetApp(app);

            // Cleared first so entries never pile up across calls; a null app leaves the list
            // empty.
            AdditionalApps.Clear();
            if (app != null)
            {
                for (int i = 0; i < app.AdditionalApps.Count; ++i)
                {
                    AdditionalApps.Add(new AppProfile(app.AdditionalApps[i]));
                }
            }
        }
    }
}
