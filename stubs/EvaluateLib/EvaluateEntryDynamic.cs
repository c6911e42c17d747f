// Stand-in for EvaluateLib.Dynamic.EvaluateEntryDynamic, the loader of the native speech-evaluation
// engine (iFlySEc.dll). It records the default microphone with NAudio and "evaluates" a recording by
// measuring the audio itself; the engine and dependency paths given to it are not used.
//
// The .dat result file (TempPath\DistName) is plain UTF-8 text, one Key=Value per line, invariant culture:
//   Score=<int 0..100>        100 * min(1, VoicedMs / (ExpectedMs / 2)) * min(1, Level / 50)
//   DurationMs=<int>          length of the evaluated audio
//   VoicedMs=<int>            total length of voiced 20 ms frames (level >= 30)
//   VoicedRatio=<0.00..1.00>  voiced frames / all frames
//   Level=<int 0..100>        mean level of the voiced frames (0 when none)
//   ExpectedMs=<int>          RecordInfo.SoundLen * 100, or DurationMs when SoundLen is 0
//   Category=<string>         EvalParms["category"], empty when not given
// A level maps the RMS of 16-bit samples from -60 dBFS (0) to 0 dBFS (100).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvaluateLib.Interface;
using NAudio;
using NAudio.Wave;

namespace EvaluateLib.Dynamic
{
    public class EvaluateEntryDynamic : IEvaluateEntry
    {
        private const int FrameBytes = 640;     // 20 ms at 16 kHz mono 16-bit
        private const int BytesPerTenth = 3200; // 100 ms
        private const int VoicedLevel = 30;
        private const int EvalError = -1;

        private WaveInEvent _waveIn;
        private MemoryStream _evalAudio;

        public event EventHandler<OnRecordBeginEventArgs> OnRecordBegin;
        public event EventHandler<OnRecordEndEventArgs> OnRecordEnd;
        public event EventHandler<OnMeterChangedEventArgs> OnMeterChanged;
        public event EventHandler<OnRegumvOverEventArgs> OnRegumvOver;
        public event EventHandler<OnEvalOverEventArgs> OnEvalOver;
        public event EventHandler<EvalLogDetail> EvalLogDetail;

        public EvaluateEntryDynamic(string configPath, string engineDllPath, List<string> dependDlls)
        {
        }

        /// <summary>Raises OnRecordBegin on the calling thread; the other record events come from the capture thread.</summary>
        public void StartRecord(RecordInfo info)
        {
            StopRecord();
            if (WaveInEvent.DeviceCount == 0)
            {
                Fail(info, (int)MmResult.BadDeviceId, "未检测到麦克风，请连接麦克风后重新启动程序。");
                return;
            }
            Directory.CreateDirectory(info.TempPath);
            string file = Path.Combine(info.TempPath, info.SoundName);
            // Built on a pool thread: without a SynchronizationContext NAudio raises RecordingStopped on
            // its capture thread, so OnRecordEnd never waits for a UI thread that may be waiting for it.
            var waveIn = Task.Run(() => new WaveInEvent { DeviceNumber = -1, WaveFormat = new WaveFormat(16000, 16, 1), BufferMilliseconds = 100 }).Result;
            var writer = new WaveFileWriter(file, waveIn.WaveFormat);
            long maxBytes = info.SoundLen * (long)BytesPerTenth;
            int peak = 0;
            waveIn.DataAvailable += (s, e) =>
            {
                writer.Write(e.Buffer, 0, e.BytesRecorded);
                int level = Level(e.Buffer, 0, e.BytesRecorded);
                peak = Math.Max(peak, level);
                var chunk = new byte[e.BytesRecorded];
                Buffer.BlockCopy(e.Buffer, 0, chunk, 0, e.BytesRecorded);
                OnMeterChanged?.Invoke(this, new OnMeterChangedEventArgs { Value = level, WavBuffer = chunk });
                if (maxBytes > 0 && writer.Length >= maxBytes)
                {
                    maxBytes = 0;
                    waveIn.StopRecording();
                }
            };
            waveIn.RecordingStopped += (s, e) =>
            {
                writer.Dispose();
                waveIn.Dispose();
                Interlocked.CompareExchange(ref _waveIn, null, waveIn);
                Log(e.Exception == null ? 0 : EvalError, "录音结束 " + file + (e.Exception == null ? "" : " " + e.Exception.Message), "StopRecord");
                EndRecord(info, peak);
            };
            try
            {
                waveIn.StartRecording();
            }
            catch (MmException ex)
            {
                writer.Dispose();
                waveIn.Dispose();
                Fail(info, (int)ex.Result, "无法打开麦克风（" + ex.Message + "），请检查录音设备后重新启动程序。");
                return;
            }
            _waveIn = waveIn;
            Log(0, "录音开始 " + file, "StartRecord");
            OnRecordBegin?.Invoke(this, new OnRecordBeginEventArgs { OnRecordType = OnRecordType.RecordSuccess });
        }

