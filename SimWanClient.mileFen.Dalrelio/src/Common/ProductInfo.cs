namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// 产品相关信息
    /// </summary>
    public class ProductInfo
    {
        #region 程序信息
        #region 当前程序名称
        /// <summary>
        /// Static, so one value for the whole process; setting it from anywhere changes what every
        /// reader sees.
        /// </summary>
        private static string appName;
        /// <summary>
        /// 当前程序名称
        /// </summary>
        public static string AppName
        {
            get { return ProductInfo.appName; }
            set { ProductInfo.appName = value; }
        }
        #endregion
        #region 版权名称
        private static string copyrightName;

        /// <summary>
        /// 版权名称
        /// </summary>
        public static string CopyrightName
        {
            get { return ProductInfo.copyrightName; }
            set { ProductInfo.copyrightName = value; }
        }
        #endregion
        #region 顶部的文字
        private static string appHeadName;

        /// <summary>
        ///  顶部的文字
        /// </summary>
        public static string AppHeadName
        {
            get { return ProductInfo.appHeadName; }
            set { ProductInfo.appHeadName = value; }
        }
        #endregion    
        #endregion
        #region 产品信息
        #region 当前产品ID
        /// <summary>
        /// An int field, so it reads as 0 until a value is assigned.
        /// </summary>
        private static int productId;
        /// <summary>
        /// 当前产品ID
        /// </summary>
        public static int ProductId
        {
            get { return ProductInfo.productId; }
            set { ProductInfo.productId = value; }
        }
        #endregion
        #region 当前产品名称
        private static string productName;
        /// <summary>
        /// 当前产品名称
        /// </summary>
        public static string ProductName
        {
            get { return ProductInfo.productName; }
            set { ProductInfo.productName = value; }
        }
        #endregion
        #region 当前产品编码
        private static string productUid;
        /// <summary>
        /// 当前产品编码
        /// </summary>
        public static string ProductUid
        {
            get { return ProductInfo.productUid; }
            set { ProductInfo.productUid = value; }
        }
        #endregion
        #region 客户端帮助文件
        /// <summary>
        /// Stored as given; nothing here checks that the path exists or points to a readable file.
        /// </summary>
        private static string helpFilePath;

        /// <summary>
        /// 客户端帮助文件
        /// </summary>
        public static string HelpFilePath
        {
            get { return ProductInfo.helpFilePath; }
            set { ProductInfo.helpFilePath = value; }
        }
        #endregion

        #region 客户端关于文件
        private static string aboutFilePath;

        /// <summary>
        /// 客户端关于文件
        /// </summary>
        public static string AboutFilePath
        {
            get { return ProductInfo.aboutFilePath; }
            set { ProductInfo.aboutFilePath = value; }
        }
        #endregion
        #endregion
    }
}
