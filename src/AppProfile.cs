/*
 * Holds one app's name and id as ConfigValue fields and spreads its secret across 32 more
 * ConfigValue slots. Set turns the secret into bytes, has ValueCodec split them into 32 base64
 * strings, and stores each string encrypted in one slot. Use decrypts every slot, lets ValueCodec
 * XOR the joining subset back together, and passes the rebuilt string to a callback. Sign runs Use
 * and hashes the payload followed by the secret. Because this is a struct, a changed copy only
 * persists once it is written back to the field or list it came from.
 */
using System;
using UnityEngine;

namespace BrainCloud.Plugin
{
    [Serializable]
    public struct AppProfile
    {
        [SerializeField]
        public ConfigValue Name;
        [SerializeField]
        public ConfigValue Id;
        [SerializeField]
        ConfigValue Region;
        [SerializeField]
        ConfigValue Locale;
        [SerializeField]
        ConfigValue Channel;
        [SerializeField]
        ConfigValue Segment;
        [SerializeField]
        ConfigValue Zone;
        [SerializeField]
        ConfigValue Realm;
        [SerializeField]
        ConfigValue Cohort;
        [SerializeField]
        ConfigValue Tier;
        [SerializeField]
        ConfigValue Variant;
        [SerializeField]
        ConfigValue Flavor;
        [SerializeField]
        ConfigValue Edition;
        [SerializeField]
        ConfigValue Track;
        [SerializeField]
        ConfigValue Stage;
        [SerializeField]
        ConfigValue Wave;
        [SerializeField]
        ConfigValue Batch;
        [SerializeField]
        ConfigValue Bucket;
        [SerializeField]
        ConfigValue Shard;
        [SerializeField]
        ConfigValue Cluster;
        [SerializeField]
        ConfigValue Node;
        [SerializeField]
        ConfigValue Ring;
        [SerializeField]
        ConfigValue Sector;
        [SerializeField]
        ConfigValue District;
        [SerializeField]
        ConfigValue Domain;
        [SerializeField]
        ConfigValue Cell;
        [SerializeField]
        ConfigValue Grid;
        [SerializeField]
        ConfigValue Lane;
        [SerializeField]
        ConfigValue Slice;
        [SerializeField]
        ConfigValue Layer;
        [SerializeField]
        ConfigValue Tag;
        [SerializeField]
        ConfigValue Label;
        [SerializeField]
        ConfigValue Marker;
        [SerializeField]
        ConfigValue Facet;

        /// <summary>
        /// This fixed order makes array index i equal ValueCodec slot i, so it must match Restore
        /// and the indices in JoinIndices and DecoyGroups.
        /// </summary>
        ConfigValue[] Snapshot()
        {
            return new[]
            {
                Region, Locale, Channel, Segment, Zone,
                Realm, Cohort, Tier, Variant, Flavor, Edition, Track,
                Stage, Wave, Batch, Bucket, Shard, Cluster, Node, Ring,
                Sector, District, Domain, Cell, Grid, Lane, Slice, Layer,
                Tag, Label, Marker, Facet
            };
        }

        /// <summary>
        /// Inverse of Snapshot in the same order; values needs at least 32 entries or the indexing
        /// throws IndexOutOfRangeException.
        /// </summary>
        void Restore(ConfigValue[] values)
        {
            Region = values[0]; Locale = values[1]; Channel = values[2]; Segment = values[3]; Zone = values[4];
            Realm = values[5]; Cohort = values[6]; Tier = values[7]; Variant = values[8]; Flavor = values[9]; Edition = values[10]; Track = values[11];
            Stage = values[12]; Wave = values[13]; Batch = values[14]; Bucket = values[15]; Shard = values[16]; Cluster = values[17]; Node = values[18]; Ring = values[19];
            Sector = values[20]; District = values[21]; Domain = values[22]; Cell = values[23]; Grid = values[24]; Lane = values[25]; Slice = values[26]; Layer = values[27];
            Tag = values[28]; Label = values[29]; Marker = values[30]; Facet = values[31];
        }

        /// <summary>
        /// All 32 slots are decrypted into their base64 strings, although JoinSlots reads only the
        /// seven joining ones.
        /// </summary>
        public void Use(Action<string> use)
        {
            var slots = Snapshot();
            var plaintexts = new string[slots.Length];
            for (int i = 0; i < slots.Length; i++)
            {
                string slotValue = null;
                slots[i].Use(v => slotValue = v);
                plaintexts[i] = slotValue;
            }

            var joinedBytes = ValueCodec.JoinSlots(plaintexts);
            // A 16-byte result comes from Set's GUID branch and is printed in Guid's default
            // hyphenated lowercase form, so a secret entered with braces or upper case comes back
            // normalised; other lengths are read as UTF-8 text.
            var secret = joinedBytes.Length == 16
                ? new Guid(joinedBytes).ToString()
                : System.Text.Encoding.UTF8.GetString(joinedBytes);
            // The joined bytes are zeroed once the string exists, before the callback runs.
            Array.Clear(joinedBytes, 0, joinedBytes.Length);

            use(secret);
        }

