/*
 * A window that shows scenes in FrameContainer, where the director navigates. It keeps a list of
 * threads that FinishWork aborts and empties before calling the FinishCallback hook. Closing the
 * window stops the director, and logs the error instead of throwing if no director exists.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SimFramework
{
    public abstract class BaseShell : Window
    {
        protected BaseShell()
        {
            WorkThreadList = new List<Thread>();
        }

        /// <summary>
        /// 执行线程列表
        /// </summary>
        protected List<Thread> WorkThreadList { get; set; }
        /// <summary>
        /// 场景的容器
        /// </summary>
        public Frame FrameContainer { get; set; }
        /// <summary>
        /// 脚本文件路径
        /// </summary>
        public string ScriptPath { get; set; }
        /// <summary>
        /// 停滞所有活动线程
        /// </summary>
        public void FinishWork()
        {
            // Walks backwards so that RemoveAt does not shift entries still to be visited. Threads
            // that have already ended are simply removed.
            for (int i = WorkThreadList.Count - 1; i >= 0; i--)
            {
                if (WorkThreadList[i].IsAlive)
                {
                    WorkThreadList[i].Abort();
                }
                WorkThreadList.RemoveAt(i);
            }

            FinishCallback();
        }

        /// <summary>
        /// 子类重写清理完现场后的动作
        /// </summary>
        protected virtual void FinishCallback()
        {
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            try
            {
                // Stops the running scene's threads and then calls this window's FinishWork
                // through the director.
                Director.GetInstance().FinishWork();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("BaseShell::OnClosed:",ex);
            }
        }

    }
}
