using System;

namespace TSBackground.EventArguments
{
    /// <summary>
    /// Carries no data; raising it only signals that the function key was pressed.
    /// </summary>
    public class FKeyPressesArg : EventArgs
    {
    }
}
