using SimWanClient.mileFen.Dalrelio.Notice;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public static class EmptyPlayer
    {
        /// <summary>
        /// Stops the shell's media player and its timer.
        /// </summary>
        public static void StopAll()
        {
            NoticeProxy.GetInstance().ResetTimerTick();
        }
    }
}
