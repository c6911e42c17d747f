namespace SimFramework
{
    /// <summary>
    /// 演示执行通知接口，执行者和场景都须调用此接口
    /// </summary>
    public interface IBaseNoticeCenter
    {
        /// <summary>
        /// 当前的shell对象指针
        /// </summary>
        BaseShell Shell { get; set; }
        /// <summary>
        /// 当前场景
        /// </summary>
        BaseScene CurrentScene { get; }
        /// <summary>
        /// 当前场景中的当前Actor
        /// </summary>
        BaseActor CurrentActor { get; }
        /// <summary>
        /// 通知演示进行下一步
        /// </summary>
        /// <param name="autoPlay">是否开启自动方式</param>
        void NoticeNextPlay(bool autoPlay);
        /// <summary>
        /// 通知演示退后一步
        /// </summary>
        /// <param name="autoPlay">是否开启自动方式</param>
        void NoticePreviousPlay(bool autoPlay);
        /// <summary>
        /// 通知演示切换到某个动画
        /// </summary>
        /// <param name="sceneName">场景名称</param>
        /// <param name="playIndex">动画索引（父场景下）</param>
        /// <param name="autoPlay">是否开启自动方式</param>
        void NoticeSwitchPlay(string sceneName, int playIndex, bool autoPlay);
        /// <summary>
        /// 通知演示切换到下一个场景
        /// </summary>
        /// <param name="autoPlay">是否开启自动方式</param>
        void NoticeNextScene(bool autoPlay);
        /// <summary>
        /// 通知演示切换到前一个场景
        /// </summary>
        /// <param name="autoPlay">是否开启自动方式</param>
        void NoticePreviousScene(bool autoPlay);
        /// <summary>
        /// 通知演示切换到指名的场景
        /// </summary>
        /// <param name="sceneName">场景名称</param>
        /// <param name="autoPlay">是否开启自动方式</param>
        void NoticeSwitchScene(string sceneName, bool autoPlay);
        /// <summary>
        /// 演示结束
        /// </summary>
        void FinishWork();
        /// <summary>
        /// 判断Actor的下一步是切换Playact还是切换Scene
        /// </summary>
        /// <returns></returns>
        bool NoticeCanNextPlay();
    }
}
