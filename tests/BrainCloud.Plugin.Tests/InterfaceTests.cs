/*
 * Drives the plug-in as a host would, first as the editor and then as the player. Play saves the
 * settings into Resources with the editor flags set, clears Plugin.Instance.Settings, and switches
 * to play mode so that Interface reads what was saved. Because Plugin.Instance, Application and
 * Resources are static and shared, each test rebuilds that state through Play rather than relying
 * on order. Md5Hex computes expected signatures on its own, independent of the plug-in. The tests
 * cover how values are stored, the handing back of secrets, signing, child apps and the rule for
 * when settings may be assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

// Plugin.Instance and Application are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrainCloud.Plugin.Tests
{
    public class InterfaceTests
    {
        const string GameSecret = "6f9619ff-8b86-d011-b42d-00c04fc964ff";
        const string ChildSecret = "child-secret";

        // The editor's part: settings filled by SetApp and saved in Resources; then the player's part.
        static BrainCloudSettings Play(App app)
        {
            var settings = ScriptableObject.CreateInstance<BrainCloudSettings>();
            settings.SetApp(app);
            Play(settings);
            return settings;
        }

        static void Play(BrainCloudSettings settings)
        {
            Application.isEditor = true;
            Application.isPlaying = false;
            // Settings are taken only in the editor outside play mode, so the reset comes before
            // the flags flip. Clearing it makes play mode pick up the asset just saved instead of
            // one left over from an earlier test.
            Plugin.Instance.Settings = null;
            Resources.Save(Plugin.GetSettingsFileName(), settings);
            Application.isEditor = false;
            Application.isPlaying = true;
        }

        static App Game(params App[] children)
        {
            // Every test game has id "12345" and GameSecret, and its children follow in the order
            // given.
            var app = new App("Game", "12345") { Secret = GameSecret };
            app.AdditionalApps.AddRange(children);
            return app;
        }

        static App Child(string id)
        {
            return new App("Child", id) { Secret = ChildSecret };
        }

        /// <summary>
        /// The secret's UTF-8 bytes are appended after the payload, hashed with MD5 and returned as
        /// uppercase hex, matching the form the signers return.
        /// </summary>
        static string Md5Hex(byte[] payload, string secret)
        {
            var bytes = payload.Concat(Encoding.UTF8.GetBytes(secret)).ToArray();
            return Convert.ToHexString(MD5.HashData(bytes));
        }

        [Fact]
        public void ConfigValueStoresTheValueEncoded()
        {
            var settings = Play(Game());

            // Reads the private byte field of the stored id. The id still reads back as "12345"
            // through Interface, yet the bytes held are not its plain UTF-8 form.
            var share = (byte[])typeof(ConfigValue).GetField("_share", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(settings.ActiveApp.Id);
            Assert.Equal("12345", Interface.AppId);
            Assert.NotEqual(Encoding.UTF8.GetBytes("12345"), share);
        }

        /// <summary>
        /// A GUID secret given in uppercase comes back as the lowercase GameSecret, while a
        /// 36-character secret that is not a GUID comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData("6F9619FF-8B86-D011-B42D-00C04FC964FF", GameSecret)]
        [InlineData("not-a-guid-secret-of-36-characters!!", "not-a-guid-secret-of-36-characters!!")]
        public void ApplyProfileHandsBackTheSecret(string secret, string expected)
        {
            Play(new App("Game", "12345") { Secret = secret });

            string handed = null;
            Interface.ApplyProfile(value => handed = value);
            Assert.Equal(expected, handed);
        }

        [Fact]
        public void ApplySigningProfileSignsPayloadThenSecret()
        {
            Play(Game());
            var payload = Encoding.UTF8.GetBytes("{\"messages\":[]}");

            string signature = null;
            Interface.ApplySigningProfile(sign => signature = sign(payload));
            Assert.Equal(Md5Hex(payload, GameSecret), signature);
        }

        [Fact]
        public void SetAppFillsChildrenAndNullClearsAll()
        {
            var settings = ScriptableObject.CreateInstance<BrainCloudSettings>();
            settings.SetApp(Game(Child("23456")));

            // SetApp copies the children into AdditionalApps, and each child hands its secret out
            // through Use, never as a return value.
            var child = Assert.Single(settings.AdditionalApps);
            string childSecret = null;
            child.Use(value => childSecret = value);
            Assert.Equal(("Child", "23456", ChildSecret), (child.Name.Get(), child.Id.Get(), childSecret));

            // SetApp(null) leaves an empty id, an empty secret and no additional apps once play
            // starts.
            settings.SetApp(null);
            Play(settings);
            string secret = null;
            Interface.ApplyProfile(value => secret = value);
            Assert.Equal(("", ""), (Interface.AppId, secret));
            Assert.False(Interface.HasAdditionalApps);
        }

        [Fact]
        public void SettingsAreTakenOnlyInTheEditorOutsidePlayMode()
        {
            var taken = ScriptableObject.CreateInstance<BrainCloudSettings>();
            var other = ScriptableObject.CreateInstance<BrainCloudSettings>();
            Application.isEditor = true;
            Application.isPlaying = false;
            // Three cases follow: in the editor outside play mode the assignment is taken, in play
            // mode it is ignored, and outside the editor it is ignored as well.
            Plugin.Instance.Settings = taken;
            Assert.Same(taken, Plugin.Instance.Settings);

            Application.isPlaying = true;
            Plugin.Instance.Settings = other;
            Assert.Same(taken, Plugin.Instance.Settings);

            Application.isEditor = false;
            Application.isPlaying = false;
            Plugin.Instance.Settings = other;
            Assert.Same(taken, Plugin.Instance.Settings);
        }

        [Fact]
        public void PlayModeLoadsTheSettingsFromResources()
        {
            var settings = Play(Game());

            Assert.Same(settings, Plugin.Instance.Settings);
        }

        [Fact]
        public void InterfaceReadsTheSettingsAndTheApplication()
        {
            var settings = ScriptableObject.CreateInstance<BrainCloudSettings>();
            settings.SetApp(Game());
            settings.DispatcherURL.Set("https://dispatch.test");
            settings.EnableLogging = true;
            Play(settings);
            // The version is set after Play, so AppVersion reads Application.version at call time
            // rather than keeping a copy.
            Application.version = "2.3.4";

            Assert.Equal("https://dispatch.test/dispatcherv2", Interface.DispatcherURL);
            Assert.Equal("12345", Interface.AppId);
            Assert.Equal("2.3.4", Interface.AppVersion);
            Assert.True(Interface.EnableLogging);
        }

        [Fact]
        public void ApplyProfilesHandsEveryAppIdWithItsSecret()
        {
            Play(Game(Child("23456")));

            Dictionary<string, string> secrets = null;
            Interface.ApplyProfiles(value => secrets = value);
            Assert.Equal(new Dictionary<string, string> { ["12345"] = GameSecret, ["23456"] = ChildSecret }, secrets);

            // Equal ids, among the children or with the game's, keep one entry; the game's own secret wins.
            Play(Game(Child("23456"), Child("23456"), Child("12345")));
            Interface.ApplyProfiles(value => secrets = value);
            Assert.Equal(new Dictionary<string, string> { ["12345"] = GameSecret, ["23456"] = ChildSecret }, secrets);
        }

        [Fact]
        public void ApplySigningProfilesSignsForEveryAppIdButAnEmptyOne()
        {
            // A child with an empty id gets no signer, so only "12345" and "23456" appear in the
            // result.
            Play(Game(Child("23456"), Child("")));
            var payload = Encoding.UTF8.GetBytes("payload");

            Dictionary<string, string> signatures = null;
            Interface.ApplySigningProfiles(signers => signatures = signers.ToDictionary(pair => pair.Key, pair => pair.Value(payload)));
            Assert.Equal(new Dictionary<string, string>
            {
                ["12345"] = Md5Hex(payload, GameSecret),
                ["23456"] = Md5Hex(payload, ChildSecret)
            }, signatures);
        }

        [Fact]
        public void ChildAppIdListLeavesOutAnEmptyId()
        {
            Play(Game(Child("23456"), Child("")));

            Assert.True(Interface.HasAdditionalApps);
            // HasAdditionalApps is true with the two children here, while the id list keeps only
            // "23456".
            Assert.Equal(new[] { "23456" }, Interface.GetChildAppIdList());
        }
    }
}
