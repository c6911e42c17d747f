/*
 * Drives speech recording and scoring, and saves results through UserRequest, all through static
 * members. StartRecord attaches handlers to GlobalVar.EvalMgr, builds a RecordInfo for the chosen
 * exercise type and starts recording. The record-begin handler wraps that RecordInfo in an
 * EvalByteModel for the evaluation queue, and the record-end handler marks the model finished.
 * Evaluate scores a .dat file on a worker thread while the caller waits on EvalEvent, then hands a
 * result to the caller's callback at most once, or an empty result when there is nothing to score.
 * Network errors while saving or scoring open a Retry/Cancel dialog on the UI thread: Retry
 * repeats the request, and Cancel calls App.KillSelf.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using ElpSimWan.Model;
using ElpSimWan.Model.Engine;
using Fasterflect;
using MediaPlayer.Base;
using SimWanClient.mileFen.Dalrelio.Controls;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using SimWanClient.mileFen.Dalrelio.Notice;
using EvaluateLib;
using EvaluateLib.EvalResult;
using EvaluateLib.Interface;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public class EngineHelper
    {
        /// <summary>
        /// Manual-reset, so once set it stays signalled until Evaluate resets it before starting
        /// the next worker; the worker sets it both on success and on a network error.
        /// </summary>
        static readonly ManualResetEvent EvalEvent = new ManualResetEvent(false);
	    /// <summary>
	    /// Guards _evalNo and _evalCallback, and DoEvalCallBack holds it while the callback runs,
	    /// so a worker reply and the waiting thread's fallback cannot both answer.
	    /// </summary>
	    static readonly object Locker = new object();
	    /// <summary>
	    /// Holds the single pending callback; a new Evaluate overwrites it, and DoEvalCallBack
	    /// clears it after its first call, which limits each Evaluate to one answer.
	    /// </summary>
	    static Action<OnEvalResultEventArgs> _evalCallback;
	    /// <summary>
	    /// Counts Evaluate calls, so a worker that outlives its call's wait can tell that a later
	    /// call now owns the callback and EvalEvent.
	    /// </summary>
	    static int _evalNo;
	    /// <summary>
	    /// Set by the record methods just before EvalMgr.StartRecord, so that EvalMgr_OnRecordBegin
	    /// can wrap it in the new EvalByteModel.
	    /// </summary>
	    static RecordInfo _currentRecInfo;
	    /// <summary>
	    /// Created on each record begin and marked ended on record end; only the latest recording's
	    /// model is kept here.
	    /// </summary>
	    static EvalByteModel _evalModel;
        #region Record
        public static void StartRecord(RecordEvalType evalType, byte[] paperBuffer, int recordTime, string fileName)
	    {
            // Each handler is removed before it is added, so repeated calls leave one subscription
            // each; EvalMgr_OnRecordEnd later detaches the begin and end handlers but leaves the
            // log handler attached.
            GlobalVar.EvalMgr.OnRecordEnd -= EvalMgr_OnRecordEnd;
            GlobalVar.EvalMgr.OnRecordEnd += EvalMgr_OnRecordEnd;
            GlobalVar.EvalMgr.OnRecordBegin -= EvalMgr_OnRecordBegin;
            GlobalVar.EvalMgr.OnRecordBegin += EvalMgr_OnRecordBegin;
            GlobalVar.EvalMgr.EvalLogDetail -= EvalMgr_EvalLogDetail;
            GlobalVar.EvalMgr.EvalLogDetail += EvalMgr_EvalLogDetail;
            // An evalType outside these four cases starts no recording, but the handlers above
            // stay attached.
            switch (evalType)
		    {
		        case RecordEvalType.PassageReading:
				    PassageReading(paperBuffer, fileName, recordTime);
		            break;
                case RecordEvalType.RolePlaying:
				    RolePlaying(paperBuffer, fileName, recordTime);
                    break;
                case RecordEvalType.PaperTopic:
				    PaperTopic(paperBuffer, fileName, recordTime);
                    break;
                case RecordEvalType.Auditition:
				    Audition(fileName);
		            break;
		    }
	    }
        /// <summary>
        /// 考卷练习保存结果
        /// </summary>
        /// <returns></returns>
        public static int SaveExamRecord(PaperExamRecord paperExamRecored, string datzPath,
                                           string partBppr, string partBTopicId, string evalLogDetail)
        {
            // The reply is read as a Hashtable: "ErrorCode" decides whether to retry and "Result"
            // is the value returned; Convert.ToInt32 turns a missing key (null) into 0.
            Hashtable table = UserRequest.SaveExamRecord(paperExamRecored, datzPath, partBppr, partBTopicId, evalLogDetail);

            int errorCode = System.Convert.ToInt32(table["ErrorCode"]);
            // On a network error the user is asked to retry; Retry resubmits the same record
            // recursively, once per failed attempt, and Cancel calls App.KillSelf inside
            // RetryEvaluate.
            if (errorCode == (int)ErrorCodeType.NetError)
            {
                if (MessageBoxResults.Yes == RetryEvaluate())
                {
                    return SaveExamRecord(paperExamRecored, datzPath, partBppr, partBTopicId, evalLogDetail);
                }
            }
            return System.Convert.ToInt32(table["Result"]);
        }
        /// <summary>
        /// 话题练习保存结果
        /// </summary>
        /// <param name="topicExamRecored"></param>
        /// <param name="datzPath"></param>
        /// <param name="partBppr"></param>
        /// <param name="evalLogDetail"></param>
        /// <returns></returns>
        public static int SaveTopicRecord(TopicExamRecord topicExamRecored, string datzPath, string partBppr, string evalLogDetail)
        {
            // Same retry pattern as SaveExamRecord, but without a topic id.
            Hashtable table = UserRequest.SaveTopicRecord(topicExamRecored, datzPath, partBppr, evalLogDetail);

            int errorCode = System.Convert.ToInt32(table["ErrorCode"]);
            if (errorCode == (int)ErrorCodeType.NetError)
            {
                if (MessageBoxResults.Yes == RetryEvaluate())
                {
                    return SaveTopicRecord(topicExamRecored, datzPath, partBppr, evalLogDetail);
                }
            }
            return System.Convert.ToInt32(table["Result"]);
        }
        /// <summary>
        /// 小测保存结果
        /// </summary>
        /// <returns></returns>
        public static int SaveStudyTaskRecord(TopicExamRecord topicExamRecored, string datzPath,
                                                string partBppr, int studyTaskId, string evalLogDetail)
        {
            // Same retry pattern as SaveExamRecord, with the study task id passed through to the
            // request.
            Hashtable table = UserRequest.SaveStudyTaskRecord(topicExamRecored, datzPath, partBppr, studyTaskId, evalLogDetail);
            int errorCode = System.Convert.ToInt32(table["ErrorCode"]);
            if (errorCode == (int)ErrorCodeType.NetError)
            {
                if (MessageBoxResults.Yes == RetryEvaluate())
                {
                    return SaveStudyTaskRecord(topicExamRecored, datzPath, partBppr, studyTaskId, evalLogDetail);
                }
            }
            return System.Convert.ToInt32(table["Result"]);
        }

        /// <summary>
        /// 评测
        /// </summary>
        /// <param name="distFile">dat文件完整路径</param>
        /// <param name="evalType">评测类型</param>
        /// <param name="evalCallback">回调函数</param>
        public static void Evaluate(string distFile, RecordEvalType evalType, Action<OnEvalResultEventArgs> evalCallback)
        {
            int evalNo;
            // The call number and the callback are set together under the lock, so a worker from
            // an earlier call sees the new number before it can answer.
            lock (Locker)
            {
                evalNo = ++_evalNo;
                _evalCallback = evalCallback;
            }
            EvalOptions evalOptions = null;

            // A missing file answers at once with the empty result, without starting a worker or
            // touching EvalEvent.
            if (!File.Exists(distFile))
            {
                DoEmptyEvalCallBack();
                return;
            }
            // Maps the record type to the engine's EvalType value; Auditition and any other type
            // leave evalOptions null and fall through to the empty answer below.
            switch (evalType)
            {
                case RecordEvalType.PassageReading:
                    evalOptions = GetEvalOptions(1);
                    break;
                case RecordEvalType.RolePlaying:
                    evalOptions = GetEvalOptions(9);
                    break;
                case RecordEvalType.PaperTopic:
                    evalOptions = GetEvalOptions(10);
                    break;
            }
            if (evalOptions != null)
            {
                // The worker lambda captures this variable and replaces it with the real reply;
                // the caller reads it after WaitOne to decide whether a network retry is needed.
                var result = new OnEvalResultEventArgs();
                // Reset before the worker starts, so a signal left from an earlier call cannot
                // release this wait early.
                EvalEvent.Reset();
                CommHelper.ThreadStart(() =>
                {
                    result = UserRequest.Evaluate(evalOptions, distFile);
                    lock (Locker)
                    {
                        // Once a later Evaluate has started, this late result is dropped.
                        if (evalNo != _evalNo)
                        {
                            return;
                        }
                        // A network error is not passed to the callback; the worker only wakes the
                        // caller, which runs the interactive retry on its own thread.
                        if (result.ErrorCode == (int)ErrorCodeType.NetError)
                        {
                            EvalEvent.Set();
                            return;
                        }
                        else
                        {
                            DoEvalCallBack(result);
                            EvalEvent.Set();
                        }
                    }
                });
                // Blocks the calling thread for up to 60 s. On timeout, result is still the blank
                // initial object, so no retry runs and the empty callback below answers. A later
                // result from the worker then finds the callback cleared, and once another
                // Evaluate has started it neither answers nor signals.
                EvalEvent.WaitOne(60 * 1000);
                // Reached after either a signal or the timeout; only a network-error reply
                // triggers the dialog-driven retry, and its final result goes to the callback.
                if (result.ErrorCode == (int)ErrorCodeType.NetError)
                {
                    result = RetryEvaluate(evalOptions, distFile);
                    DoEvalCallBack(result);
                }
                // Always called, but it answers only when no result has been delivered yet,
                // because DoEvalCallBack clears the callback after first use; e.g. after a
                // successful worker reply this call finds null and does nothing.
                DoEmptyEvalCallBack();
            }
            else
            {
                DoEmptyEvalCallBack();
                return;
            }
        }
        /// <summary>
        /// 网络提示
        /// </summary>
        private static MessageBoxResults RetryEvaluate()
        {
            // Used by the save methods; the message says the network connection is down and offers
            // Retry or Cancel.
            string errorInfo = "您好，网络连接中断了…\r\n\r\n请让家长或老师检查一下网线是否插好或者无线网络是否正常连接。\r\n网络恢复连接后，请再点击【重试】\r\n点击【取消】关闭客户端。";
            MyMessageBox myMessageBox = null;

            // Dispatcher.Invoke runs the modal dialog synchronously on the UI thread, so this
            // works from background threads and myMessageBox is assigned before it is read below.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                myMessageBox = new MyMessageBox(errorInfo, "网络提示", MyMessageBoxButtons.RetryCancel);
                myMessageBox.ShowDialog();
            }));

            if (myMessageBox.Result == MessageBoxResults.Yes)
            {
                return MessageBoxResults.Yes;
            }
            else
            {
                // Any answer other than Retry calls App.KillSelf and reports None, so callers do
                // not resubmit.
                App.KillSelf();
                return MessageBoxResults.None;
            }
        }
        /// <summary>
        /// 再次评测
        /// </summary>
        /// <returns></returns>
        private static OnEvalResultEventArgs RetryEvaluate(EvalOptions evalOptions, string distFile)
        {
            // Starts blank, so a Cancel answer returns an empty reply after App.KillSelf.
            OnEvalResultEventArgs result = new OnEvalResultEventArgs();
            string errorInfo = "您好，网络连接中断了…\r\n\r\n请让家长或老师检查一下网线是否插好或者无线网络是否正常连接。\r\n网络恢复连接后，请再点击【重试】\r\n点击【取消】关闭客户端。";
            MyMessageBox myMessageBox = null;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                myMessageBox = new MyMessageBox(errorInfo, "网络提示", MyMessageBoxButtons.RetryCancel);
                myMessageBox.ShowDialog();
            }));

            if (myMessageBox.Result == MessageBoxResults.Yes)
            {
                ClientLog.Log.Info("EngineHelper::RetryEvaluate: Retry Evaluate...");

                // Calls the engine directly on the current thread, without the worker, the
                // 60-second wait or the call-number check; another network error shows the dialog
                // again, recursively, until a reply succeeds or the user cancels.
                result = UserRequest.Evaluate(evalOptions, distFile);
                if (result.ErrorCode == (int)ErrorCodeType.NetError)
                {
                    return RetryEvaluate(evalOptions, distFile);
                }
                else
                    return result;
            }
            else
            {
                App.KillSelf();
                return result;
            }
        }

        /// <summary>
        /// 跟读录音
        /// </summary>
        private static void PassageReading(byte[] paperBuffer, string fileName, int recordTime)
        {
            // Only this record method catches and logs exceptions; the other three let a failure
            // in building RecordInfo or in StartRecord reach the caller.
            try
            {
                // All three file names share one stem: fileName "a" gives a.wav, a.dat and a.ppr.
                // Evaluate later takes the full path of such a .dat file.
                var recInfo = new RecordInfo
                {
                    RecordPurpose = RecordPurpose.Evaluate,
                    EvalWay = EvalWay.Whole,
                    SoundLen = recordTime,
                    SoundName = fileName + ".wav",
                    DistName = fileName + ".dat",
                    PaperName = fileName + ".ppr",
                    //为当前 Record 对应的数据结构设置当前 Record 使用的临时目录，建议使用根据用户信息生成的特定目录
                    //录音时产生的临时文件目录需要用户自己管理
                    PaperBuffer = paperBuffer,
                    TempPath = GlobalVar.CurrentRecord.UserRecordPath,
                    EvalParms = new Dictionary<string, string>() { { "category", "read_chapter" } }
                };
                _currentRecInfo = recInfo;
                GlobalVar.EvalMgr.StartRecord(recInfo);
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("StartRecordPassageReading:", ex);
            }
        }
        /// <summary>
        /// 跟说录音
        /// </summary>
        private static void RolePlaying(byte[] paperBuffer, string fileName, int recordTime)
        {
            // Same layout as PassageReading, but with RecordPurpose.None and the simple_expression
            // category; it is still queued for evaluation, because only Record is kept out of the
            // queue.
            var recInfo = new RecordInfo
            {
                RecordPurpose = RecordPurpose.None,
                EvalWay = EvalWay.Whole,
                SoundLen = recordTime,
                SoundName = fileName + ".wav",
                DistName = fileName + ".dat",
                PaperName = fileName + ".ppr",
                //为当前 Record 对应的数据结构设置当前 Record 使用的临时目录，建议使用根据用户信息生成的特定目录
                //录音时产生的临时文件目录需要用户自己管理
                PaperBuffer = paperBuffer,
                TempPath = GlobalVar.CurrentRecord.UserRecordPath,

                EvalParms = new Dictionary<string, string>() { { "category", "simple_expression" } }
            };
            _currentRecInfo = recInfo;
            GlobalVar.EvalMgr.StartRecord(recInfo);
        }
        /// <summary>
        /// 话题练习录音
        /// </summary>
        private static void PaperTopic(byte[] paperBuffer, string fileName, int recordTime)
        {
            // Differs from RolePlaying only in its topic category.
            var recInfo = new RecordInfo
                              {
                                  RecordPurpose = RecordPurpose.None,
                                  EvalWay = EvalWay.Whole,
                                  SoundLen = recordTime,
                                  SoundName = fileName + ".wav",
                                  DistName = fileName + ".dat",
                                  PaperName = fileName + ".ppr",
                                  //为当前 Record 对应的数据结构设置当前 Record 使用的临时目录，建议使用根据用户信息生成的特定目录
                                  //录音时产生的临时文件目录需要用户自己管理
                                  PaperBuffer = paperBuffer,
                                  TempPath = GlobalVar.CurrentRecord.UserRecordPath,

                                  EvalParms = new Dictionary<string, string> { { "category", "topic" } }
                              };
            _currentRecInfo = recInfo;
            GlobalVar.EvalMgr.StartRecord(recInfo);
        }

        /// <summary>
        /// 试音录音
        /// </summary>
        private static void Audition(string fileName)
        {
            // Only a sound file is named; RecordPurpose.Record makes EvalMgr_OnRecordBegin keep
            // this model out of the evaluation queue.
            var recInfo = new RecordInfo
                              {
                                  SoundName = fileName + ".wav",
                                  RecordPurpose = RecordPurpose.Record,
                                  TempPath = GlobalVar.CurrentRecord.UserRecordPath
                              };
            _currentRecInfo = recInfo;
            GlobalVar.EvalMgr.StartRecord(recInfo);
        }

        #endregion

        #region 内部方法
        /// <summary>
        /// 初始化评测参数
        /// </summary>
        private static EvalOptions GetEvalOptions(int evalType)
        {
            // Only EvalType varies; every other option is the same for all three scored exercise
            // types.
            return new EvalOptions
            {
                EngineVersion = "en4.3",
                EvalDataType = 0,
                GenImitateScore = false,
                id = "user",
                path = "~/eval_uploads",
                User = "default",
                EvalType = evalType
            };
        }

        /// <summary>
        /// Runs the pending callback at most once, on whichever thread arrives first (worker or
        /// caller), while holding Locker.
        /// </summary>
        static void DoEvalCallBack(OnEvalResultEventArgs result)
        {
            lock (Locker)
            {
                if (_evalCallback != null)
                {
                    _evalCallback(result);
                    _evalCallback = null;
                }
            }
        }
        static void DoEmptyEvalCallBack()
        {
            // A blank result with non-null EvalResult and EvalJsonModel, so callbacks can read the
            // nested model without null checks when nothing was scored.
            var result = new OnEvalResultEventArgs
                             {
                                 EvalResult = new ClientEvalResult
                                                  {
                                                      EvalJsonModel = new EvaluatingResult()
                                                  }
                             };
            DoEvalCallBack(result);
        }

        /// <summary>
        /// 开始录音事件
        /// </summary>
        private static void EvalMgr_OnRecordBegin(object sender, OnRecordBeginEventArgs e)
        {
            // A failed start shows the engine's message in a modal box owned by the main shell,
            // then calls App.KillSelf.
            if (e.OnRecordType == OnRecordType.RecordFailure)
            {
                var box = new MyMessageBox(e.ErrorMsg, "温馨提示", MyMessageBoxButtons.Ok);
                box.Owner = NoticeProxy.GetInstance().Shell;
                box.ShowDialog();
                App.KillSelf();
            }

            // A new model for each recording, starting with an empty byte list and IsEnd false; it
            // is registered with EvaluateManger in every case.
            _evalModel = new EvalByteModel
                         {
                             RecInfo = _currentRecInfo,
                             IsEnd = false,
                             RecByte = new List<byte[]>()
                         };
            //添加到评测队列
            EvaluateManger.InitEvalModel(_evalModel);
            // Audition recordings (RecordPurpose.Record) are registered but never queued for
            // evaluation.
            if (_currentRecInfo.RecordPurpose != RecordPurpose.Record)
            {
                EvalQueueManager.GetInstance().EnQueue(_evalModel);
            }
            ClientLog.Log.Info("EngineHelper::EvalMgr_OnRecordBegin");

        }

        /// <summary>
        /// 录音结束事件
        /// </summary>
        private static void EvalMgr_OnRecordEnd(object sender, OnRecordEndEventArgs e)
        {
            // Detaches the begin and end handlers so the next StartRecord attaches them afresh;
            // the log handler stays attached.
            GlobalVar.EvalMgr.OnRecordEnd -= EvalMgr_OnRecordEnd;
            GlobalVar.EvalMgr.OnRecordBegin -= EvalMgr_OnRecordBegin;
            // Marks the model shared with EvaluateManger and the queue as finished.
            _evalModel.IsEnd = true;

            ClientLog.Log.Info("EngineHelper::EvalMgr_OnRecordEnd");
        }

        /// <summary>
        /// 获得评测log
        /// </summary>
        private static void EvalMgr_EvalLogDetail(object sender, EvaluateLib.Interface.EvalLogDetail e)
        {
            // Each engine log entry is tagged as coming from "Client" and appended to the shared
            // GlobalVar.EvalLogDetail list.
            var logdetail = GetEvalLogModel(e.ErrCode, e.EvalDetail, e.EvalStep, "Client");
            GlobalVar.EvalLogDetail.Add(logdetail);
        }

        /// <summary>
        /// 初始化评测log对象
        /// </summary>
        private static ElpSimWan.Model.EvalLogDetail GetEvalLogModel(int errcode, string evalDetail, string evalStep, string evalfrom)
        {
            return new ElpSimWan.Model.EvalLogDetail
            {
                ErrCode = errcode,
                EvalDetail = evalDetail,
                EvalStep = evalStep,
                From = evalfrom
            };
        }

        #endregion
    }
}
