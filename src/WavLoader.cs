/*
 * Turns an embedded 16-bit PCM WAV resource into a Unity AudioClip. LoadEmbedded reads the whole
 * resource into memory. Parse walks the RIFF chunks to find "fmt " and "data" and scales the
 * samples to floats. Any failure is logged and gives null.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace TikkaMasala
{
    internal static class WavLoader
    {
        internal static AudioClip LoadEmbedded(string resourceName, string clipName)
        {
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                using (var stream = asm.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                        throw new System.IO.FileNotFoundException("Embedded resource missing: " + resourceName);
                    byte[] data = new byte[stream.Length];
                    int read = 0;
                    // Stream.Read may return fewer bytes than requested, so it loops until the
                    // buffer is full or the stream ends.
                    while (read < data.Length)
                    {
                        int r = stream.Read(data, read, data.Length - read);
                        if (r <= 0) break;
                        read += r;
                    }
                    return Parse(data, clipName);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Could not load sound " + resourceName + ": " + ex);
                return null;
            }
        }

        static AudioClip Parse(byte[] b, string clipName)
        {
            int channels = 1, sampleRate = 44100, bits = 16;
            int dataStart = -1, dataSize = 0;

            // Skips the "RIFF" tag, the overall size and the "WAVE" tag.
            int pos = 12; // skip RIFF header
            while (pos + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    // Channels, sample rate and bits per sample sit at offsets 2, 4 and 14 of the
                    // fmt body. If no fmt chunk appears, the defaults apply: mono, 44100 Hz,
                    // 16-bit.
                    channels = BitConverter.ToInt16(b, body + 2);
                    sampleRate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    dataStart = body;
                    // Clamped so a data chunk whose stated size runs past the end of the file
                    // reads only the bytes present.
                    dataSize = Math.Min(size, b.Length - body);
                    break;
                }
                // Chunks are padded to even length, so a 5-byte chunk moves the next one 6 bytes
                // on.
                pos = body + size + (size & 1);
            }

            if (dataStart < 0 || bits != 16)
                throw new System.IO.InvalidDataException("Expected 16-bit PCM WAV");

            int sampleCount = dataSize / 2;
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; i++)
                samples[i] = BitConverter.ToInt16(b, dataStart + i * 2) / 32768f;

            // Length is in frames, e.g. 88200 stereo samples at 44100 Hz give 44100 frames, one
            // second.
            AudioClip clip = AudioClip.Create(clipName, sampleCount / channels, channels, sampleRate, false);
            clip.SetData(samples, 0);
            UnityEngine.Object.DontDestroyOnLoad(clip);
            return clip;
        }
    }
}
