// Stand-in for EvaluateLib.Interface of the native speech-evaluation engine: the engine facade and its event args.
using System;
using EvaluateLib.EvalResult;

namespace EvaluateLib.Interface
{
    public interface IEvaluateEntry
    {
        event EventHandler<OnRecordBeginEventArgs> OnRecordBegin;
        event EventHandler<OnRecordEndEventArgs> OnRecordEnd;
        event EventHandler<OnMeterChangedEventArgs> OnMeterChanged;
        event EventHandler<OnRegumvOverEventArgs> OnRegumvOver;
        event EventHandler<OnEvalOverEventArgs> OnEvalOver;
        event EventHandler<EvalLogDetail> EvalLogDetail;

        void StartRecord(RecordInfo info);
        void StopRecord();
        void BeginOffLineEval(RecordInfo info);
        void DoEval(byte[] wavBuffer);
        void EndOffLineEval(RecordInfo info);
    }

    public class OnRecordBeginEventArgs : EventArgs
    {
        public OnRecordType OnRecordType { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class OnRecordEndEventArgs : EventArgs
    {
    }

    public class OnMeterChangedEventArgs : EventArgs
    {
        /// <summary>Input level 0..100 of this buffer.</summary>
        public int Value { get; set; }
        /// <summary>The buffer's PCM bytes (16 kHz mono 16-bit), a copy the receiver may keep.</summary>
        public byte[] WavBuffer { get; set; }
    }

    public class OnRegumvOverEventArgs : EventArgs
    {
        /// <summary>Peak input level 0..100 of the microphone check.</summary>
        public int Result { get; set; }
    }

    public class EvalLogDetail : EventArgs
    {
        public int ErrCode { get; set; }
        public string EvalDetail { get; set; }
        public string EvalStep { get; set; }
    }

    public class OnEvalResultEventArgs : EventArgs
    {
        public int ErrorCode { get; set; }
        public ClientEvalResult EvalResult { get; set; }
    }
}
