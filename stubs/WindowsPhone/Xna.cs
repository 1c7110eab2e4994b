// Stand-in for the Windows Phone 7 host: XNA audio. The microphone hears the raw 16 kHz 16-bit mono
// file named by MICROPHONE_INPUT (silence when it is unset or used up) and the speaker appends what it
// plays to the file named by SPEAKER_OUTPUT; both run in real time, and their events are raised by
// FrameworkDispatcher.Update.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        public static void Update()
        {
            Microphone.Default.Update();
            foreach (DynamicSoundEffectInstance instance in DynamicSoundEffectInstance.Instances.ToArray())
            {
                instance.Update();
            }
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioChannels
    {
        Mono = 1,
        Stereo = 2
    }

    public enum SoundState
    {
        Playing,
        Paused,
        Stopped
    }

    public sealed class Microphone
    {
        private static Microphone _default;

        private byte[] _input = new byte[0];
        private Stopwatch _clock;
        private int _read;
        private int _buffersReady;

        public static Microphone Default
        {
            get { return _default ?? (_default = new Microphone()); }
        }

        public int SampleRate
        {
            get { return 16000; }
        }

        public TimeSpan BufferDuration
        {
            get { return TimeSpan.FromSeconds(1); }
        }

        public event EventHandler<EventArgs> BufferReady;

        /// <summary>
        /// Bytes heard since Start; what GetData has not taken is lost on Stop.
        /// </summary>
        private int Accrued
        {
            get { return _clock == null ? _read : GetSampleSizeInBytes(_clock.Elapsed); }
        }

        /// <summary>
        /// Drops the microphone and the listeners of an earlier run, as a new process has none.
        /// </summary>
        internal static void Unload()
        {
            _default = null;
        }

        public int GetSampleSizeInBytes(TimeSpan duration)
        {
            return (int)(duration.TotalSeconds * SampleRate) * 2;
        }

        public TimeSpan GetSampleDuration(int sizeInBytes)
        {
            return TimeSpan.FromSeconds(sizeInBytes / 2.0 / SampleRate);
        }

        public void Start()
        {
            string path = Environment.GetEnvironmentVariable("MICROPHONE_INPUT");
            _input = string.IsNullOrEmpty(path) ? new byte[0] : File.ReadAllBytes(path);
            _read = 0;
            _buffersReady = 0;
            _clock = Stopwatch.StartNew();
        }

        public void Stop()
        {
            _clock = null;
        }

        public int GetData(byte[] buffer)
        {
            int count = Math.Min(buffer.Length, Accrued - _read);
            Array.Clear(buffer, 0, count);
            if (_read < _input.Length)
            {
                Array.Copy(_input, _read, buffer, 0, Math.Min(count, _input.Length - _read));
            }
            _read += count;
            return count;
        }

        /// <summary>
        /// Raises BufferReady once for each full buffer heard.
        /// </summary>
        internal void Update()
        {
            while (_clock != null && Accrued >= (_buffersReady + 1) * GetSampleSizeInBytes(BufferDuration))
            {
                _buffersReady++;
                BufferReady(this, EventArgs.Empty);
            }
        }
    }

    public sealed class DynamicSoundEffectInstance
    {
        internal static readonly List<DynamicSoundEffectInstance> Instances = new List<DynamicSoundEffectInstance>();

        private readonly Queue<byte[]> _buffers = new Queue<byte[]>();
        private readonly int _bytesPerSecond;
        private DateTime _played;
        private int _offset;
        private int _ended;

        public DynamicSoundEffectInstance(int sampleRate, AudioChannels channels)
        {
            _bytesPerSecond = sampleRate * 2 * (int)channels;
            State = SoundState.Stopped;
            Instances.Add(this);
        }

        public SoundState State { get; private set; }

        public int PendingBufferCount
        {
            get { return _buffers.Count; }
        }

        public event EventHandler<EventArgs> BufferNeeded;

        public void SubmitBuffer(byte[] buffer)
        {
            _buffers.Enqueue(buffer);
        }

        public void Play()
        {
            Advance();
            State = SoundState.Playing;
        }

        public void Pause()
        {
            Advance();
            State = SoundState.Paused;
        }

        public void Resume()
        {
            Play();
        }

        /// <summary>
        /// Drops the buffers that have not been played.
        /// </summary>
        public void Stop()
        {
            Advance();
            State = SoundState.Stopped;
            _buffers.Clear();
            _offset = 0;
        }

        /// <summary>
        /// Raises BufferNeeded once for each buffer that has ended.
        /// </summary>
        internal void Update()
        {
            Advance();
            for (; _ended > 0; _ended--)
            {
                if (BufferNeeded != null)
                {
                    BufferNeeded(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Plays what the time since the last call covers, whole samples only.
        /// </summary>
        private void Advance()
        {
            DateTime now = DateTime.UtcNow;
            if (State != SoundState.Playing || _buffers.Count == 0)
            {
                _played = now;
                return;
            }
            long bytes = (now - _played).Ticks * _bytesPerSecond / TimeSpan.TicksPerSecond / 2 * 2;
            _played += TimeSpan.FromTicks(bytes * TimeSpan.TicksPerSecond / _bytesPerSecond);
            while (bytes > 0 && _buffers.Count > 0)
            {
                byte[] buffer = _buffers.Peek();
                int count = (int)Math.Min(bytes, buffer.Length - _offset);
                string path = Environment.GetEnvironmentVariable("SPEAKER_OUTPUT");
                if (!string.IsNullOrEmpty(path))
                {
                    using (FileStream speaker = new FileStream(path, FileMode.Append))
                    {
                        speaker.Write(buffer, _offset, count);
                    }
                }
                _offset += count;
                bytes -= count;
                if (_offset == buffer.Length)
                {
                    _buffers.Dequeue();
                    _offset = 0;
                    _ended++;
                }
            }
        }
    }
}
