/*
 * Pairs a named SmartFox event with a millisecond timestamp from TimeUtils.CurrentTimeMillis. The
 * timestamp records when the command was created, not when the server sent it.
 */
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Use for storing event
    /// </summary>
    public class ServerCommand
    {
        public ServerCommand(string name, BaseEvent evt)
        {
            Name = name;
            SmartFoxEvent = evt;
            ReceivedTime = TimeUtils.CurrentTimeMillis();
        }

        // Raw data
        public string Name { get; private set; }

        public BaseEvent SmartFoxEvent { get; private set; }

        public long ReceivedTime { get; private set; }
    }
}
