/*
 * Names the tool buttons a command can carry in TSBCommand.BtCmd.
 */
using System;

namespace TSBClasses
{
    [Serializable]
    public enum ButtonCommand
    {
        BtTaskMgr,
        BtCmd,
        BtCmTrace,
        BtSmsTsLog,
        Debug
    }

}
