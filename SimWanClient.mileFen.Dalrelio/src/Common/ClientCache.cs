/*
 * Holds client-side caches in static dictionaries that live for the whole process: resource
 * packages by id for topics and for exams, topic list pages keyed by dynamic query objects with a
 * matching page-count map, and paper list pages keyed by query. Query caches are looked up by
 * scanning the stored keys and comparing fields, not by dictionary key equality, so a new query
 * object with the same values finds an earlier entry. Each add keeps the first entry for a match
 * and ignores later ones. Entries stay until the matching Clear method runs.
 */
using SimFramework;
using SimWanClient.mileFen.Dalrelio.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// 客户端缓存
    /// </summary>
    public static class ClientCache
    {

        /// <summary>
        /// 缓存題目對象集合
        /// </summary>
        private static Dictionary<dynamic, dynamic> _ucTopicListCache = new Dictionary<dynamic, dynamic>();

        /// <summary>
        /// 缓存试卷对象
        /// </summary>
        private static Dictionary<dynamic, dynamic> _ucPaperListCache = new Dictionary<dynamic, dynamic>();
        /// <summary>
        /// Page count for each topic query, added with the same key object as _ucTopicListCache so
        /// the two maps stay in step.
        /// </summary>
        private static Dictionary<dynamic, int> _dataCount = new Dictionary<dynamic, int>();
        /// <summary>
        /// 专题资源包
        /// </summary>
        private static Dictionary<string, UcResourcePackage> _resPackageTopicCache = new Dictionary<string, UcResourcePackage>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Uses the same case-insensitive id comparison as the topic cache, so "Ab" and "ab" share
        /// one entry.
        /// </summary>
        private static Dictionary<string, UcResourcePackage> _resPackageExamCache = new Dictionary<string, UcResourcePackage>(StringComparer.CurrentCultureIgnoreCase);


        /// <summary>
        /// The first package stored for an id wins; a later add with that id is ignored rather than
        /// replacing it or throwing.
        /// </summary>
        public static void AddResPackageTopicCache(string id, UcResourcePackage ucResourcePackage)
        {
            if (_resPackageTopicCache.ContainsKey(id) == false)
            {
                _resPackageTopicCache.Add(id, ucResourcePackage);
            }
        }
        public static void AddResPackageExamCache(string id, UcResourcePackage ucResourcePackage)
        {
            if (_resPackageExamCache.ContainsKey(id) == false)
            {
                _resPackageExamCache.Add(id, ucResourcePackage);
            }
        }

        /// <summary>
        /// Returns null on a miss, so the caller can build a package and add it.
        /// </summary>
        public static UcResourcePackage GetResPackageTopicCache(string id)
        {
            if (_resPackageTopicCache.ContainsKey(id))
            {
                return _resPackageTopicCache[id];
            }
            return null;
        }
        public static UcResourcePackage GetResPackageExamCache(string id)
        {
            if (_resPackageExamCache.ContainsKey(id))
            {
                return _resPackageExamCache[id];
            }
            return null;
        }
        /// <summary>
        /// 添加题目对象到缓存
        /// </summary>
        /// <param name="query"></param>
        /// <param name="ucPaper"></param>
        public static void AddTopicListCache(dynamic query, dynamic ucPaper, int paperCount)
        {
            // Matches on PageIndex, Topiclevel and TopicTypeEnumString values, so a fresh query
            // object equal in those fields counts as cached; the add is then skipped and the
            // stored page count is kept too.
            var cData = _ucTopicListCache.Keys.Where(p => p.PageIndex == query.PageIndex && p.Topiclevel == query.Topiclevel && p.TopicTypeEnumString == query.TopicTypeEnumString);
            if (cData.Any())
            {
                return;
            }
            _ucTopicListCache.Add(query, ucPaper);
            _dataCount.Add(query, paperCount);
        }

        /// <summary>
        /// 试题查询
        /// </summary>
        public static dynamic GetTopicListCache(dynamic query)
        {
            var data = _ucTopicListCache.Keys.Where(p => p.PageIndex == query.PageIndex && p.Topiclevel == query.Topiclevel && p.TopicTypeEnumString == query.TopicTypeEnumString);
            if (data.Any())
            {
                return _ucTopicListCache[data.First()];
            }
            return null;
        }

        /// <summary>
        /// 试题查询总页数
        /// </summary>
        public static int GetTopicPaperCountCache(dynamic query)
        {
            // Uses the same three-field match as GetTopicListCache; -1 means no cached count, so
            // it is kept apart from a real count of 0.
            var data = _dataCount.Keys.Where(p => p.PageIndex == query.PageIndex && p.Topiclevel == query.Topiclevel && p.TopicTypeEnumString == query.TopicTypeEnumString);
            if (data.Any())
            {
                return _dataCount[data.First()];
            }
            return -1;
        }
        /// <summary>
        /// 清空查询题目缓存
        /// </summary>
        public static void ClearTopicListCache()
        {
            // Both maps are cleared together so no page count outlives its topic list.
            _ucTopicListCache.Clear();
            _dataCount.Clear();
        }

        #region 试卷

        /// <summary>
        /// 添加试题对象到缓存
        /// </summary>
        /// <param name="query"></param>
        /// <param name="ucPaper"></param>
        public static void AddPaperListCache(dynamic query, dynamic ucPaper)
        {
            // Papers match on PageIndex alone, so queries that differ only in other fields share
            // one cached page.
            var cData = _ucPaperListCache.Keys.Where(p => p.PageIndex == query.PageIndex);
            if (cData.Any())
            {
                return;
            }
            _ucPaperListCache.Add(query, ucPaper);
        }

        /// <summary>
        /// 试题发布查询
        /// </summary>
        public static dynamic GetPaperListCache(dynamic query)
        {
            // Returns the value of the first key with the same PageIndex, or null if none is
            // cached.
            var data = _ucPaperListCache.Keys.Where(p => p.PageIndex == query.PageIndex);
            if (data.Any())
            {
                return _ucPaperListCache[data.First()];
            }
            return null;
        }

        /// <summary>
        /// 清空所有题目
        /// </summary>
        public static void ClearPaperListCache()
        {
            _ucPaperListCache.Clear();
        }
        #endregion


        /// <summary>
        /// 清空专题资源包缓存
        /// </summary>
        public static void ClearResPackageTopicCache()
        {
            _resPackageTopicCache.Clear();
        }
        /// <summary>
        /// Clears only exam packages; topic packages have their own clear method.
        /// </summary>
        public static void ClearResPackageExamCache()
        {
            _resPackageExamCache.Clear();
        }
    }
}
