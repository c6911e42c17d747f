/*
 * Passes requests from actors and scenes on to the director singleton. Each notice gets the
 * instance through Director.GetInstance and calls either the director or its current scene. Only
 * the CurrentScene getter guards against a director that has not been created. The Notice methods
 * and FinishWork let that exception through, and the play notices also need a current scene to
 * exist.
 */
namespace SimFramework
{
    /// <summary>
    /// 执行者或场景调用此类
    /// </summary>
    public abstract class BaseNoticeCenter : IBaseNoticeCenter
    {
        /// <summary>
        /// 当前场景
        /// </summary>
        public BaseScene CurrentScene
        {
            get
            {
                // GetInstance throws until ResetInstance has run. That case is logged and reported
                // as null, so CurrentActor also gives null instead of throwing.
                try
                {
                    return Director.GetInstance().CurrentScene;
                }
                catch (System.Exception e)//导演未初始化时会抛出异常
                {
                    LogUtil.Log.ErrorFormat("BaseNoticeCenter::CurrentScene : {0}", e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// 当前场景中的当前Actor
        /// </summary>
        public BaseActor CurrentActor
        {
            get
            {
                // A missing director or a missing scene both give null here.
                return CurrentScene == null ? null : CurrentScene.CurrentActor;
            }
        }

        /// <summary>
        /// 当前的shell对象指针
        /// </summary>
        public BaseShell Shell { get; set; }

        /// <summary>
        /// 通知演示进行下一步
        /// </summary>
        /// <param name="autoPlay">是否开启自动方式</param>
        public void NoticeNextPlay(bool autoPlay)
        {
            Director.GetInstance().CurrentScene.NextPlay(autoPlay);
        }
        /// <summary>
        /// 通知演示退后一步
        /// </summary>
        /// <param name="autoPlay">是否开启自动方式</param>
        public void NoticePreviousPlay(bool autoPlay)
        {
            Director.GetInstance().CurrentScene.PreviousPlay(autoPlay);
        }
        /// <summary>
        /// 通知演示切换到某个动画
        /// </summary>
        /// <param name="sceneName">场景名称</param>
        /// <param name="playIndex">动画索引（父场景下）</param>
        /// <param name="autoPlay">是否开启自动方式</param>
        public void NoticeSwitchPlay(string sceneName, int playIndex, bool autoPlay)
        {
            IDirector director = Director.GetInstance();
            // The scene is switched first so that SwitchPlay acts on it. SwitchScene does its work
            // through Dispatcher.Invoke, which waits, so CurrentScene is already the new scene
            // when it returns. If the name is not in the script, or it matches the running scene's
            // class, the current scene keeps running and only its step changes.
            director.SwitchScene(sceneName, autoPlay);
            director.CurrentScene.SwitchPlay(playIndex, autoPlay);
        }
        /// <summary>
        /// 通知演示切换到下一个场景
        /// </summary>
        /// <param name="autoPlay">是否开启自动方式</param>
        public void NoticeNextScene(bool autoPlay)
        {
            Director.GetInstance().NextScene(autoPlay);
        }
        /// <summary>
        /// 通知演示切换到前一个场景
        /// </summary>
        /// <param name="autoPlay">是否开启自动方式</param>
        public void NoticePreviousScene(bool autoPlay)
        {
            Director.GetInstance().PreviousScene(autoPlay);
        }
        /// <summary>
        /// 通知演示切换到指名的场景
        /// </summary>
        /// <param name="sceneName">场景名称</param>
        /// <param name="autoPlay">是否开启自动方式</param>
        public void NoticeSwitchScene(string sceneName, bool autoPlay)
        {
            Director.GetInstance().SwitchScene(sceneName, autoPlay);
        }
        /// <summary>
        /// 通知演示结束
        /// </summary>
        public void FinishWork()
        {
            Director.GetInstance().FinishWork();
        }
        /// <summary>
        /// 判断Actor的下一步是切换Playact还是切换Scene
        /// </summary>
        /// <returns></returns>
        public bool NoticeCanNextPlay()
        {
            // True while this scene has a later actor, or when the scene is allowed to move on to
            // the next scene.
            return Director.GetInstance().CurrentScene.IsCanNextPlay();
        }
    }
}
