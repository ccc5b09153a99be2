/*
 * Static entry points for the SDK that forward every call to Plugin.Instance, so all of them read
 * the settings asset that Plugin holds. The Apply methods pass a secret, or a signer built on one,
 * only into a callback rather than returning it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace BrainCloud.Plugin
{
    public static class Interface
    {
        /// <summary>
        /// Appends "/dispatcherv2" to the base URL stored in the settings.
        /// </summary>
        public static string DispatcherURL => Plugin.Instance.DispatcherURL + "/dispatcherv2";
        public static string AppId => Plugin.Instance.AppId;

        public static void ApplyProfile(Action<string> use)
        {
            Plugin.Instance.ApplyProfile(use);
        }

        // Hands the SDK a signing closure instead of the raw secret.
        public static void ApplySigningProfile(Action<Func<byte[], string>> use)
        {
            Plugin.Instance.ApplySigningProfile(use);
        }

        /// <summary>
        /// The dictionary maps each additional app's id and the active app's id to its plaintext
        /// secret.
        /// </summary>
        public static void ApplyProfiles(Action<Dictionary<string, string>> use)
        {
            Plugin.Instance.ApplyProfiles(use);
        }

        // Hands the SDK signing closures keyed by app id instead of the raw secrets.
        public static void ApplySigningProfiles(Action<Dictionary<string, Func<byte[], string>>> use)
        {
            Plugin.Instance.ApplySigningProfiles(use);
        }
        
        public static bool HasAdditionalApps => Plugin.Instance.HasAdditionalApps;
        public static List<string> GetChildAppIdList() => Plugin.Instance.GetChildAppIdList();
        public static string AppVersion => Plugin.Instance.AppVersion;
        public static bool EnableLogging => Plugin.Instance.EnableLogging;
    }
}
