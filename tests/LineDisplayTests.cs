/*
 * Tests LineDisplay with xUnit facts. Every test after the first wraps a StandIn in using so it is
 * disposed at the end, drives the LineDisplay it exposes as Display, and checks ResultCode,
 * ResultMessage and Data after each call. StandIn.NextLine returns the recorded line for each
 * command in the order the commands were sent. The outcomes checked are 0/SUCCESS,
 * -1/ERR_PORT_NOT_OPEN, -3/ERR_TIMEOUT and -4/ERR_NAK.
 */
using System.Text;
using DALTEREL;
using Xunit;

namespace DALTEREL.Tests
{
    public class LineDisplayTests
    {
        [Fact]
        public void CommandBeforeOpenLeavesPortNotOpen()
        {
            // A LineDisplay that was never opened must answer a command with -1 and
            // ERR_PORT_NOT_OPEN instead of throwing, or this fact fails.
            var display = new LineDisplay();
            display.ClearScreen_B();
            Assert.Equal(-1L, display.ResultCode);
            Assert.Equal("ERR_PORT_NOT_OPEN", display.ResultMessage);
        }

        [Fact]
        public void OpensAndClosesThePort()
        {
            using (var standIn = new StandIn())
            {
                // StandIn hands back a display whose port is already open with SUCCESS, so no test
                // here opens the port itself.
                Assert.True(standIn.Display.PortOpen);
                Assert.Equal("SUCCESS", standIn.Display.ResultMessage);
                // Setting PortOpen to true while it is already open must still leave SUCCESS and
                // must not report an error.
                standIn.Display.PortOpen = true;
                Assert.Equal("SUCCESS", standIn.Display.ResultMessage);
                standIn.Display.GetFirmwareVersion_A();
                Assert.Equal("LD-STUB 1.00", standIn.Display.Data);
                // After a close, commands fail with ERR_PORT_NOT_OPEN, the same outcome as a
                // display that was never opened.
                standIn.Display.PortOpen = false;
                Assert.False(standIn.Display.PortOpen);
                standIn.Display.SelfTest_B();
                Assert.Equal("ERR_PORT_NOT_OPEN", standIn.Display.ResultMessage);
            }
        }

        [Fact]
        public void ReadsTheFirmwareVersion()
        {
            using (var standIn = new StandIn())
            {
                byte[] bytes = null;
                standIn.Display.GetFirmwareVersion_A();
                // GetDataByte fills the ref array with the last reply, and its ASCII decoding must
                // equal Data, so both forms of the reply have to agree.
                standIn.Display.GetDataByte(ref bytes);
                Assert.Equal(0L, standIn.Display.ResultCode);
                Assert.Equal("LD-STUB 1.00", standIn.Display.Data);
                Assert.Equal("LD-STUB 1.00", Encoding.ASCII.GetString(bytes));
                // Only the command name is recorded for the version request, while the reply text
                // comes back through Data.
                Assert.Equal("GetFirmwareVersion_A", standIn.NextLine());
            }
        }

        [Fact]
        public void ShowsText()
        {
            using (var standIn = new StandIn())
            {
                standIn.Display.SendText_A("Hello");
                Assert.Equal("Text Hello", standIn.NextLine());
                standIn.Display.SendText_B("World");
                Assert.Equal("Text World", standIn.NextLine());
                // Bytes 0x21 and 0x3F are the ASCII codes for '!' and '?', so binary text is
                // recorded the same way as string text, as "Text !?".
                standIn.Display.SendBinary_A(new byte[] { 0x21, 0x3F });
                Assert.Equal("Text !?", standIn.NextLine());
                Assert.Equal("SUCCESS", standIn.Display.ResultMessage);
            }
        }

        [Fact]
        public void ReadsBackTheTextShown()
        {
            using (var standIn = new StandIn())
            {
                byte[] bytes = null;
                standIn.Display.SendText_A("Hi there");
                // GetText_A reads back what SendText_A showed just before, so this call depends on
                // the earlier one having taken effect.
                standIn.Display.GetText_A();
                standIn.Display.GetDataByte(ref bytes);
                Assert.Equal("SUCCESS", standIn.Display.ResultMessage);
                Assert.Equal("Hi there", standIn.Display.Data);
                Assert.Equal("Hi there", Encoding.ASCII.GetString(bytes));
            }
        }

