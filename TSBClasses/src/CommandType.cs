/*
 * Kinds of command, held in TSBCommand.CmdType.
 */
using System;

namespace TSBClasses
{
    [Serializable()]
    public enum CommandType
    {
        MouseEvent,
        TextMessage,
        KeyStroke,
        ButtonCommand,
        RunCommand
    }

}
