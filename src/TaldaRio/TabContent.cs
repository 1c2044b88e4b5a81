/*
 * Marks a Node as the panel a TabButton shows and hides.
 */
using UnityEngine;

namespace TaldaRio
{
    public class TabContent : Node
    {
    }
}
