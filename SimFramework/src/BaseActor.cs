/*
 * A base for one visual step that a scene runs in order. It is a user control with optional wait
 * times before and after the step, a hook for when it gets focus, and a work method that can run a
 * caller's delegate. Finishing the step logs it and signals an event that starts out unsignalled.
 */
using System;
using System.Threading;
using System.Windows.Controls;

namespace SimFramework
{
    /// <summary>
    /// 执行对象基类
    /// </summary>
    public class BaseActor : UserControl
    {
        protected ManualResetEvent PlayWaitEvent;

        protected BaseActor()
        {
            // Starts unsignalled, so it becomes signalled only once FinishWork has run.
            PlayWaitEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// 开始执行等待的时间（开始执行前等待的毫秒数）
        /// </summary>
        public int StartWaitTime { get; set; }
        /// <summary>
        /// 执行完成等待的时间（执行完成后等待的毫秒数）
        /// </summary>
        public int EndWaitTime { get; set; }
        /// <summary>
        /// 执行Actor
        /// </summary>
        public virtual void DoWork()
        {
        }
        /// <summary>
        /// 执行Actor给出自定义的执行方法
        /// </summary>
        /// <param name="action">需要执行的代码</param>
        public virtual void DoWork(Action action)
        {
            // A null delegate does nothing instead of throwing.
            if (action != null)
                action();
        }
        /// <summary>
        /// 获取焦点
        /// </summary>
        public virtual void OnFocus()
        { 
        }
        /// <summary>
        /// 结束Actor
        /// </summary>
        public virtual void FinishWork()
        {
            LogUtil.Log.Debug("BaseActor::FinishWork : actor finished");
            // A manual-reset event stays set, and nothing in this class resets it, so any later
            // wait on it returns at once.
            PlayWaitEvent.Set();
        }
    }
}
