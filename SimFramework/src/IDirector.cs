using System;

namespace SimFramework
{
    /// <summary>
    /// A single shared director moves between scenes of the script; instances come from
    /// Director.ResetInstance and GetInstance.
    /// </summary>
    public interface IDirector : IDisposable
    {
        /// <summary>
        /// shell对象，用于激发动画
        /// </summary>
        BaseShell Shell { get; set; }
        /// <summary>
        /// 当前演示场景
        /// </summary>
        BaseScene CurrentScene { get; }
        /// <summary>
        /// 是否自动演示
        /// </summary>
        bool IsAuto { get; set; }
        /// <summary>
        /// 是否点击停止
        /// </summary>
        bool IsClickStop { get; set; }

        /// <summary>
        /// 开始演示传入路径下的脚本动画
        /// </summary>
        /// <param name="script">脚本文件名</param>
        /// <param name="autoPlay">是否开启自动模式</param>
        void StartAction(string script, bool autoPlay);


        /// <summary>
        /// 开始演示动画（指名部分）
        /// </summary>
        /// <param name="part">部分名称</param>
        /// <param name="script">文件名</param>
        /// <param name="autoPlay">是否开启自动模式</param>
        void StartAction(string part, string script, bool autoPlay);

        /// <summary>
        /// 进入下一场景
        /// </summary>
        void NextScene(bool autoPlay);
        /// <summary>
        /// 进入上一场景
        /// </summary>
        void PreviousScene(bool autoPlay);
        /// <summary>
        /// 切换到指定场景
        /// </summary>
        /// <param name="sceneName">场景对象类名</param>
        /// <param name="autoPlay">是否开启自动模式</param>
        void SwitchScene(string sceneName, bool autoPlay);
        /// <summary>
        /// 停滞所有活动线程
        /// </summary>
        void FinishWork();

        /// <summary>
        /// 销毁场景
        /// </summary>
        /// <param name="sceneName">场景名称</param>
        void DestroyScene(string sceneName);
    }
}
