namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// Plain per-user settings holder with no checks. A new instance has null strings, zero Volume
    /// and RememberLogin false until values are set.
    /// </summary>
    public class SaveUserInfoModel
    {
        /// <summary>
        /// 音量
        /// </summary>
        public double Volume { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string UserNickName { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string UserSex { get; set; }
        /// <summary>
        /// QQ空间分享记录
        /// </summary>
        public string QQZoneShare { get; set; }
        /// <summary>
        /// 保存密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 是否保存登录
        /// </summary>
        public bool RememberLogin { get; set; }
        /// <summary>
        /// 当前登录用户
        /// </summary>
        public string UserName { get; set; }
    }
}
