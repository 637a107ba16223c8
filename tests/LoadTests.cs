/*
 * Checks that the plugin's startup reads its config and writes every setting back with a
 * description. It also checks that startup loads two embedded WAV sounds and registers one store
 * item with a built prefab and a drawn icon. LogOf captures the log written during an action, and
 * the private WavLoader.Parse is reached through reflection so it can be fed handmade byte
 * streams.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace TikkaMasala.Tests
{
    // Jobs 1 and 2: the plugin loads its settings, its sounds and its store item.
    public class LoadTests : Round
    {
        [Fact]
        public void Awake_reads_edited_settings_and_writes_every_one()
        {
            // Price = -5 is kept as set, but the store price and the credits worth both come out
            // as 0; settings left out, such as VoreRepeats, take their defaults.
            string log = LogOf(() => Load("[General]\nPrice = -5\n[Holding]\nPositionOffset = 1, 2.5, -3\n"));

            Assert.Contains("loaded", log);
            Assert.Equal(-5, Plugin.Price.Value);
            Assert.Equal(3, Plugin.VoreRepeats.Value);
            var (item, price) = Assert.Single(Items.shopItems);
            Assert.Equal(0, price);
            Assert.Equal(0, item.creditsWorth);
            Assert.Equal((1f, 2.5f, -3f), (item.positionOffset.x, item.positionOffset.y, item.positionOffset.z));
            string[] file = File.ReadAllLines(ConfigPath);
            // Sixteen settings are each written as a "## " description line plus a "key = value"
            // line, across four sections in this order.
            Assert.Equal(16, file.Count(l => l.StartsWith("## ")));
            Assert.Equal(16, file.Count(l => !l.StartsWith("#") && l.Contains(" = ")));
            Assert.Equal(new[] { "[General]", "[Eating]", "[Vomit]", "[Holding]" }, file.Where(l => l.StartsWith("[")));
            Assert.Contains("Price = -5", file);
            Assert.Contains("MaxSplats = 250", file);
        }

        [Fact]
        public void Awake_builds_the_store_items_prefab_and_icon()
        {
            Load();
            Item item = Plugin.TikkaItem;
            GameObject prefab = item.spawnPrefab;

            // The prefab is kept inactive, and its NetworkObject neither syncs parent changes nor
            // is destroyed with its owner.
            Assert.False(prefab.activeSelf);
            var net = prefab.GetComponent<NetworkObject>();
            Assert.False(net.AutoObjectParentSync);
            Assert.True(net.DontDestroyWithOwner);
            var box = prefab.GetComponent<BoxCollider>();
            Assert.Equal((0.02f, 0.12f), (box.center.y, box.size.y));
            var source = prefab.GetComponent<AudioSource>();
            Assert.Equal((false, 1f, AudioRolloffMode.Linear, 15f), (source.playOnAwake, source.spatialBlend, source.rolloffMode, source.maxDistance));
            Assert.Same(item, prefab.GetComponent<TikkaMasalaItem>().itemProperties);
            var scan = prefab.transform.GetComponentInChildren<ScanNodeProperties>();
            Assert.Equal((22, "Tikka Masala", 13), (scan.gameObject.layer, scan.headerText, scan.maxRange));

            Texture2D icon = item.itemIcon.texture;
            Assert.Equal((64, 64), (icon.width, icon.height));
            // The icon is 64 by 64 with a transparent corner; the other samples pin single
            // channels of drawn pixels.
            Assert.Equal(0f, icon.GetPixel(0, 0).a);
            Assert.Equal(0.95f, icon.GetPixel(32, 60).r);
            Assert.Equal(0.36f, icon.GetPixel(32, 32).g);
            Assert.Equal(0.55f, icon.GetPixel(23, 37).g);
        }

        [Fact]
        public void Embedded_sounds_load_as_their_files_say()
        {
            Load();
            foreach (var (resource, clip) in new[] { ("vore.wav", Plugin.VoreClip), ("vomit.wav", Plugin.VomitClip) })
            {
                var file = new BinaryReader(typeof(Plugin).Assembly.GetManifestResourceStream(resource));
                // These fixed offsets belong to a canonical 44-byte header: channels at 22, sample
                // rate at 24 and data size at 40. Halving the data size gives the frame count only
                // for 16-bit mono, so the check holds only for files of that layout.
                byte[] header = file.ReadBytes(44);
                Assert.Equal(System.BitConverter.ToInt16(header, 22), clip.channels);
                Assert.Equal(System.BitConverter.ToInt32(header, 24), clip.frequency);
                Assert.Equal(System.BitConverter.ToInt32(header, 40) / 2, clip.samples);
            }
        }

        [Fact]
        public void A_missing_sound_logs_an_error_and_gives_null()
        {
            Load();
            AudioClip clip = null;
            string log = LogOf(() => clip = WavLoader.LoadEmbedded("missing.wav", "Missing"));
            Assert.Null(clip);
            // The error level appears in the captured log, and the loader returns null instead of
            // throwing.
            Assert.Contains("[Error", log);
        }

        [Fact]
        public void Parse_skips_an_odd_chunk_with_its_pad_and_refuses_other_bit_depths()
        {
            MethodInfo parse = typeof(WavLoader).GetMethod("Parse", BindingFlags.NonPublic | BindingFlags.Static);

            var clip = (AudioClip)parse.Invoke(null, new object[] { Wav(16), "Stereo" });
            Assert.Equal((2, 2, 8000), (clip.samples, clip.channels, clip.frequency));
            // Parse accepts only 16-bit data; the 8-bit stream's InvalidDataException arrives
            // wrapped in a TargetInvocationException because the call goes through Invoke.
            var error = Assert.Throws<TargetInvocationException>(() => parse.Invoke(null, new object[] { Wav(8), "Bytes" }));
            Assert.IsType<InvalidDataException>(error.InnerException);
        }

        // Stereo at 8 kHz, with a 3-byte chunk and its pad byte before two frames of data.
        static byte[] Wav(short bits)
        {
            var bytes = new MemoryStream();
            var w = new BinaryWriter(bytes);
            w.Write("RIFF"u8); w.Write(0); w.Write("WAVE"u8);
            // PCM fmt chunk: format 1, 2 channels, 8000 Hz, byte rate 32000 = 8000 × 4, block
            // align 4.
            w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(8000); w.Write(32000);
            w.Write((short)4); w.Write(bits);
            // A LIST chunk of odd size 3 is followed by its zero pad byte, which Parse must skip
            // to reach the data chunk.
            w.Write("LIST"u8); w.Write(3); w.Write(new byte[] { 1, 2, 3, 0 });
            // Eight data bytes at block align 4 make the two frames the test expects.
            w.Write("data"u8); w.Write(8); w.Write(new byte[8]);
            return bytes.ToArray();
        }
    }
}
