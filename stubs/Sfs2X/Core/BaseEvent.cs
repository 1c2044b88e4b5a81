// Stand-in for the SmartFox 2X client (Sfs2X): BaseEvent, an event type with its named parameters.
using System.Collections;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public BaseEvent(string type) : this(type, null)
        {
        }

        public BaseEvent(string type, IDictionary args)
        {
            Type = type;
            Params = args ?? new Hashtable();
        }

        public string Type { get; protected set; }

        public IDictionary Params { get; set; }

        public override string ToString()
        {
            return string.Format("[BaseEvent: {0}]", Type);
        }
    }
}
