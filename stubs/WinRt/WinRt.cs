// Stand-in for the Windows Runtime on Linux: only the types and members that Voice.cs and
// FaceTracker.cs call. Speech hands on to espeak-ng; face detection (a device stand-in) reports
// the bright part of a frame as one face.
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Windows.Foundation
{
    public interface IAsyncOperation<T>
    {
        Task<T> AsTask(CancellationToken ct = default);
        TaskAwaiter<T> GetAwaiter();
    }

    internal sealed class AsyncOperation<T>(Func<CancellationToken, Task<T>> run) : IAsyncOperation<T>
    {
        public Task<T> AsTask(CancellationToken ct = default) => run(ct);
        /// <summary>
        /// Every await or AsTask call runs the work again, unlike a Windows operation, which starts
        /// once and shares its result.
        /// </summary>
        public TaskAwaiter<T> GetAwaiter() => run(CancellationToken.None).GetAwaiter();
    }
}

namespace Windows.Storage.Streams
{
    using Windows.Foundation;

    public interface IBuffer
    {
        byte[] Data { get; }
    }

    public interface IInputStream
    {
        Stream Stream { get; }
    }

    public sealed class DataReader(IInputStream input) : IDisposable
    {
        readonly MemoryStream loaded = new();

        public IAsyncOperation<uint> LoadAsync(uint count) => new AsyncOperation<uint>(async ct =>
        {
            var buffer = new byte[count];
            int read = await input.Stream.ReadAtLeastAsync(buffer, buffer.Length, false, ct);
            loaded.Write(buffer, 0, read);
            loaded.Position = 0;
            return (uint)read;
        });

        public void ReadBytes(byte[] value) => loaded.ReadExactly(value);

        public void Dispose() => loaded.Dispose();
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    using global::Windows.Storage.Streams;

    public static class WindowsRuntimeBufferExtensions
    {
        sealed class Buffer(byte[] data) : IBuffer
        {
            public byte[] Data => data;
        }

        public static IBuffer AsBuffer(this byte[] source) => new Buffer(source);
    }
}

namespace Windows.Graphics.Imaging
{
    using global::Windows.Storage.Streams;

    public enum BitmapPixelFormat { Gray8 = 62 }

    public struct BitmapBounds
    {
        public uint X, Y, Width, Height;
    }

    public sealed class SoftwareBitmap : IDisposable
    {
        internal byte[] Pixels { get; }
        internal int Width { get; }
        internal int Height { get; }

        SoftwareBitmap(byte[] pixels, int width, int height) => (Pixels, Width, Height) = (pixels, width, height);

        /// <summary>
        /// The format is ignored, and the bytes are read as one byte per pixel, row after row,
        /// whereas Windows lays them out by the format given.
        /// </summary>
        public static SoftwareBitmap CreateCopyFromBuffer(IBuffer source, BitmapPixelFormat format, int width, int height)
            => new((byte[])source.Data.Clone(), width, height);

        public void Dispose() { }
    }
}

namespace Windows.Media.FaceAnalysis
{
    using Windows.Foundation;
    using Windows.Graphics.Imaging;

    public sealed class DetectedFace
    {
        public BitmapBounds FaceBox { get; init; }
    }

    public sealed class FaceDetector
    {
        /// <summary>Pixels this bright and brighter count as the face.</summary>
        const byte Bright = 200;

        /// <summary>
        /// Always true in this stub, while on Windows it depends on the device.
        /// </summary>
        public static bool IsSupported => true;

        public static IAsyncOperation<FaceDetector> CreateAsync()
            => new AsyncOperation<FaceDetector>(_ => Task.FromResult(new FaceDetector()));

        public IAsyncOperation<IList<DetectedFace>> DetectFacesAsync(SoftwareBitmap image)
            => new AsyncOperation<IList<DetectedFace>>(_ => Task.FromResult(Detect(image)));

        static IList<DetectedFace> Detect(SoftwareBitmap image)
        {
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    if (image.Pixels[y * image.Width + x] >= Bright)
                    {
                        // Bright pixels only at (3,2) and (5,4) give one box at X 3, Y 2 with
                        // Width 3 and Height 3; with none, no face is returned.
                        left = Math.Min(left, x); right = Math.Max(right, x);
                        top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                    }
            if (right < 0) return [];
            return [new DetectedFace { FaceBox = new BitmapBounds
                { X = (uint)left, Y = (uint)top, Width = (uint)(right - left + 1), Height = (uint)(bottom - top + 1) } }];
        }
    }
}

namespace Windows.Media.SpeechSynthesis
{
    using Windows.Foundation;
    using global::Windows.Storage.Streams;

    public sealed class VoiceInformation(string displayName, string language)
    {
        public string DisplayName => displayName;
        public string Language => language;
    }

    public enum SpeechAppendedSilence { Default }

    public sealed class SpeechSynthesizerOptions
    {
        public double SpeakingRate { get; set; } = 1.0;
        public SpeechAppendedSilence AppendedSilence { get; set; }
    }

    public sealed class SpeechSynthesisStream(byte[] data) : IDisposable
    {
        sealed class Input(Stream stream) : IInputStream
        {
            public Stream Stream => stream;
        }

        public ulong Size => (ulong)data.Length;

        public IInputStream GetInputStreamAt(ulong position) => new Input(new MemoryStream(data, (int)position, data.Length - (int)position));

        public void Dispose() { }
    }

    public sealed class SpeechSynthesizer : IDisposable
    {
        /// <summary>espeak-ng's own speed in words per minute at a rate of 1.0.</summary>
        const int NormalWordsPerMinute = 175;

        static bool HasEspeak => (Environment.GetEnvironmentVariable("PATH") ?? "")
            .Split(Path.PathSeparator).Any(dir => File.Exists(Path.Combine(dir, "espeak-ng")));

        public static IReadOnlyList<VoiceInformation> AllVoices
            => HasEspeak ? [new VoiceInformation("espeak-ng Nederlands", "nl-NL")] : [];

        /// <summary>
        /// The voice is stored, but synthesis always uses espeak-ng's Dutch voice, unlike Windows,
        /// which speaks with the voice that was set.
        /// </summary>
        public VoiceInformation? Voice { get; set; }
        public SpeechSynthesizerOptions Options { get; } = new();

        public IAsyncOperation<SpeechSynthesisStream> SynthesizeTextToStreamAsync(string text)
            => new AsyncOperation<SpeechSynthesisStream>(async ct =>
            {
                var start = new ProcessStartInfo("espeak-ng") { RedirectStandardOutput = true, RedirectStandardInput = true };
                foreach (var arg in new[] { "-v", "nl", "-s", ((int)(NormalWordsPerMinute * Options.SpeakingRate)).ToString(), "--stdout" })
                    start.ArgumentList.Add(arg);
                using var process = Process.Start(start)!;
                await process.StandardInput.WriteAsync(text);
                process.StandardInput.Close();
                using var wav = new MemoryStream();
                await process.StandardOutput.BaseStream.CopyToAsync(wav, ct);
                await process.WaitForExitAsync(ct);
                if (process.ExitCode != 0) throw new InvalidOperationException($"espeak-ng stopte met code {process.ExitCode}");
                return new SpeechSynthesisStream(wav.ToArray());
            });

        public void Dispose() { }
    }
}
