// Stand-in for the record description types of EvaluateLib (native speech-evaluation engine wrapper).
using System;
using System.Collections.Generic;

namespace EvaluateLib
{
    public enum RecordPurpose
    {
        None,
        Evaluate,
        Record,
        OpenMicrophone,
        ExamRecordCounter
    }

    public enum EvalWay
    {
        Whole
    }

    public enum OnRecordType
    {
        RecordSuccess,
        RecordFailure
    }

    /// <summary>One recording: files TempPath\SoundName (.wav) and TempPath\DistName (.dat).</summary>
    public class RecordInfo
    {
        public RecordPurpose RecordPurpose { get; set; }
        public EvalWay EvalWay { get; set; }
        /// <summary>Maximum length in tenths of a second; 0 records until StopRecord.</summary>
        public int SoundLen { get; set; }
        public string SoundName { get; set; }
        public string DistName { get; set; }
        public string PaperName { get; set; }
        public byte[] PaperBuffer { get; set; }
        public string TempPath { get; set; }
        public Dictionary<string, string> EvalParms { get; set; }
    }

    public class OnEvalOverEventArgs : EventArgs
    {
        public string DistFile { get; set; }
    }
}
