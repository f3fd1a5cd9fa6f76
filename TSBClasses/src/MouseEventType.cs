/*
 * Kinds of mouse action a MouseEvent carries in its MouseEventType.
 */
using System;

namespace TSBClasses
{
    [Serializable()]
    public enum MouseEventType
    {
        MouseClick,
        MouseLeftUp,
        MouseLeftDown,
        MouseRightUp,
        MouseRightDown,
        MouseMove,
        MouseWheel
    }
}