        [Fact]
        public void ClearsAndResetsTheDisplay()
        {
            using (var standIn = new StandIn())
            {
                // ClearDisplay_A records both arguments in the order they are passed, unlike
                // SetCursorPosition_B below.
                standIn.Display.ClearDisplay_A(0, 1);
                Assert.Equal("SUCCESS", standIn.Display.ResultMessage);
                Assert.Equal("ClearDisplay_A 0 1", standIn.NextLine());
                standIn.Display.ClearScreen_B();
                Assert.Equal("ClearScreen_B", standIn.NextLine());
                standIn.Display.ClearCursorLine_B();
                Assert.Equal("ClearCursorLine_B", standIn.NextLine());
                standIn.Display.Initialize_B();
                Assert.Equal("Initialize_B", standIn.NextLine());
            }
        }

        [Fact]
        public void PlacesAndShowsTheCursor()
        {
            using (var standIn = new StandIn())
            {
                var display = standIn.Display;
                display.SetCursorPosition_A(5);
                Assert.Equal("SUCCESS", display.ResultMessage);
                Assert.Equal("SetCursorPosition_A 5", standIn.NextLine());
                // The recorded line lists the two arguments in reverse, 7 then 2, so swapping them
                // in the call or in the expected text makes the test fail.
                display.SetCursorPosition_B(2, 7);
                Assert.Equal("SetCursorPosition_B 7 2", standIn.NextLine());
                display.MoveCursorUp_B();
                display.MoveCursorDown_B();
                display.MoveCursorLeft_B();
                display.MoveCursorRight_B();
                display.MoveCursorHome_B();
                display.MoveCursorToLeftSide_B();
                display.MoveCursorToButtonSide_B();
                display.MoveCursorToRightSide_B();
                display.DisplayCursor_B(1);
                // Lines are compared in the order the calls were made, which checks that each
                // cursor command is recorded once and in sequence.
                foreach (var line in new[] { "MoveCursorUp_B", "MoveCursorDown_B", "MoveCursorLeft_B",
                    "MoveCursorRight_B", "MoveCursorHome_B", "MoveCursorToLeftSide_B",
                    "MoveCursorToButtonSide_B", "MoveCursorToRightSide_B", "DisplayCursor_B 1" })
                    Assert.Equal(line, standIn.NextLine());
            }
        }

        [Fact]
        public void SavesTheViewToALayerAndShowsItAgain()
        {
            using (var standIn = new StandIn())
            {
                var display = standIn.Display;
                display.SendText_A("Layer two");
                // Layer 2 keeps the text through the screen clear, and restoring it makes
                // GetText_A return it again, so the save has to come before the clear and the
                // restore before the read.
                display.SaveCurrentViewMessageToLayer_A(2);
                Assert.Equal("SUCCESS", display.ResultMessage);
                display.ClearScreen_B();
                display.DisplaySavedLayer_A(2, 1);
                Assert.Equal("SUCCESS", display.ResultMessage);
                display.GetText_A();
                Assert.Equal("Layer two", display.Data);
            }
        }

        [Fact]
        public void ChoosesCharacterSetsAndCodePages()
        {
            using (var standIn = new StandIn())
            {
                var display = standIn.Display;
                display.SetInternationalCodeTable_A(3);
                Assert.Equal("SUCCESS", display.ResultMessage);
                Assert.Equal("SetInternationalCodeTable_A 3", standIn.NextLine());
                display.SetCodePage_A(16);
                Assert.Equal("SUCCESS", display.ResultMessage);
                Assert.Equal("SetCodePage_A 16", standIn.NextLine());
                display.SetInternationalCharacterSet_B(8);
                Assert.Equal("SetInternationalCharacterSet_B 8", standIn.NextLine());
                display.CharacterCodeTable_B(1);
                Assert.Equal("CharacterCodeTable_B 1", standIn.NextLine());
            }
        }

