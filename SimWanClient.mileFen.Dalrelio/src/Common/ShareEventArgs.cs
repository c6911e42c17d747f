namespace SimWanClient.mileFen.Dalrelio.Common
{
    using System;

    /// <summary>
    /// The share event args.
    /// </summary>
    public class ShareEventArgs : EventArgs
    {
        /// <summary>
        /// 分享类型
        /// </summary>
        private EnumShare shareType;

        /// <summary>
        /// 图片本地路径
        /// </summary>
        private string _picLocalPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShareEventArgs"/> class.
        /// </summary>
        /// <param name="shareType">
        /// The share type.
        /// </param>
        /// <param name="picLocalPaht">
        /// The pic local paht.
        /// </param>
        public ShareEventArgs(EnumShare shareType, string picLocalPaht)
        {
            // Carries the share target and the local screenshot path. Neither value is checked
            // here, so a null or missing path reaches the handler unchanged.
            this.ShareType = shareType;
            this.PicLocalPath = picLocalPaht;
        }

        /// <summary>
        /// Gets or sets ShareType.
        /// </summary>
        public EnumShare ShareType
        {
            get { return this.shareType; }
            set { this.shareType = value; }
        }

        /// <summary>
        /// Gets or sets PicLocalPath.
        /// </summary>
        public string PicLocalPath
        {
            get { return this._picLocalPath; }
            set { this._picLocalPath = value; }
        }
    }
}
