/*
 * Command message with one property per payload kind plus an Auth string; CmdType names the kind,
 * and payloads default to empty objects, not null.
 */
using System;

namespace TSBClasses
{
    [Serializable]
    public class TSBCommand
    {
        public CommandType CmdType { get; set; }
        public MouseEvent MouseEvent { get; set; } = new MouseEvent();
        public TextMessage TextMessage { get; set; } = new TextMessage();
        public ButtonCommand BtCmd { get; set; } = ButtonCommand.BtCmd;
        public RunCommand RunCmd { get; set; } = new RunCommand();
        public string Auth { get; set; } = string.Empty;
    }

}
