/*
 * Prints Text through DebugPrint when triggered, passing along the chosen print type and the
 * FullPath flag.
 */
using UnityEngine;
using System;

namespace TaldaRio
{
    public class AnimNotifyPrint : AnimNotify
    {
        [Serializable]
        public class PrintNotifyData
        {
            public string Text;
            public AnimationInstance.PrintType Type;
            public bool FullPath = false;
        }

        public PrintNotifyData PrintData = new PrintNotifyData();

        protected override void OnTiggerNotify()
        {
            DebugPrint(PrintData.Text, PrintData.Type, PrintData.FullPath);
        }
    }
}