        /// <summary>Stops the current recording, if any; its OnRecordEnd follows from the capture thread.</summary>
        public void StopRecord()
        {
            _waveIn?.StopRecording();
        }

        public void BeginOffLineEval(RecordInfo info)
        {
            _evalAudio = new MemoryStream();
            Log(0, "评测开始 " + info.DistName, "BeginOffLineEval");
        }

        public void DoEval(byte[] wavBuffer)
        {
            _evalAudio?.Write(wavBuffer, 0, wavBuffer.Length);
        }

        /// <summary>Measures the fed chunks (or the WAV file when none were fed), writes the .dat and raises OnEvalOver once.</summary>
        public void EndOffLineEval(RecordInfo info)
        {
            string distFile = Path.Combine(info.TempPath, info.DistName);
            try
            {
                byte[] pcm = _evalAudio != null && _evalAudio.Length > 0 ? _evalAudio.ToArray() : ReadWav(Path.Combine(info.TempPath, info.SoundName));
                string result = Measure(pcm, info);
                File.WriteAllText(distFile, result);
                Log(0, result.Trim().Replace(Environment.NewLine, ";"), "EndOffLineEval");
            }
            catch (Exception ex)
            {
                Log(EvalError, "评测失败 " + distFile + " " + ex.Message, "EndOffLineEval");
            }
            finally
            {
                _evalAudio = null;
                OnEvalOver?.Invoke(this, new OnEvalOverEventArgs { DistFile = distFile });
            }
        }

        private void Fail(RecordInfo info, int code, string message)
        {
            Log(code, message, "StartRecord");
            OnRecordBegin?.Invoke(this, new OnRecordBeginEventArgs { OnRecordType = OnRecordType.RecordFailure, ErrorMsg = message });
            EndRecord(info, 0);
        }

        private void EndRecord(RecordInfo info, int peak)
        {
            OnRecordEnd?.Invoke(this, new OnRecordEndEventArgs());
            if (info.RecordPurpose == RecordPurpose.Record)
                OnRegumvOver?.Invoke(this, new OnRegumvOverEventArgs { Result = peak });
        }

        private void Log(int code, string detail, string step)
        {
            EvalLogDetail?.Invoke(this, new EvalLogDetail { ErrCode = code, EvalDetail = detail, EvalStep = step });
        }

        private static byte[] ReadWav(string file)
        {
            if (!File.Exists(file))
                return new byte[0];
            using (var reader = new WaveFileReader(file))
            {
                var pcm = new byte[reader.Length];
                int read = reader.Read(pcm, 0, pcm.Length);
                Array.Resize(ref pcm, read);
                return pcm;
            }
        }

        private static string Measure(byte[] pcm, RecordInfo info)
        {
            int frames = pcm.Length / FrameBytes, voiced = 0;
            double levelSum = 0;
            for (int i = 0; i < frames; i++)
            {
                int level = Level(pcm, i * FrameBytes, FrameBytes);
                if (level >= VoicedLevel)
                {
                    voiced++;
                    levelSum += level;
                }
            }
            long durationMs = pcm.Length / 32;
            long voicedMs = voiced * 20L;
            int meanLevel = voiced > 0 ? (int)Math.Round(levelSum / voiced) : 0;
            long expectedMs = info.SoundLen > 0 ? info.SoundLen * 100L : durationMs;
            double coverage = expectedMs > 0 ? Math.Min(1.0, voicedMs * 2.0 / expectedMs) : 0;
            int score = (int)Math.Round(100 * coverage * Math.Min(1.0, meanLevel / 50.0));
            string category;
            if (info.EvalParms == null || !info.EvalParms.TryGetValue("category", out category))
                category = "";
            var sb = new StringBuilder();
            sb.AppendLine("Score=" + score.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("DurationMs=" + durationMs.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("VoicedMs=" + voicedMs.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("VoicedRatio=" + (frames > 0 ? (double)voiced / frames : 0).ToString("0.00", CultureInfo.InvariantCulture));
            sb.AppendLine("Level=" + meanLevel.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("ExpectedMs=" + expectedMs.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine("Category=" + category);
            return sb.ToString();
        }

        /// <summary>RMS level of 16-bit samples mapped from -60 dBFS (0) to 0 dBFS (100).</summary>
        private static int Level(byte[] buffer, int offset, int count)
        {
            int n = count / 2;
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double sample = BitConverter.ToInt16(buffer, offset + 2 * i) / 32768.0;
                sum += sample * sample;
            }
            if (sum <= 0)
                return 0;
            double db = 10 * Math.Log10(sum / n);
            return (int)Math.Max(0, Math.Min(100, (db + 60) * 100 / 60));
        }
    }
}