        /// <summary>
        /// The secret only exists inside the Use callback; the signature is captured there and
        /// returned afterwards.
        /// </summary>
        public string Sign(byte[] payloadBytes)
        {
            string signature = null;
            Use(plaintext =>
            {
                var secretBytes = System.Text.Encoding.UTF8.GetBytes(plaintext);
                signature = ComputeSignatureHash(payloadBytes, secretBytes);
            });
            return signature;
        }

        /// <summary>
        /// Hashes payload then secret as one MD5 stream. TransformBlock copies its input into the
        /// output buffer, which here is the payload itself, so the payload is unchanged.
        /// </summary>
        static string ComputeSignatureHash(byte[] payloadBytes, byte[] secretBytes)
        {
            byte[] hashBytes;
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                md5.TransformBlock(payloadBytes, 0, payloadBytes.Length, payloadBytes, 0);
                md5.TransformFinalBlock(secretBytes, 0, secretBytes.Length);
                hashBytes = md5.Hash;
            }
            // Wipes the secret bytes that Sign built from the plaintext.
            Array.Clear(secretBytes, 0, secretBytes.Length);

            // Writes two uppercase hex digits per byte, so 16 hash bytes give 32 characters; for
            // example, 0x0A becomes "0A".
            var hex = new System.Text.StringBuilder();
            foreach (var b in hashBytes)
                hex.Append(b.ToString("X2"));
            return hex.ToString();
        }

        /// <summary>
        /// A GUID-shaped value becomes its 16 ToByteArray bytes, "abc" becomes 3 UTF-8 bytes, and
        /// null becomes 0 bytes, which yields 32 empty slots.
        /// </summary>
        public void Set(string value)
        {
            var secretBytes = Guid.TryParse(value, out var guid)
                ? guid.ToByteArray()
                : System.Text.Encoding.UTF8.GetBytes(value ?? "");

            // Each decoy group is solved only when a fresh GUID string's 36 UTF-8 bytes match the
            // secret length. A GUID secret of 16 bytes therefore never gets decoys, while a
            // 36-byte text secret does.
            var slots = ValueCodec.SplitIntoSlots(secretBytes, applyDecoys: true);
            Array.Clear(secretBytes, 0, secretBytes.Length);

            var stored = new ConfigValue[slots.Length];
            for (int i = 0; i < stored.Length; i++)
            {
                // Each slot string is encrypted again by ConfigValue with its own random pad.
                stored[i] = new ConfigValue(slots[i]);
            }

            Restore(stored);
        }

        /// <summary>
        /// Every field is assigned before Set is called, because a struct constructor cannot call
        /// an instance method until all fields are definitely assigned.
        /// </summary>
        public AppProfile(App app)
        {
            Name = new ConfigValue("");
            Id = new ConfigValue("");
            Region = default;
            Locale = default;
            Channel = default;
            Segment = default;
            Zone = default;
            Realm = default;
            Cohort = default;
            Tier = default;
            Variant = default;
            Flavor = default;
            Edition = default;
            Track = default;
            Stage = default;
            Wave = default;
            Batch = default;
            Bucket = default;
            Shard = default;
            Cluster = default;
            Node = default;
            Ring = default;
            Sector = default;
            District = default;
            Domain = default;
            Cell = default;
            Grid = default;
            Lane = default;
            Slice = default;
            Layer = default;
            Tag = default;
            Label = default;
            Marker = default;
            Facet = default;

            // With no app, the name and id stay empty but the slots still receive an encoded empty
            // secret.
            if (app != null)
            {
                Name.Set(app.Name);
                Id.Set(app.Id);
                Set(app.Secret);
            }
            else
            {
                Set("");
            }
        }

        /// <summary>
        /// Updates this value in place the same way the constructor does; a null app clears the
        /// name, id and secret.
        /// </summary>
        public void SetApp(App app)
        {
            if (app == null)
            {
                Name.Set("");
                Id.Set("");
                Set("");
            }
            else
            {
                Name.Set(app.Name);
                Id.Set(app.Id);
                Set(app.Secret);
            }
        }
    }
}
