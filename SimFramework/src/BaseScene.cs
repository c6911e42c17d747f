/*
 * Runs one scene as a sequence of actors held in Plays, keyed by index from 0. When the page
 * loads, InitPlays fills Plays once and StartRun starts a work thread. For each index, that thread
 * makes the actor current, starts a play thread that runs PlayShow when AutoPlay is on, and then
 * blocks until NextPlay, PreviousPlay, SwitchPlay or ContinueWork moves the index and signals it.
 * The loop ends when the index reaches Plays.Count, and EndRun then asks the director for the next
 * scene unless FinishWork has stopped the scene. OnCanNext and OnCanPrevious are hooks that
 * report, based on AdjacentSwitch, whether moving forward or back is allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Collections.Generic;

namespace SimFramework
{
    /// <summary>
    /// 动画场景基类
    /// </summary>
    public abstract class BaseScene : Page
    {
        /// <summary>
        /// A manual-reset event that the work thread waits on between steps. The navigation methods
        /// set it, and each pass of the loop resets it before reading its actor.
        /// </summary>
        private ManualResetEvent _workEvent;
        private BaseActor _currentActor;

        /// <summary>
        /// 工作线程
        /// </summary>
        protected Thread WorkThread;
        /// <summary>
        /// 动画线程
        /// </summary>
        protected Thread PlayThread;
        /// <summary>
        /// 场景等待事件
        /// </summary>
        protected ManualResetEvent SceneWaitEvent;

        /// <summary>
        /// 执行者列表
        /// </summary>
        protected Dictionary<int, BaseActor> Plays;

        protected BaseScene()
        {
            // By default each step plays on its own without waiting for a navigation call.
            AutoPlay = true;
            Plays = new Dictionary<int, BaseActor>();
            _workEvent = new ManualResetEvent(false);
            SceneWaitEvent = new ManualResetEvent(false);
            AdjacentSwitch = AdjacentSwitchType.All;//默认前后切换
            // Navigating the frame to this page starts its work thread, and navigating away stops
            // it, so the page's load and unload drive the scene's run.
            Loaded += this.BaseScene_Loaded;
            Unloaded += this.BaseScene_Unloaded;
        }

        private void BaseScene_Unloaded(object sender, RoutedEventArgs e)
        {
            FinishWork();
        }

        private void BaseScene_Loaded(object sender, RoutedEventArgs e)
        {
            // The director caches scene pages, so the same page can load more than once. Plays is
            // built only on the first load and kept after that, while a new work thread is started
            // on every load.
            if (!_isInitPlay)
            {
                InitPlays();
                _isInitPlay = true;//初始化一次即可
            }
            StartRun();
        }

        public bool AutoPlay { get; set; }

        /// <summary>
        /// 当前的动画指针
        /// </summary>
        protected int CurrentPlayIndex
        {
            get { return _currentPlayIndex; }
        }

        /// <summary>
        /// 工作线程是否已经结束
        /// </summary>
        protected bool IsWorkFinished
        {
            get { return _isWorkFinished; }
        }

        /// <summary>
        /// 场景索引
        /// </summary>
        public int SceneIndex { get; set; }
        /// <summary>
        /// 部分索引
        /// </summary>
        public int PartIndex { get; set; }
        /// <summary>
        /// 场景名称
        /// </summary>
        public string SceneName { get; set; }
        /// <summary>
        /// 是否可以跨场景上下切换，默认为前后都可以
        /// </summary>
        public AdjacentSwitchType AdjacentSwitch { get; set; }

        /// <summary>
        /// 当前Actor
        /// </summary>
        public BaseActor CurrentActor
        {
            get { return _currentActor; }
        }

        /// <summary>
        /// 是否进行了一次初始化
        /// </summary>
        private bool _isInitPlay = false;
        /// <summary>
        /// 导演
        /// </summary>
        private readonly IDirector _director = Director.GetInstance();

        /// <summary>
        /// 当前指针
        /// </summary>
        private int _currentPlayIndex = 0;
        /// <summary>
        /// 动画锁
        /// </summary>
        private readonly object _playLocker = new object();
        /// <summary>
        /// 工作锁
        /// </summary>
        private readonly object _workLocker = new object();
        /// <summary>
        /// 工作线程是否已经结束
        /// </summary>
        private bool _isWorkFinished = false;

        /// <summary>
        /// 开始运行
        /// </summary>
        public virtual void StartRun()
        {
            lock (_workLocker)
            {
                // The do-while runs at least once, even when Plays is empty. Each pass handles the
                // actor at _currentPlayIndex, and the loop stops once a navigation method has
                // moved the index to Plays.Count or beyond.
                WorkThread = new Thread(() =>
                {
                    LogUtil.Log.InfoFormat("BaseScene::StartRun : scene '{0}' begin running!", SceneName);
                    // Cleared at the start of every run, so a scene stopped by FinishWork can run
                    // again when it is reloaded or restarted by the director.
                    _isWorkFinished = false;
                    do
                    {
                        if (_isWorkFinished) break;
                        // This lock only keeps passes of the loop apart. The navigation methods
                        // change the index and signal the event without taking it.
                        lock (this._playLocker)
                        {
                            try
                            {
                                #region 执行关键代码
                                // Reset before the step's actor is read, so a signal left over from
                                // the last step cannot skip this one and one given while the step
                                // starts is not lost.
                                _workEvent.Reset();
                                if (Plays.Count > 0)
                                {
                                    // Plays is read by index, so InitPlays must give its actors
                                    // the keys 0 to Count-1 with no gaps. A missing key throws,
                                    // and the catch below logs it.
                                    _currentActor = Plays[_currentPlayIndex];
                                    _currentActor.OnFocus();
                                    LogUtil.Log.DebugFormat("BaseScene::StartRun : scene '{0}', loop a actor index:{1}", SceneName, _currentPlayIndex);
                                }
                                else
                                {
                                    _currentActor = null;
                                }

                                // Reports the allowed navigation for the new step before its actor
                                // plays.
                                AdjacentSwitchChange();

                                #region 执行动画
                                //使用线程开始执行动画
                                try
                                {
                                    // PlayShow runs on its own thread so this thread can block on
                                    // _workEvent at once. FinishPlay aborts that thread when the
                                    // step changes. With AutoPlay off, the thread ends without
                                    // playing and the step waits for a navigation call.
                                    PlayThread = new Thread(() =>
                                    {
                                        LogUtil.Log.DebugFormat("BaseScene::StartRun : scene '{0}', loop PlayShow ,Plays.Count = {1},_currentPlayIndex = {2}", SceneName, Plays.Count, _currentPlayIndex);
                                        if (AutoPlay)
                                        {
                                            LogUtil.Log.InfoFormat("BaseScene::StartRun : scene '{0}', play show current index = {1}", SceneName, CurrentPlayIndex);
                                            PlayShow();
                                        }
                                    });
                                    PlayThread.Start();
                                }
                                catch (Exception ex)
                                {
                                    LogUtil.Log.ErrorFormat("BaseScene::StartRun: scene '{0}' : {1}", SceneName, ex);
                                }
                                // NextPlay, PreviousPlay, SwitchPlay and ContinueWork set the
                                // event, and they always move the index before doing so.
                                _workEvent.WaitOne();//直到收到继续信号，否则等待
                                #endregion

                                #region 保证Actor已经关闭
                                //退出时未关闭actor修复
                                if (_currentActor != null)
                                {
                                    // Finishing the actor signals its wait event. Clearing the
                                    // field stops the scene's FinishWork from finishing the same
                                    // actor a second time.
                                    _currentActor.FinishWork();
                                    _currentActor = null;
                                }
                                #endregion

                                #endregion
                            }
                            catch (ThreadAbortException)
                            {
                                // FinishWork aborts this thread. The runtime raises
                                // ThreadAbortException again at the end of this catch, so after an
                                // abort neither the loop nor EndRun runs.
                                LogUtil.Log.WarnFormat("BaseScene::StartRun: scene '{0}' : thread abort!", SceneName);
                            }
                            catch (Exception ex)
                            {
                                LogUtil.Log.ErrorFormat("BaseScene::StartRun: scene '{0}' : {1}", SceneName, ex);
                            }
                        }
                    }
                    while (_currentPlayIndex < Plays.Count);

                    //关闭前处理
                    EndRun();
                });
                WorkThread.Start();
            }
        }

        /// <summary>
        /// 工作线程结束后回调
        /// </summary>
        public virtual void EndRun()
        {
            // Runs on the page's dispatcher thread because the director navigates the frame. It is
            // called from the work thread only when the loop ends normally, and it moves to the
            // next scene unless FinishWork has marked the scene finished.
            Dispatcher.Invoke(new Action(() =>
            {
                LogUtil.Log.InfoFormat("BaseScene::EndRun : scene '{0}' finished, ", SceneName);
                if (!_isWorkFinished)
                {
                    _director.NextScene(AutoPlay);
                }
            }));
        }

        /// <summary>
        /// 下一个动画
        /// </summary>
        /// <param name="autoPlay">是否开启自动模式</param>
        /// <remarks>用于前后按钮控件的支持</remarks>
        public virtual void NextPlay(bool autoPlay)
        {
            LogUtil.Log.InfoFormat("BaseScene::NextPlay : scene '{0}' next play!", SceneName);
            // At the last actor, or when no actor is current, going on means leaving the scene.
            // That is refused, and next is reported as off, unless AdjacentSwitch is Next or All.
            // Otherwise ContinueWork moves on: with 3 actors at index 2 the index becomes 3, the
            // loop ends, and EndRun switches to the next scene.
            if (_currentActor == null ||
                (Plays.Count > 0 && _currentPlayIndex == Plays.Count - 1))
            {
                if (AdjacentSwitch != AdjacentSwitchType.Next && AdjacentSwitch != AdjacentSwitchType.All)
                {
                    OnCanNext(false);
                    return;
                }
            }

            // FinishPlay first pulls the index back into range and aborts the running PlayShow.
            // The new AutoPlay value therefore takes effect with the next step's play thread.
            FinishPlay();
            AutoPlay = autoPlay;
            ContinueWork();
            OnCanPrevious(true);
        }

        /// <summary>
        /// 上一个动画
        /// </summary>
        /// <param name="autoPlay">是否开启自动模式</param>
        /// <remarks>用于前后按钮控件的支持</remarks>
        public virtual void PreviousPlay(bool autoPlay)
        {
            LogUtil.Log.InfoFormat("BaseScene::PreviousPlay : scene '{0}' previous play!", SceneName);
            // At the first actor, or when no actor is current, going back is refused unless
            // AdjacentSwitch is Previous or All. From index 2 the index becomes 1 and the loop
            // replays actor 1. From index 0 it becomes -1, which is undone and handed to the
            // director as a move to the previous scene instead of a signal to the work loop.
            if (_currentActor == null ||
                (Plays.Count > 0 && _currentPlayIndex == 0))
            {
                if (AdjacentSwitch != AdjacentSwitchType.Previous && AdjacentSwitch != AdjacentSwitchType.All)
                {
                    OnCanPrevious(false);
                    return;
                }
            }
            FinishPlay();
            AutoPlay = autoPlay;
            _currentPlayIndex--;
            if (CurrentPlayIndex < 0)
            {
                _currentPlayIndex++;
                // If there is no earlier scene, the director's PreviousScene restarts this scene's
                // work thread, which picks up again at index 0.
                _director.PreviousScene(autoPlay);
            }
            else
            {
                _workEvent.Set();
            }
            OnCanNext(true);
        }

        /// <summary>
        /// 直接切换到Index处的动画
        /// </summary>
        /// <param name="index"></param>
        /// <param name="autoPlay"></param>
        public virtual void SwitchPlay(int index, bool autoPlay)
        {
            // Jumps without the AdjacentSwitch checks. The index is set after FinishPlay, so
            // FinishPlay's range correction does not apply to it. An index of Plays.Count or more
            // ends the loop and so moves to the next scene.
            LogUtil.Log.DebugFormat("BaseScene::SwitchPlay : scene '{0}' index={1}, autoPlay={2}", SceneName, index, autoPlay);
            FinishPlay();
            AutoPlay = autoPlay;
            _currentPlayIndex = index;
            _workEvent.Set();
        }

        /// <summary>
        /// 收工
        /// </summary>
        public virtual void FinishWork()
        {
            LogUtil.Log.InfoFormat("BaseScene::FinishWork : scene '{0}' finish work!", SceneName);
            // The scene is marked finished first, so that EndRun, if it still runs, does not move
            // to the next scene. The current actor is then closed, the play thread stopped, and
            // the work thread aborted, even if it is blocked on _workEvent. Unloading the page and
            // every director scene change call this.
            _isWorkFinished = true;
            if (_currentActor != null)
            {
                _currentActor.FinishWork();
                _currentActor = null;
            }

            FinishPlay();
            if (WorkThread != null && WorkThread.IsAlive)
            {
                WorkThread.Abort();
            }
        }

        public virtual void FinishPlay()
        {
            #region 纠正指针
            // Keeps the index within 0 to Count-1, or at 0 when Plays is empty. With 3 actors, the
            // index 3 left by ContinueWork becomes 2.
            if (Plays.Count == 0)
            {
                _currentPlayIndex = 0;
            }
            if (Plays.Count > 0)
            {
                if (!(_currentPlayIndex < Plays.Count))
                {
                    _currentPlayIndex = Plays.Count - 1;
                }
            }
            #endregion

            #region 关闭动画线程
            if (PlayThread != null && PlayThread.IsAlive)
            {
                PlayThread.Abort();
            }
            LogUtil.Log.DebugFormat("BaseScene::FinishPlay : scene '{0}' _currentPlayIndex={1} , Plays.Count={2}", SceneName, _currentPlayIndex, Plays.Count);
            LogUtil.Log.InfoFormat("BaseScene::FinishPlay : scene '{0}' finish play!", SceneName);
            #endregion
        }

        /// <summary>
        /// 创建动画列表
        /// </summary>
        public virtual void InitPlays()
        {
            // Derived scenes must fill Plays here. It is called only on the page's first load.
            throw new NotImplementedException("must be overrided and do not invoke base method!");
        }
        /// <summary>
        /// 在动画列表中找到一个动画并开始演出
        /// </summary>
        public virtual void PlayShow()
        {
            // Overrides are called on the play thread, not the UI thread, once per step while
            // AutoPlay is set, and FinishPlay may abort them.
            throw new NotImplementedException("must be overrided and do not invoke base method!");
        }

        /// <summary>
        /// These hooks are called from the work thread in AdjacentSwitchChange and from whatever
        /// thread calls NextPlay or PreviousPlay, so WPF overrides must go through the dispatcher
        /// to touch controls.
        /// </summary>
        public virtual void OnCanNext(bool canNext)
        {
        }
        public virtual void OnCanPrevious(bool canPrev)
        {
        }

        /// <summary>
        /// 获取指定的动画类并返回
        /// </summary>
        /// <param name="actorIndex">动画类对象在列表中的索引</param>
        /// <returns>动画类的引用，没有找到时返回空对象</returns>
        public BaseActor GetActor(int actorIndex)
        {
            // Gives null when Plays is empty or the index is past Count-1, on the assumption that
            // keys start at 0.
            if (Plays.Count > 0)
            {
                if (actorIndex <= Plays.Count - 1)
                {
                    return Plays[actorIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// 重设动画指针为0
        /// </summary>
        protected void ResetPlays()
        {
            // Does not signal the work loop. The next pass that reads the index starts again from
            // the first actor.
            _currentPlayIndex = 0;
            _currentActor = null;
        }

        protected void ContinueWork()
        {
            // The index stops at Plays.Count, which is the value that ends the work loop. The
            // signal lets the blocked pass finish its actor and then either play the next one or
            // leave the loop.
            if (_currentPlayIndex < Plays.Count)
            {
                _currentPlayIndex++;
            }
            _workEvent.Set();

            LogUtil.Log.InfoFormat("BaseScene::ContinueWork : scene '{0}' continue work!", SceneName);
            LogUtil.Log.DebugFormat("BaseScene::ContinueWork : scene '{0}' _currentPlayIndex={1}", SceneName, _currentPlayIndex);
        }

        private void AdjacentSwitchChange()
        {
            // With All, nothing is reported, so the hooks keep whatever earlier calls set. Next
            // turns previous off only at the first actor or when no actor is current. Previous
            // turns next off only at the last actor. None turns both off at either end, so with a
            // single actor, where index 0 is also Count-1, both stay off.
            if (AdjacentSwitch != AdjacentSwitchType.All)
            {
                switch (AdjacentSwitch)
                {
                    case AdjacentSwitchType.Next:
                        if (_currentActor == null ||
                            (Plays.Count > 0 && _currentPlayIndex == 0))
                        {
                            OnCanPrevious(false);
                        }
                        else
                        {
                            OnCanPrevious(true);
                        }
                        break;
                    case AdjacentSwitchType.Previous:
                        if (_currentActor == null ||
                            (Plays.Count > 0 && _currentPlayIndex == Plays.Count - 1))
                        {
                            OnCanNext(false);
                        }
                        break;
                    case AdjacentSwitchType.None:
                        if (_currentActor == null ||
                            (Plays.Count > 0 &&
                             (_currentPlayIndex == Plays.Count - 1 || _currentPlayIndex == 0)))
                        {
                            OnCanNext(false);
                            OnCanPrevious(false);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 判断Actor的下一步是切换Playact还是切换Scene
        /// </summary>
        /// <returns></returns>
        public bool IsCanNextPlay()
        {
            // Matches the check in NextPlay: true while a later actor exists. At the last actor,
            // or with no actor, it is true only if the scene may move on to the next scene.
            if (_currentActor != null && Plays.Count > 0 && _currentPlayIndex != Plays.Count - 1)
            {
                return true;
            }
            if (AdjacentSwitch == AdjacentSwitchType.Next || AdjacentSwitch == AdjacentSwitchType.All)
            {
                return true;
            }

            return false;
        }
    }
}
