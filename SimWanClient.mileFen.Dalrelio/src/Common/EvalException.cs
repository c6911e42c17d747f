/*
 * An exception that carries an integer error code next to its message; the code comes from the
 * two-argument constructor or the settable ErrorCode property, and stays 0 when the parameterless
 * constructor is used.
 */
namespace SimWanClient.mileFen.Dalrelio.Common
{
    using System;

    [Serializable]
    public class EvalException : Exception
    {
        #region 私有成员
        private int errCode;
        #endregion

        #region 公共属性
        /// <summary>
        /// Plain accessor over errCode with no range check, so any int, including negatives, is
        /// kept.
        /// </summary>
        public int ErrorCode
        {
            get { return errCode; }
            set { errCode = value; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化EvalException的对象实例
        /// </summary>
        public EvalException()
        {

        }

        /// <summary>
        /// 初始化EvalException的对象实例
        /// </summary>
        /// <param name="message">错误信息</param>
        /// <param name="errorCode">错误代码</param>
        public EvalException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }
        #endregion
    }
}
