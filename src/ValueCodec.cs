/*
 * Splits a secret into 32 random-looking byte slots and joins them back, and encrypts single
 * values with a random pad. SplitIntoSlots fills every slot with random bytes, then solves one
 * slot so that the seven JoinIndices slots XOR to the secret. It can then solve further groups so
 * they XOR to random GUID strings; JoinSlots undoes only the first step. EncodeShare and
 * DecodeShare XOR bytes with an HMAC-SHA256 keystream keyed by EmbeddedMixKey and salted with the
 * pad, so the same operation both encrypts and decrypts.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace BrainCloud.Plugin
{
    [Obfuscation(Feature = "rename", Exclude = false, ApplyToMembers = true)]
    static class ValueCodec
    {
        /// <summary>
        /// Must equal the number of slots that AppProfile.Snapshot returns and Restore reads.
        /// </summary>
        internal const int SlotCount = 32;

        // Mix key used by the share cipher.
        static readonly byte[] EmbeddedMixKey =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        // Exactly seven slot indices: these XOR to reconstruct the secret. Each share lives in exactly one
        // slot, so no single slot plaintext is the secret.
        static readonly int[] JoinIndices = { 4, 19, 28, 1, 6, 0, 15 };

        // Groups of 3-16 slot indices whose XOR is solved to equal a decoy GUID string when its length
        // matches the secret's. None reconstructs the secret.
        static readonly int[][] DecoyGroups =
        {
            new[] { 21, 28, 3 },
            new[] { 14, 2, 11, 9, 19, 27, 0, 28, 7 },
            new[] { 4, 2, 28, 5, 10 },
            new[] { 0, 5, 19, 9, 21, 16, 2, 24, 1, 4, 14, 11, 13 },
            new[] { 16, 11, 5, 17 },
            new[] { 5, 28, 1, 21, 27, 9, 2, 19, 14, 24, 0, 16, 6, 4, 8, 20 },
            new[] { 8, 19, 11, 14, 16, 23 },
            new[] { 2, 21, 11, 14, 27, 4, 28, 19, 16, 24, 26 },
            new[] { 28, 6, 29 },
            new[] { 24, 5, 28, 0, 19, 27, 8, 31 },
            new[] { 1, 28, 11, 0, 4, 27, 19, 6, 21, 16, 14, 5, 8, 30 },
            new[] { 11, 28, 16, 8, 25 },
            new[] { 28, 8, 2, 14, 24, 5, 1, 11, 16, 22 },
            new[] { 1, 4, 21, 18 },
            new[] { 6, 8, 16, 2, 1, 21, 4, 14, 27, 9, 28, 12 },
        };

        /// <summary>
        /// Counter mode over HMAC-SHA256: block n is the HMAC of the salt followed by n as four
        /// bytes in platform byte order, and the blocks are concatenated and cut to length. For
        /// example, a length of 36 takes all 32 bytes of block 0 and 4 bytes of block 1.
        /// </summary>
        static byte[] DeriveKeystream(byte[] key, byte[] salt, int length)
        {
            var keystream = new byte[length];
            int produced = 0;
            uint counter = 0;
            using (var hmac = new HMACSHA256(key))
            {
                while (produced < length)
                {
                    var counterBytes = BitConverter.GetBytes(counter);
                    var input = new byte[salt.Length + counterBytes.Length];
                    System.Buffer.BlockCopy(salt, 0, input, 0, salt.Length);
                    System.Buffer.BlockCopy(counterBytes, 0, input, salt.Length, counterBytes.Length);

                    var block = hmac.ComputeHash(input);
                    int take = Math.Min(block.Length, length - produced);
                    System.Buffer.BlockCopy(block, 0, keystream, produced, take);
                    produced += take;
                    counter++;
                }
            }

            return keystream;
        }

        internal static void EncodeShare(byte[] secretBytes, out byte[] share, out byte[] pad)
        {
            // The pad is as long as the secret and is fresh on every call, so encoding the same
            // value twice gives different shares. An empty secret gives an empty pad, a keystream
            // of length 0 and an empty share.
            pad = new byte[secretBytes.Length];
            if (pad.Length > 0)
            {
                using (var csprng = RandomNumberGenerator.Create())
                {
                    csprng.GetBytes(pad);
                }
            }

            var keystream = DeriveKeystream(EmbeddedMixKey, pad, secretBytes.Length);
            share = new byte[secretBytes.Length];
            for (int i = 0; i < secretBytes.Length; i++)
            {
                share[i] = (byte)(secretBytes[i] ^ keystream[i]);
            }
            Array.Clear(keystream, 0, keystream.Length);
        }

        /// <summary>
        /// share and pad must come from the same EncodeShare call; a mismatched pad yields
        /// different bytes without any error.
        /// </summary>
        internal static byte[] DecodeShare(byte[] share, byte[] pad)
        {
            var keystream = DeriveKeystream(EmbeddedMixKey, pad, share.Length);
            var result = new byte[share.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)(share[i] ^ keystream[i]);
            }
            Array.Clear(keystream, 0, keystream.Length);
            return result;
        }

        // Fixes the last member of group so that its whole group XORs to target.
        static void SolveLastSlotForTarget(byte[][] slotBytes, int[] group, byte[] target)
        {
            // XORs every group member except the last, whose slot is about to be replaced. Every
            // slot must be at least target.Length bytes long.
            var accumulator = new byte[target.Length];
            for (int i = 0; i < group.Length - 1; i++)
            {
                var bytes = slotBytes[group[i]];
                for (int j = 0; j < accumulator.Length; j++)
                {
                    accumulator[j] ^= bytes[j];
                }
            }

            var last = new byte[target.Length];
            for (int j = 0; j < last.Length; j++)
            {
                last[j] = (byte)(target[j] ^ accumulator[j]);
            }
            Array.Clear(accumulator, 0, accumulator.Length);
            // The last slot is set to target XOR the others, so the whole group now XORs to
            // target. For example, if the other members XOR to 0x5A and the target byte is 0x33,
            // the last byte becomes 0x69.
            slotBytes[group[group.Length - 1]] = last;
        }

        /// <summary>
        /// Every slot starts as secretBytes.Length random bytes, so all slots and every decoy
        /// target share that length.
        /// </summary>
        internal static string[] SplitIntoSlots(byte[] secretBytes, bool applyDecoys)
        {
            var slotBytes = new byte[SlotCount][];
            using (var csprng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < SlotCount; i++)
                {
                    slotBytes[i] = new byte[secretBytes.Length];
                    if (slotBytes[i].Length > 0)
                    {
                        csprng.GetBytes(slotBytes[i]);
                    }
                }
            }

            // The join solves slot 15. No solved slot, including slot 15 and the last member of
            // each decoy group, appears in any other group or in JoinIndices. Because of this,
            // later solving never disturbs an earlier target.
            SolveLastSlotForTarget(slotBytes, JoinIndices, secretBytes);

            if (applyDecoys)
            {
                foreach (var group in DecoyGroups)
                {
                    // A new GUID is drawn for each group, so the decoy targets differ from one
                    // another.
                    var fakeSecretBytes = Encoding.UTF8.GetBytes(Guid.NewGuid().ToString());
                    if (fakeSecretBytes.Length == secretBytes.Length)
                    {
                        SolveLastSlotForTarget(slotBytes, group, fakeSecretBytes);
                    }
                }
            }

            var slotStrings = new string[SlotCount];
            for (int i = 0; i < SlotCount; i++)
            {
                // Each slot becomes base64 text so a ConfigValue can hold it; an empty secret
                // yields empty strings. The raw bytes are zeroed after conversion.
                slotStrings[i] = Convert.ToBase64String(slotBytes[i]);
                Array.Clear(slotBytes[i], 0, slotBytes[i].Length);
            }
            return slotStrings;
        }

        /// <summary>
        /// XORs the seven JoinIndices slots in order, starting from a copy of the first. A null
        /// slot is treated as empty. The result takes the first slot's length, so a later slot
        /// shorter than that throws IndexOutOfRangeException.
        /// </summary>
        internal static byte[] JoinSlots(string[] slots)
        {
            var first = Convert.FromBase64String(slots[JoinIndices[0]] ?? "");
            var joined = new byte[first.Length];
            System.Buffer.BlockCopy(first, 0, joined, 0, first.Length);
            Array.Clear(first, 0, first.Length);
            for (int i = 1; i < JoinIndices.Length; i++)
            {
                var next = Convert.FromBase64String(slots[JoinIndices[i]] ?? "");
                for (int j = 0; j < joined.Length; j++)
                {
                    joined[j] ^= next[j];
                }
                Array.Clear(next, 0, next.Length);
            }
            return joined;
        }
    }
}
