using PRIROLOR.MsgSet;
using System.Timers;

namespace PRIROLOR.Model
{
    class MessageQueue
    {
        public MessageQueue()
        {
        }

    }
}
