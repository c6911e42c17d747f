namespace SimFramework
{
    /// <summary>
    /// 场景描述对象
    /// </summary>
    public class ScriptModel
    {
        /// <summary>
        /// 部分的索引值
        /// </summary>
        public int PartIndex { get; set; }
        /// <summary>
        /// 部分的名称
        /// </summary>
        public string PartName { get; set; }
        /// <summary>
        /// 场景的索引值
        /// </summary>
        public int SceneIndex { get; set; }
        /// <summary>
        /// 场景的名称
        /// </summary>
        public string SceneName { get; set; }
        /// <summary>
        /// 场景是否支持跨场景上下切换
        /// </summary>
        public string AdjacentSwitch { get; set; }
    }
}
