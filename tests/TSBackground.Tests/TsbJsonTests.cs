using TSBClasses;
using TSBClasses.CustomSerializer;
using Xunit;

namespace TSBackground.Tests
{
    public class TsbJsonTests
    {
        [Fact]
        public void CommandWithMouseEventSurvivesJsonRoundTrip()
        {
            var command = new TSBCommand
            {
                CmdType = CommandType.MouseEvent,
                MouseEvent = new MouseEvent { MouseEventType = MouseEventType.MouseWheel, XPos = 0.25, YPos = 0.75, Amount = -1 },
                Auth = "secret"
            };

            string json = TsbJson.ConvertTypeToJsonString(command);
            var back = TsbJson.ConvertJsonStringToType<TSBCommand>(json);

            Assert.Equal(CommandType.MouseEvent, back.CmdType);
            Assert.Equal(MouseEventType.MouseWheel, back.MouseEvent.MouseEventType);
            Assert.Equal(0.25, back.MouseEvent.XPos);
            Assert.Equal(0.75, back.MouseEvent.YPos);
            Assert.Equal(-1, back.MouseEvent.Amount);
            Assert.Equal("secret", back.Auth);
        }
    }
}
