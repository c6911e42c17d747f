/*
 * Holds one question's number, title, scene name, part index and actor index as plain mutable
 * properties with no validation. The integer fields start at 0 and the string fields stay null
 * until they are set.
 */
namespace SimWanClient.mileFen.Dalrelio.Common
{
    public class QuestionNumber
    {
        /// <summary>
        /// 题号
        /// </summary>
        private int _questionNum = 0;
        public int QuestionNum
        {
            get { return _questionNum; }
            set { _questionNum = value; }
        }

        /// <summary>
        /// 题目
        /// </summary>
        private string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// 场景名称
        /// </summary>
        private string _sceneName;
        public string SceneName
        {
            get { return _sceneName; }
            set { _sceneName = value; }
        }

        /// <summary>
        /// 段落序号
        /// </summary>
        private int _partIndex = 0;
        /// <summary>
        /// The value is stored as given, so negative or out-of-range indexes are kept as they are.
        /// </summary>
        public int PartIndex
        {
            get { return _partIndex; }
            set { _partIndex = value; }
        }

        /// <summary>
        /// 角色序号
        /// </summary>
        private int _actorIndex = 0;
        public int ActorIndex
        {
            get { return _actorIndex; }
            set { _actorIndex = value; }
        }
    }
}
