/*
 * Stores one string as UTF-8 bytes XORed with a keystream that ValueCodec derives from a fresh
 * random pad on every Set. The decoded string is handed to a callback by Use, or returned by Get.
 * A default or never-set value decodes to an empty string.
 */
using System;
using UnityEngine;

namespace BrainCloud.Plugin
{
    // A string value stored encrypted with a random pad.
    [Serializable]
    public struct ConfigValue
    {
        [SerializeField] byte[] _share;
        [SerializeField] byte[] _pad;

        public string Get()
        {
            string result = "";
            Use(value => result = value);
            return result;
        }

        public void Use(Action<string> use)
        {
            // A null or empty share decodes to "", which covers default(ConfigValue) and an empty
            // stored value alike.
            var bytes = _share != null && _pad != null && _share.Length > 0
                ? ValueCodec.DecodeShare(_share, _pad)
                : Array.Empty<byte>();
            var value = System.Text.Encoding.UTF8.GetString(bytes);
            Array.Clear(bytes, 0, bytes.Length);
            use(value);
        }

        public void Set(string value)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(value ?? "");
            ValueCodec.EncodeShare(bytes, out _share, out _pad);
            Array.Clear(bytes, 0, bytes.Length);
        }

        public ConfigValue(string value)
        {
            _share = null;
            _pad = null;
            Set(value);
        }
    }
}
