/*
 * Declares a MessageQueue class whose only member is an empty constructor.
 */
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
