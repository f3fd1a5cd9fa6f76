/*
 * Event arguments carrying a text message about a client failure.
 */
using System;

namespace TSBClasses
{
    public class ClientFailureEvent : EventArgs
    {
        public string Message { get; set; }
    }
}
