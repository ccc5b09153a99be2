/*
 * Lazily created singleton that reads the BrainCloudSettings asset and turns it into the values
 * the SDK requests through Interface. In play mode the asset is loaded from Resources on first
 * access; in the editor outside play mode it must be assigned through Settings. Secrets are read
 * from AppProfile only inside callbacks, and each signer closes over its own copy of a profile.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrainCloud.Plugin
{
    public class Plugin
    {
        public const string VERSION = "6.1.0";
        private static Plugin _instance;
        public static string GetSettingsFileName() => "BrainCloudSettings";

        public static Plugin Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Plugin();
                return _instance;
            }
        }

        BrainCloudSettings m_settings;
        public BrainCloudSettings Settings
        {
            set {
                // Assignment takes effect only in the editor while not playing; in every other
                // case it is logged as an error and ignored.
                if (Application.isPlaying || !Application.isEditor)
                    Debug.LogError("BrainCloudSettings cannot be set manually. Please let the BrainCloud Plugin/Wrapper handle this file.");
                else
                    m_settings = value;
            }
            get
            {
                // Nothing is loaded outside play mode, so Settings stays null there until the
                // editor assigns it.
                if (Application.isPlaying && m_settings == null)
                {
                    m_settings = Resources.Load<BrainCloudSettings>(GetSettingsFileName());
                }
                return m_settings;
            }
        }

        internal string DispatcherURL => Settings.DispatcherURL.Get();
        internal string AppId => Settings.ActiveApp.Id.Get();

        internal void ApplyProfile(System.Action<string> use)
        {
            Settings.ActiveApp.Use(use);
        }

        internal void ApplySigningProfile(System.Action<System.Func<byte[], string>> use)
        {
            use(SignerFor(Settings.ActiveApp));
        }

        /// <summary>
        /// The lambda captures the profile parameter, which is a copy of the struct, so later edits
        /// to the settings do not change a signer already handed out.
        /// </summary>
        static System.Func<byte[], string> SignerFor(AppProfile profile)
        {
            return payloadBytes => profile.Sign(payloadBytes);
        }

        internal void ApplyProfiles(System.Action<Dictionary<string, string>> use)
        {
            Dictionary<string, string> appIdSecrets = new Dictionary<string, string>();
            for (int i = 0; i < Settings.AdditionalApps.Count; ++i)
            {
                var additionalApp = Settings.AdditionalApps[i];
                // A duplicate id overwrites the earlier entry. The active app is added last, so
                // its secret wins over an additional app with the same id.
                additionalApp.Use(secret => appIdSecrets[additionalApp.Id.Get()] = secret);
                // The list indexer returns a copy of the struct, so the copy is written back.
                Settings.AdditionalApps[i] = additionalApp;
            }
            Settings.ActiveApp.Use(secret => appIdSecrets[Settings.ActiveApp.Id.Get()] = secret);
            use(appIdSecrets);
        }
        
        internal bool HasAdditionalApps => Settings.AdditionalApps.Count > 0;

        /// <summary>
        /// Additional apps with an empty id are skipped.
        /// </summary>
        internal List<string> GetChildAppIdList()
        {
            List<string> childAppIds = new List<string>();
            foreach (var additionalApp in Settings.AdditionalApps)
            {
                var childAppId = additionalApp.Id.Get();
                if (!string.IsNullOrEmpty(childAppId))
                    childAppIds.Add(childAppId);
            }
            return childAppIds;
        }

        internal void ApplySigningProfiles(System.Action<Dictionary<string, System.Func<byte[], string>>> use)
        {
            var appIdSigners = new Dictionary<string, System.Func<byte[], string>>();
            foreach (var additionalApp in Settings.AdditionalApps)
            {
                var childAppId = additionalApp.Id.Get();
                if (!string.IsNullOrEmpty(childAppId))
                    appIdSigners[childAppId] = SignerFor(additionalApp);
            }
            // The active app is added even when its id is empty. It is added last, so it replaces
            // an additional app's signer with the same id.
            appIdSigners[Settings.ActiveApp.Id.Get()] = SignerFor(Settings.ActiveApp);
            use(appIdSigners);
        }

        internal bool EnableLogging => Settings.EnableLogging;
        internal string AppVersion => Application.version;
    }
}
