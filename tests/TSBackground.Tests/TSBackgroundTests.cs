using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using TSBackground.COM;
using TSBackground.Common;
using TSBackground.EventArguments;
using Xunit;

namespace TSBackground.Tests
{
    /// <summary>
    /// Global and the loggers are static, so every test that touches them runs in this collection.
    /// </summary>
    [CollectionDefinition("Global")]
    public class GlobalCollection
    {
    }

    [Collection("Global")]
    public class LoggerTests
    {
        [Fact]
        public void EntriesHeldUntilLogPathIsKnownAreWrittenFirstInOrder()
        {
            string logFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(logFolder);
            string logFile = Path.Combine(logFolder, "Obnotro.TSBackground.log");

            Logger.Start();
            Logger.Log(new LogObject { Message = "first", LogLevel = LogType.Info });
            Logger.Log(new LogObject { Message = "second", LogLevel = LogType.Warning });
            Thread.Sleep(500);
            Assert.False(File.Exists(logFile));

            Global.TSVariables["_SMSTSLogPath"] = logFolder;
            Logger.Log(new LogObject { Message = "third", LogLevel = LogType.Error });

            string[] lines = WaitForLog(logFile);
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("<![LOG[first]LOG]!><time=\"", lines[0]);
            Assert.Contains("type=\"1\"", lines[0]);
            Assert.Contains("component=\"TSBackground\"", lines[0]);
            Assert.StartsWith("<![LOG[second]LOG]!>", lines[1]);
            Assert.Contains("type=\"2\"", lines[1]);
            Assert.StartsWith("<![LOG[third]LOG]!>", lines[2]);
            Assert.Contains("type=\"3\"", lines[2]);
        }

        /// <summary>
        /// Mono refuses the logger's append while another handle has the file open, so the file is only
        /// read once its size has stopped growing.
        /// </summary>
        private static string[] WaitForLog(string logFile)
        {
            long length = -1;
            for (int i = 0; i < 50; i++)
            {
                Thread.Sleep(100);
                long current = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
                if (current > 0 && current == length)
                {
                    break;
                }
                length = current;
            }
            return File.Exists(logFile) ? File.ReadAllLines(logFile) : new string[0];
        }
    }

    [Collection("Global")]
    public class TsProgressUITests
    {
        public TsProgressUITests()
        {
            while (Global.FifoTsProgressData.TryTake(out _))
            {
            }
        }

        [Fact]
        public void ShowActionProgressQueuesOneSnapshotWithBothBars()
        {
            new TsProgressUI().ShowActionProgress("Org", "Deploy", "Title", "Apply OS", 3, 10, "Copying", 40, 120);

            Assert.Single(Global.FifoTsProgressData);
            TsProgressData data = Global.FifoTsProgressData.Take();
            Assert.Equal("Apply OS", data.TopText);
            Assert.Equal(3, data.TopProgressBarStatus.Value);
            Assert.Equal(10, data.TopProgressBarStatus.ValueMax);
            Assert.Equal("Copying", data.SubText);
            Assert.Equal(40, data.SubProgressBarStatus.Value);
            Assert.Equal(120, data.SubProgressBarStatus.ValueMax);
        }

        [Fact]
        public void CallsPastFifteenQueuedAreDropped()
        {
            var progressUI = new TsProgressUI();
            for (uint i = 0; i < 20; i++)
            {
                progressUI.ShowActionProgress("Org", "Deploy", "Title", "Step", i, 20, "Action", i, 20);
            }

            Assert.Equal(16, Global.FifoTsProgressData.Count);
        }

        [Fact]
        public void ErrorDialogSendsCountdownAndStopsLaterProgress()
        {
            var progressUI = new TsProgressUI();
            var texts = new List<string>();
            EventHandler<TSProgressEvent> handler = (sender, e) => texts.Add(e.ProgressText);
            TsProgressUI.ProgressArrived += handler;
            try
            {
                progressUI.ShowErrorDialog("Org", "Deploy", "Title", "Failed", 1, 0, 1, "Apply OS");
            }
            finally
            {
                TsProgressUI.ProgressArrived -= handler;
            }

            progressUI.ShowActionProgress("Org", "Deploy", "Title", "Step", 1, 2, "Action", 1, 2);

            Assert.Equal(new[] { "SHOWRESTARTCOUNTDOWN:0" }, texts);
            Assert.Empty(Global.FifoTsProgressData);
        }
    }

    [Collection("Global")]
    public class GlobalTests
    {
        [Fact]
        public void GetConfigReadsTheShippedSettings()
        {
            Global.GetConfig();

            Assert.Equal("TRUE", Global.Conf["ReplaceTSProgressUI"]);
            Assert.False(string.IsNullOrEmpty(Global.Conf["StartUpGrids"]));
            foreach (var chassis in new[] { "DesktopChassisTypes", "LaptopChassisTypes", "ServerChassisTypes" })
            {
                Assert.All(Global.Conf[chassis].Split(','), type => Convert.ToUInt16(type));
            }
            Assert.Equal(Global.Conf["SuccessStepName"], Global.SuccessStepName);
            Assert.False(Global.HideCircularAnimation);
            Assert.False(Global.IsUsingAdAuthentication);
        }

        [Fact]
        public void TSVariablesAreCaseInsensitiveAndNotifyIndexerBindings()
        {
            var changed = new List<string>();
            PropertyChangedEventHandler handler = (sender, e) => changed.Add(e.PropertyName);
            Global.TSVariables.PropertyChanged += handler;
            try
            {
                Global.TSVariables["OSDComputerName"] = "PC-0001";
            }
            finally
            {
                Global.TSVariables.PropertyChanged -= handler;
            }

            Assert.True(Global.TSVariables.ContainsKey("osdcomputername"));
            Assert.Equal("PC-0001", Global.TSVariables["OSDCOMPUTERNAME"]);
            Assert.Contains("Item[]", changed);
            Assert.Throws<ArgumentException>(() => Global.TSVariables.Add("osdComputerName", "PC-0002"));
        }
    }
}
