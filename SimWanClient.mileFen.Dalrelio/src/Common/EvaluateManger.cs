/*
 * Feeds recorded audio from a shared queue to an offline evaluator on a background worker.
 * Producers put EvalByteModel items in the singleton EvalQueueManager and append audio chunks
 * through AddRecByte to the model set by InitEvalModel. StartRunBackEval starts a loop that keeps
 * reading the head of the queue and streams its chunks to GlobalVar.EvalMgr between
 * BeginOffLineEval and EndOffLineEval. The loop itself does not remove a fed item: the OnEvalOver
 * handler dequeues it, so the loop keeps finding the same head until that event fires. All state
 * is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvaluateLib.Interface;
using System.IO;
using EvaluateLib;
using System.Threading;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public class EvaluateManger
    {
        /// <summary>
        /// Worker started by StartRunBackEval; a later call aborts it before starting a new one, so
        /// only one loop reads the queue.
        /// </summary>
        private static Thread _currentThread = null;
        /// <summary>
        /// Loop flag; once cleared, the loop ends after its current step and unsubscribes the
        /// handler.
        /// </summary>
        private static bool _isRun = false;
        /// <summary>
        /// Target of AddRecByte; stays null until InitEvalModel is called, and a later call
        /// redirects all further chunks to the new model.
        /// </summary>
        private static EvalByteModel _evalModel = null;
        private static EvalQueueManager _queueMgr = EvalQueueManager.GetInstance();

        public static void InitEvalModel(EvalByteModel evalModel)
        {
            _evalModel = evalModel;
        }

        public static void AddRecByte(byte[] recBuffer)
        {
            // Chunks are dropped when no model has been set through InitEvalModel. The list is
            // locked because the worker reads it on its own thread.
            if (_evalModel != null)
                lock (_evalModel.RecByte)
                    _evalModel.RecByte.Add(recBuffer);
        }

        //后台转评测
        public static void StartRunBackEval()
        {
            if (_currentThread != null && _currentThread.IsAlive)
            {
                _currentThread.Abort();
                _currentThread = null;
            }

            _isRun = true;
            // Removing before adding leaves exactly one subscription across repeated starts, so
            // each OnEvalOver removes only one queue item.
            GlobalVar.EvalMgr.OnEvalOver -= new EventHandler<OnEvalOverEventArgs>(backEvalMgr_OnEvalOver);
            GlobalVar.EvalMgr.OnEvalOver += new EventHandler<OnEvalOverEventArgs>(backEvalMgr_OnEvalOver);
            _currentThread = CommHelper.ThreadStart(() =>
                { 
                    while (_isRun)
                    {
                        //获取队列
                        if (_queueMgr.Count > 0)
                        {
                            // Peeks at the head without removing it; removal happens in
                            // backEvalMgr_OnEvalOver or in the else branch below.
                            EvalByteModel byteItem = _queueMgr.GetQueueItem(0);
                            // A head that OnEvalOver removed meanwhile, or an item without
                            // RecInfo, is retried every two seconds.
                            if (byteItem == null || byteItem.RecInfo == null)
                            {
                                Thread.Sleep(2000);
                                continue;
                            }

                            RecordInfo recInfo = byteItem.RecInfo;
                           
                            // A non-null RecByte means the item has not been fed yet; after
                            // feeding, RecByte is set to null so this branch is not entered again
                            // for the same item.
                            if (byteItem.RecByte != null && (recInfo.RecordPurpose != RecordPurpose.OpenMicrophone && recInfo.RecordPurpose != RecordPurpose.ExamRecordCounter))
                            {                  
                                Thread.Sleep(2000);                              
                                GlobalVar.EvalMgr.BeginOffLineEval(recInfo);
                                ClientLog.Log.InfoFormat("EvaluateManger::StartRunBackEval:BeginOffLineEval : {0}", recInfo.DistName);

                                int index = 0;
                                // Runs while unread chunks remain or the producer has not set
                                // IsEnd; e.g. with 3 chunks and IsEnd false, index reaches 3 and
                                // the loop polls every second until a fourth chunk arrives or
                                // IsEnd is set.
                                while (byteItem.RecByte.Count > index || !byteItem.IsEnd)
                                {
                                    if (byteItem.RecByte.Count == index)
                                    {
                                        Thread.Sleep(1000);
                                        continue;
                                    }
                                    // Read under the producer's lock, so a chunk counted by Add
                                    // is also stored before it is fed.
                                    byte[] recBuffer;
                                    lock (byteItem.RecByte)
                                    {
                                        recBuffer = byteItem.RecByte[index];
                                    }
                                    GlobalVar.EvalMgr.DoEval(recBuffer);
                                    index++;

                                }
                                GlobalVar.EvalMgr.EndOffLineEval(recInfo);
                                ClientLog.Log.InfoFormat("EvaluateManger::StartRunBackEval:EndOffLineEval : {0}", recInfo.DistName);
                                // Marks the item as fed, so while it waits at the head for
                                // OnEvalOver, later passes fall into the else branch and only
                                // sleep.
                                byteItem.RecByte = null;
                            }
                            else
                            {
                                // An OpenMicrophone or ExamRecordCounter item is never fed, so no
                                // OnEvalOver removes it; it is removed here so the queue goes on.
                                if (byteItem.RecByte != null)
                                    _queueMgr.DeQueue();
                                Thread.Sleep(2000);
                            } 
                        }
                        else
                        {
                            Thread.Sleep(2000);
                        }
                    }
                    GlobalVar.EvalMgr.OnEvalOver -= new EventHandler<OnEvalOverEventArgs>(backEvalMgr_OnEvalOver);
                });
        }

        /// <summary>
        /// Clearing the flag stops the loop after its current iteration; the handler is removed at
        /// once, so an OnEvalOver that arrives later does not dequeue anything.
        /// </summary>
        private static void StopBackEval()
        {
            _isRun = false;          
            GlobalVar.EvalMgr.OnEvalOver -= new EventHandler<OnEvalOverEventArgs>(backEvalMgr_OnEvalOver);
        }

        /// <summary>
        /// Logs whether the evaluator produced DistFile, then removes the head of the queue in
        /// either case; it assumes the finished item is still at index 0.
        /// </summary>
        private static void backEvalMgr_OnEvalOver(object sender, OnEvalOverEventArgs e)
        {
            if (!File.Exists(e.DistFile))
            {
                ClientLog.Log.InfoFormat("EvaluateManger::EvalMgr_OnEvalResult : 未生成dat文件.{0}", e.DistFile);
            }
            else
            {
                ClientLog.Log.InfoFormat("EvaluateManger::EvalMgr_OnEvalResult : 生成dat文件.{0}", e.DistFile);
            }
            _queueMgr.DeQueue();
        }
    }

    /// <summary>
    /// Lazily created singleton FIFO backed by a list; every member locks on the list, so the
    /// producer and the worker can use it from different threads.
    /// </summary>
    public class EvalQueueManager
    {
        private static EvalQueueManager _instance = null;
        private static object _locker = new object();

        private List<EvalByteModel> _evalQueue { get; set; }        

        private EvalQueueManager()
        {
            _evalQueue = new List<EvalByteModel>();
        }

        public static EvalQueueManager GetInstance()
        {
            lock (_locker)
            {
                if (_instance == null)
                    _instance = new EvalQueueManager();

                return _instance;
            }
        }

        public int Count
        {
            get
            {
                lock (_evalQueue)
                {
                    return _evalQueue.Count;
                }
            }
        }

        public void EnQueue(EvalByteModel model)
        {
            lock (_evalQueue)
            {
                _evalQueue.Add(model);
            }
        }

        /// <summary>
        /// Removes and returns the oldest item, or returns null when the queue is empty.
        /// </summary>
        public EvalByteModel DeQueue()
        {            
            lock (_evalQueue)
            {
                if (_evalQueue.Count > 0)
                {
                    EvalByteModel byteModel = _evalQueue[0];
                    _evalQueue.RemoveAt(0);
                    return byteModel;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns null when the queue is empty or index is at or past the end; a negative index is
        /// not checked.
        /// </summary>
        public EvalByteModel GetQueueItem(int index)
        {
            lock (_evalQueue)
            {
                if (_evalQueue.Count > 0 && index < _evalQueue.Count)
                    return _evalQueue[index];
                else
                    return null;
            }
        }
    }

    //评测队列消息实体
    public class EvalByteModel
    {
        /// <summary>
        /// Starts with an empty chunk list, so AddRecByte can append to the model without a null
        /// check.
        /// </summary>
        public EvalByteModel()
        {
            RecByte = new List<byte[]>();
        }
        /// <summary>
        /// 音频数据
        /// </summary>
        public List<byte[]> RecByte { get; set; }

        /// <summary>
        /// 音频属性
        /// </summary>
        public RecordInfo RecInfo { get; set; }
      
        /// <summary>
        /// 音频结束
        /// </summary>
        public Boolean IsEnd { get; set; }
    }
}
