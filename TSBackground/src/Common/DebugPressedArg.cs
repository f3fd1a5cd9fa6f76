/*
 * An EventArgs subtype that adds no members of its own.
 */
namespace TSBackground.Common
{
    public class DebugPressedArg : System.EventArgs
    {
        public DebugPressedArg()
        {
        }
    }
}