        [Fact]
        public void DefinesAndClearsAUserCharacterWithItsPatternPacked()
        {
            using (var standIn = new StandIn())
            {
                var display = standIn.Display;
                // Rows of five pixels, leftmost the highest bit; packed least significant bit first.
                var pattern = new byte[] { 0x11, 0x0A, 0x04, 0x0A, 0x11, 0x00, 0x1F, 0x01 };
                // Eight rows of five bits give 40 bits, which fill five bytes after the character
                // code 0x41 = 65. The bit stream starts 10001 01010 00100. Placing its first eight
                // bits 1,0,0,0,1,0,1,0 from bit 0 upward gives 1+16+64 = 81. The next eight,
                // 1,0,0,0,1,0,0,0, give 17, and the rest give 21, 193 and 135.
                display.DownloadCharacter_A(0x41, ref pattern);
                Assert.Equal("SUCCESS", display.ResultMessage);
                Assert.Equal("DownloadCharacter_A 65 81 17 21 193 135", standIn.NextLine());
                display.ClearDownloadCharacter_A(0x41);
                Assert.Equal("SUCCESS", display.ResultMessage);
                Assert.Equal("ClearDownloadCharacter_A 65", standIn.NextLine());
            }
        }

        [Fact]
        public void BlinksReversesAndSetsTheDisplayMode()
        {
            using (var standIn = new StandIn())
            {
                var display = standIn.Display;
                // BlinkDisplay_A and BlinkDisplay_B record the same "BlinkDisplay" line, so the
                // expected text carries no variant suffix.
                display.BlinkDisplay_A(5);
                Assert.Equal("BlinkDisplay 5", standIn.NextLine());
                display.BlinkDisplay_B(0);
                Assert.Equal("BlinkDisplay 0", standIn.NextLine());
                display.ReverseCharacter_B(1);
                Assert.Equal("ReverseCharacter_B 1", standIn.NextLine());
                display.SetDisplayMode_B(2);
                Assert.Equal("SetDisplayMode_B 2", standIn.NextLine());
            }
        }

        [Fact]
        public void RunsTheSelfTest()
        {
            using (var standIn = new StandIn())
            {
                // On an open port SelfTest_B reports SUCCESS, while the same call after a close
                // fails with ERR_PORT_NOT_OPEN.
                standIn.Display.SelfTest_B();
                Assert.Equal("SelfTest_B", standIn.NextLine());
                Assert.Equal("SUCCESS", standIn.Display.ResultMessage);
            }
        }

        [Fact]
        public void RefusedDigitParameterGivesNakAndTheNextCommandItsOwnOutcome()
        {
            using (var standIn = new StandIn())
            {
                // Position 20 is refused with -4 and ERR_NAK, and the version request that follows
                // must still succeed, so a NAK must not carry over to the next command.
                standIn.Display.SetCursorPosition_A(20);
                Assert.Equal(-4L, standIn.Display.ResultCode);
                Assert.Equal("ERR_NAK", standIn.Display.ResultMessage);
                standIn.Display.GetFirmwareVersion_A();
                Assert.Equal("SUCCESS", standIn.Display.ResultMessage);
                Assert.Equal("LD-STUB 1.00", standIn.Display.Data);
            }
        }

        [Fact]
        public void PortThatNothingAnswersGivesTimeout()
        {
            // The Python one-liner opens a pseudo-terminal pair, prints the name of its slave end
            // and then sleeps 30 seconds without replying, so the version request is expected to
            // end in -3 and ERR_TIMEOUT.
            const string silentPort = "-c \"import os, time; m, s = os.openpty(); print(os.ttyname(s), flush=True); time.sleep(30)\"";
            using (var standIn = new StandIn(silentPort))
            {
                standIn.Display.GetFirmwareVersion_A();
                Assert.Equal(-3L, standIn.Display.ResultCode);
                Assert.Equal("ERR_TIMEOUT", standIn.Display.ResultMessage);
            }
        }
    }
}
