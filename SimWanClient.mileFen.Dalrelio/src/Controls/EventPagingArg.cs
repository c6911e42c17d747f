/*
 * An empty event-argument type that carries no data beyond EventArgs.
 */
using System;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    public class EventPagingArg : EventArgs
    {
        public EventPagingArg()
        {
        }
    }
}
