/*
 * Holds the client's in-memory caches for resource packages, paper info and exam reports behind
 * static get and set pairs, each backed by its own CacheBase keyed by string. Callers store a
 * result after loading it and read it back with the same key, with the stored and requested types
 * chosen by each method pair. Per-topic packages and the full topic package list share one
 * CacheBase, so clearing the topic cache drops both. Only the two resource-package caches can be
 * cleared from here; nothing in this class removes paper info or report entries.
 */
using System.Collections.Generic;
using ElpSimWan.Model;
using ElpSimWan.Model.PaperInfos;
using SimUtils;
using SimWanClient.mileFen.Dalrelio.Controls;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public static class CacheManager
    {
        /// <summary>
        /// Keyed by paper id and used only by SetCachePaperInfo and GetCachePaperInfo.
        /// </summary>
        private static readonly CacheBase PaperInfoCache = new CacheBase();
        /// <summary>
        /// Shared by the per-topic-type lists and the fixed key TopicResPackageList, so a topic
        /// type with that exact name would reach the full list instead.
        /// </summary>
        private static readonly CacheBase TopicResPackageListCache = new CacheBase();
        private static readonly CacheBase ExamResPackageListCache = new CacheBase();
        private static readonly CacheBase ExamReportCache = new CacheBase();
        private static readonly CacheBase SpecReportCache = new CacheBase();


        #region 设置专项的测试包
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="topicType"></param>
        /// <param name="ucResPackageList"></param>
        public static void SetCacheTopicResPackage(string topicType, List<UcResourcePackage> ucResPackageList)
        {
            // Uses AddCache, while the paper and report setters use SetCache; how the two differ
            // is decided inside CacheBase.
            TopicResPackageListCache.AddCache(topicType, ucResPackageList);
        }

        /// <summary>
        /// 获取专项的资源包
        /// </summary>
        /// <returns></returns>
        public static List<UcResourcePackage> GetCacheTopicResPackage(string topicType)
        {
            return TopicResPackageListCache.GetCache<List<UcResourcePackage>>(topicType);
        }
        #endregion

        #region 设置专项的测试包
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="resPackageList"></param>
        public static void SetCacheTopicResPackageList(List<ResourcePackage> resPackageList)
        {
            TopicResPackageListCache.AddCache("TopicResPackageList", resPackageList);
        }

        /// <summary>
        /// 获取专项的资源包
        /// </summary>
        /// <returns></returns>
        public static List<ResourcePackage> GetCacheTopicResPackageList()
        {
            return TopicResPackageListCache.GetCache<List<ResourcePackage>>("TopicResPackageList");
        }

        public static void ClearResPackageTopicCache()
        {
            // Clears every topic-type entry as well as the full list, since both live in this one
            // cache.
            TopicResPackageListCache.ClearCache();
        }
        #endregion
      
        #region 设置测试的资源包
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="ucResPackageList"></param>
        public static void SetCacheExamResPackage(List<UcResourcePackage> ucResPackageList)
        {
            // A single fixed key, so only one exam package list can be addressed through this
            // class.
            ExamResPackageListCache.AddCache("examResPackage", ucResPackageList);
        }

        /// <summary>
        /// 获取资源包
        /// </summary>
        /// <returns></returns>
        public static List<UcResourcePackage> GetCacheExamResPackage()
        {
            return ExamResPackageListCache.GetCache<List<UcResourcePackage>>("examResPackage");
        }
        public static void ClearResPackageExamCache()
        {
            ExamResPackageListCache.ClearCache();
        }
        #endregion
     
        #region 设置试卷信息
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="paperInfo"></param>
        public static void SetCachePaperInfo(string paperId,PaperInfoDalrelio paperInfo)
        {
            // The reader must pass the same paperId string to GetCachePaperInfo to get this entry
            // back.
            PaperInfoCache.SetCache(paperId, paperInfo);
        }

        /// <summary>
        /// 获取试卷信息
        /// </summary>
        /// <returns></returns>
        public static PaperInfoZaltadex GetCachePaperInfo(string paperId)
        {
            return PaperInfoCache.GetCache<PaperInfoZaltadex>(paperId);
        }
        #endregion
     
        #region 设置试卷报告
        /// <summary>
        /// 添加试卷数据
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="reportContet"></param>
        public static void SetCacheExamReport(string recordId,PaperExamRecord reportContet)
        {
            // Kept apart from SpecReportCache, so one record id can hold a paper report and a
            // topic report at the same time.
            ExamReportCache.SetCache(recordId, reportContet);
        }

        /// <summary>
        /// 获取试卷报告
        /// </summary>
        /// <returns></returns>
        public static PaperExamRecord GetCacheExamReport(string recordId)
        {
            return ExamReportCache.GetCache<PaperExamRecord>(recordId);
        }
        #endregion
      
        #region 设置专项报告

        public static void SetCacheSpecReport(string recordId, TopicExamRecord reportContet)
        {
            SpecReportCache.SetCache(recordId, reportContet);
        }

        public static TopicExamRecord GetCacheSpecReport(string recordId)
        {
            return SpecReportCache.GetCache<TopicExamRecord>(recordId);
        }
        #endregion
    }
}
