namespace SimFramework
{
    /// <summary>
    /// 场景能否进行跨场景切换
    /// </summary>
    public enum AdjacentSwitchType
    {
        /// <summary>
        /// 上一个或下一个都可以
        /// </summary>
        All, 
        /// <summary>
        /// 只能下一个
        /// </summary>
        Next,
        /// <summary>
        /// 只能上一个
        /// </summary>
        Previous,
        /// <summary>
        /// 都不行
        /// </summary>
        None
    }
}
