// Does the host's part: the editor fills and saves the settings, then the player calls Interface as the game's client library does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BrainCloud.Plugin.Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            // The first four arguments are the payload, the game's name, its id and its secret,
            // and each child adds a name, id and secret triple, so seven arguments pass while six
            // fail because (6 - 4) % 3 is 2.
            if (args.Length < 4 || (args.Length - 4) % 3 != 0)
            {
                Console.Error.WriteLine("usage: <payload> <appName> <appId> <secret> [<childName> <childId> <childSecret>]...");
                return 1;
            }

            // The editor's part.
            Application.isEditor = true;
            var settings = ScriptableObject.CreateInstance<BrainCloudSettings>();
            var app = new App(args[1], args[2]) { Secret = args[3] };
            // The length check guarantees that args[i + 2] exists: with ten arguments, i takes 4
            // and 7, and each child is read from its own three consecutive arguments.
            for (int i = 4; i < args.Length; i += 3)
            {
                app.AdditionalApps.Add(new App(args[i], args[i + 1]) { Secret = args[i + 2] });
            }
            settings.SetApp(app);
            // The asset is saved under the same name the player's part loads from, so the settings
            // built above are the ones Interface reads below.
            Resources.Save(Plugin.GetSettingsFileName(), settings);

            // The player's part.
            Application.isEditor = false;
            // The flags must flip before any Interface member is read, because the settings are
            // loaded in play mode, outside the editor.
            Application.isPlaying = true;
            Application.version = "1.0.0";
            var payload = Encoding.UTF8.GetBytes(args[0]);

            Console.WriteLine($"DispatcherURL: {Interface.DispatcherURL}");
            Console.WriteLine($"AppId: {Interface.AppId}");
            Console.WriteLine($"AppVersion: {Interface.AppVersion}");
            Console.WriteLine($"EnableLogging: {Interface.EnableLogging}");
            Console.WriteLine($"HasAdditionalApps: {Interface.HasAdditionalApps}");
            Console.WriteLine($"ChildAppIds: {string.Join(", ", Interface.GetChildAppIdList())}");
            // Secrets are never returned. Interface hands them to a callback, and ApplyProfiles
            // passes a dictionary keyed by app id.
            Interface.ApplyProfile(secret => Console.WriteLine($"Secret: {secret}"));
            Interface.ApplyProfiles(secrets => Print("Secrets", secrets.Select(pair => (pair.Key, pair.Value))));
            // Each signer turns the payload bytes into the MD5 hex of the payload followed by that
            // app's secret.
            Interface.ApplySigningProfile(sign => Console.WriteLine($"Signature: {sign(payload)}"));
            Interface.ApplySigningProfiles(signers => Print("Signatures", signers.Select(pair => (pair.Key, pair.Value(payload)))));
            return 0;
        }

        /// <summary>
        /// Prints the title, then one indented "id: value" line for each row, in the order given.
        /// </summary>
        static void Print(string title, IEnumerable<(string AppId, string Value)> rows)
        {
            Console.WriteLine($"{title}:");
            foreach (var row in rows)
                Console.WriteLine($"  {row.AppId}: {row.Value}");
        }
    }
}
