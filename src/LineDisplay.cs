/*
 * Drives a line display over a serial port: each command method builds a byte array and hands it
 * to ExecuteLDCommand, which writes it and can poll for a reply. Callers set PortName and then set
 * PortOpen to true before sending any command. A command sent on a closed port only sets
 * ResultCode to the not-open code. Methods ending in _A frame their command as EOT, SOH, a command
 * byte, arguments and ETB, and most of them wait for ACK or a reply; methods ending in _B send
 * ESC, US or single control bytes without waiting. Each call leaves its outcome in ResultCode, and
 * replies go to Data and GetDataByte.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace DALTEREL
{
    public class LineDisplay
    {
        /// <summary>
        /// Control byte values used for framing and reply checks. They are stored as long and cast
        /// to byte where they are placed in a command.
        /// </summary>
        private const long SOH = 1L;
        private const long STX = 2L;
        private const long ETX = 3L;
        private const long EOT = 4L;
        private const long ACK = 6L;
        private const long NAK = 21L;
        private const long ETB = 23L;
        private const long ESC = 27L;
        private const long US = 31L;

        /// <summary>
        /// Created once in the constructor and reused by every open, close and write.
        /// </summary>
        private SerialPort mSP;
        private int mComport;
        private string mPortName;
        private bool mPortOpen;
        private long mResultCode;
        /// <summary>
        /// Reply wait limit in milliseconds; ExecuteLDCommand divides it by its 20 ms poll
        /// interval.
        /// </summary>
        private long mTimeout;
        /// <summary>
        /// Last reply as text and as raw bytes. Commands that do not wait, fail or time out leave
        /// these unchanged, so they can still hold an earlier command's reply.
        /// </summary>
        private string mDataString;
        private byte[] mDataByte;

        /// <summary>
        /// Defaults to COM1 and a 3000 ms reply timeout; the port is not opened here.
        /// </summary>
        public LineDisplay()
        {
            mPortOpen = false;
            mPortName = "COM1";
            mComport = 1;
            mTimeout = 3000L;
            mSP = new SerialPort();
        }

        /// <summary>
        /// Applies the port name and fixed settings (19200 baud, 8 data bits, no parity, one stop
        /// bit) before opening, so a PortName change takes effect at the next reopen. This is the
        /// only place that sets mPortOpen to true.
        /// </summary>
        private void OpenCOMM()
        {
            mSP.PortName = mPortName;
            mSP.BaudRate = 19200;
            mSP.DataBits = 8;
            mSP.Parity = Parity.None;
            mSP.StopBits = StopBits.One;

            try
            {
                mSP.Open();
                mPortOpen = true;
                mResultCode = ERR.JALREFEN_SUCCESS;
            }
            catch (Exception ex)
            {
                // On failure the exception text is shown in a modal message box, which blocks the
                // calling thread until it is dismissed, and the port is then marked closed.
                Interaction.MsgBox(ex.ToString(), MsgBoxStyle.OkOnly);
                mPortOpen = false;
                mResultCode = ERR.JALREFEN_ERR_PORT_OPEN_FAILED;
            }
        }

        public bool PortOpen
        {
            get => mPortOpen;
            // Setting true closes the port if open and reopens it through OpenCOMM, which sets
            // ResultCode; setting false closes without touching ResultCode.
            set
            {
                if (value)
                {
                    mSP.Close();
                    OpenCOMM();
                }
                else
                {
                    mSP.Close();
                    mPortOpen = false;
                }
            }
        }

        public long ResultCode => mResultCode;

        public string ResultMessage => ERR.ErrorMessage(mResultCode);

        public string Data => mDataString;

        /// <summary>
        /// Hands back the array reference held in mDataByte, not a copy; it is null until a reply
        /// has been stored.
        /// </summary>
        public void GetDataByte(ref byte[] o_bBuf)
        {
            o_bBuf = mDataByte;
        }

        /// <summary>
        /// Changing the name does not affect an already open port until PortOpen is set to true
        /// again.
        /// </summary>
        public string PortName
        {
            get => mPortName;
            set => mPortName = value;
        }

        /// <summary>
        /// Writes the whole command and, when a reply is wanted, polls every 20 ms until the end
        /// byte, a NAK or the timeout. With i_bEndByte 0 a reply ends once more than five bytes
        /// have arrived. mResultCode starts at success for each command sent, so it tells only this
        /// command's outcome.
        /// </summary>
        private void ExecuteLDCommand(ref byte[] i_bCmd, bool i_blnWaitReply, byte i_bEndByte)
        {
            // bBuf starts null; the first Utils.CopyArray call creates it at the size of the first
            // read.
            byte[] bBuf = default;
            int iRcdCount = default;
            int iWaitCount = 20;
            int iOffset;
            int iRcd;
            int iLimitCount;

            // Number of 20 ms polls allowed before a timeout; the default of 3000 ms gives 150
            // polls.
            iLimitCount = (int)Math.Round(mTimeout / (double)iWaitCount);

            if (mPortOpen)
            {
                mResultCode = ERR.JALREFEN_SUCCESS;
                mSP.Write(i_bCmd, 0, i_bCmd.GetUpperBound(0) + 1);
                if (i_blnWaitReply)
                {
                    iOffset = 0;
                    iRcdCount = 0;
                    while (true)
                    {
                        Thread.Sleep(iWaitCount);
                        iRcd = mSP.BytesToRead;

                        // Bytes that arrived since the last poll are appended: the buffer grows to
                        // the new total, keeping earlier bytes, and the read lands at iOffset. For
                        // example, 4 bytes and then 3 bytes give a 7-byte buffer, with the second
                        // read starting at offset 4.
                        if (iRcd > 0)
                        {
                            iRcdCount += iRcd;
                            bBuf = (byte[])Utils.CopyArray(bBuf, new byte[iRcdCount]);
                            mSP.Read(bBuf, iOffset, iRcd);
                            iOffset = iRcdCount;
                        }

                        iLimitCount--;

                        if (i_bEndByte == 0)
                        {
                            if (iRcdCount > 5)
                                break;
                        }
                        else
                        {
                            // Only the last byte received so far is tested, so an end byte or NAK
                            // earlier in the reply does not stop the wait.
                            if (iRcdCount > 0)
                            {
                                if (bBuf[iRcdCount - 1] == i_bEndByte)
                                    break;

                                if (bBuf[iRcdCount - 1] == NAK)
                                {
                                    mResultCode = ERR.JALREFEN_ERR_NAK;
                                    break;
                                }
                            }
                        }

                        // The reply checks run before this timeout check, so a reply that
                        // completes on the last poll still counts as success.
                        if (iLimitCount == 0L)
                        {
                            mResultCode = ERR.JALREFEN_ERR_TIMEOUT;
                            break;
                        }
                    }

                    // With ACK as the end byte, Data is emptied but mDataByte keeps its earlier
                    // contents. For other replies the whole buffer, framing bytes included,
                    // becomes both Data and mDataByte.
                    if (mResultCode == ERR.JALREFEN_SUCCESS)
                    {
                        if (i_bEndByte == ACK)
                        {
                            mDataString = "";
                        }
                        else
                        {
                            mDataString = new string(Encoding.ASCII.GetChars(bBuf));

                            mDataByte = bBuf;
                        }
                    }
                }
            }
            else
            {
                // Nothing is written when the port is closed.
                mResultCode = ERR.JALREFEN_ERR_PORT_NOT_OPEN;
            }
        }

        /// <summary>
        /// Waits with end byte 0, so the reply counts as complete at the first poll where more than
        /// five bytes have arrived. Bytes that arrive after that poll are not read here.
        /// </summary>
        public void GetFirmwareVersion_A()
        {
            byte[] bRcdData;
            bRcdData = new byte[4];
            bRcdData[0] = (byte)EOT;
            bRcdData[1] = (byte)SOH;
            bRcdData[2] = 0x56;
            bRcdData[3] = (byte)ETB;
            ExecuteLDCommand(ref bRcdData, true, 0);
        }

        /// <summary>
        /// Encodes with Encoding.Default, drops every zero byte and sends the rest without waiting
        /// for a reply. For "AB" two bytes are sent. For an empty string, or one that encodes only
        /// to zero bytes, nothing is written and ResultCode keeps its previous value.
        /// </summary>
        public void SendText_A(string i_sText)
        {
            byte[] bRcdData = default;
            byte[] bTextSource;
            int iRcdCount;

            bTextSource = Encoding.Default.GetBytes(i_sText);

            iRcdCount = 0;

            for (int iLoopIndex = 0; iLoopIndex <= bTextSource.GetUpperBound(0); iLoopIndex += 1)
            {
                if (bTextSource[iLoopIndex] > 0)
                {
                    // The buffer grows by one slot for each kept byte and keeps what it already
                    // holds.
                    bRcdData = (byte[])Utils.CopyArray(bRcdData, new byte[iRcdCount + 1]);

                    bRcdData[iRcdCount] = bTextSource[iLoopIndex];
                    iRcdCount += 1;
                }
            }

            if (iRcdCount > 0)
                ExecuteLDCommand(ref bRcdData, false, 0);
        }

        /// <summary>
        /// Sends the caller's array as it is and does not wait for a reply.
        /// </summary>
        public void SendBinary_A(byte[] i_bData)
        {
            ExecuteLDCommand(ref i_bData, false, 0);
        }

        /// <summary>
        /// The table number is sent as one byte offset by 0x30, so 0 to 9 each become a single
        /// ASCII digit (3 becomes 0x33). Convert.ToByte throws OverflowException when the sum falls
        /// outside 0 to 255. Waits for ACK.
        /// </summary>
        public void SetInternationalCodeTable_A(int i_iCodeTable)
        {
            byte[] bRcdData;
            bRcdData = new byte[5];
            bRcdData[0] = (byte)EOT;
            bRcdData[1] = (byte)SOH;

            bRcdData[2] = 0x49;
            bRcdData[3] = Convert.ToByte(i_iCodeTable + (byte)0x30);
            bRcdData[4] = (byte)ETB;
            ExecuteLDCommand(ref bRcdData, true, (byte)ACK);
        }

        /// <summary>
        /// Same framing and 0x30 offset as SetInternationalCodeTable_A, with the layer number as
        /// the argument.
        /// </summary>
        public void SaveCurrentViewMessageToLayer_A(int i_iLayer)
        {
            byte[] bRcdData;
            bRcdData = new byte[5];
            bRcdData[0] = (byte)EOT;
            bRcdData[1] = (byte)SOH;

            bRcdData[2] = 0x53;
            bRcdData[3] = Convert.ToByte(i_iLayer + (byte)0x30);
            bRcdData[4] = (byte)ETB;
            ExecuteLDCommand(ref bRcdData, true, (byte)ACK);
        }

        /// <summary>
        /// Waits for an ETB-terminated reply, then keeps only the bytes between the first and the
        /// last. That inner part replaces both mDataByte and Data.
        /// </summary>
        public void GetText_A()
        {
            byte[] bRcdData;
            int iRcdCountWK;
            byte[] bWkData;
            bRcdData = new byte[4];
            bRcdData[0] = (byte)EOT;
            bRcdData[1] = (byte)SOH;
            bRcdData[2] = 0x54;
            bRcdData[3] = (byte)ETB;
            ExecuteLDCommand(ref bRcdData, true, (byte)ETB);
            if (mResultCode == ERR.JALREFEN_SUCCESS)
            {
                // Reply length minus the two framing bytes; for a 10-byte reply this gives 8 text
                // bytes.
                iRcdCountWK = mDataByte.GetUpperBound(0) + 1 - 2;
                bWkData = new byte[iRcdCountWK];
                Array.Copy(mDataByte, 1, bWkData, 0, iRcdCountWK);
                mDataByte = new byte[iRcdCountWK];
                Array.Copy(bWkData, mDataByte, iRcdCountWK);
                mDataString = new string(Encoding.ASCII.GetChars(mDataByte));
            }
        }

        /// <summary>
        /// Each bound gets the 0x30 offset and takes one byte, the start bound first; the display
        /// must answer ACK.
        /// </summary>
        public void ClearDisplay_A(int i_iFrom, int i_iTo)
        {
            byte[] bRcdData;
            bRcdData = new byte[6];
            bRcdData[0] = (byte)EOT;
            bRcdData[1] = (byte)SOH;
            bRcdData[2] = 0x43;
            bRcdData[3] = Convert.ToByte(i_iFrom + (byte)0x30);
            bRcdData[4] = Convert.ToByte(i_iTo + (byte)0x30);
            bRcdData[5] = (byte)ETB;
            ExecuteLDCommand(ref bRcdData, true, (byte)ACK);
        }

        /// <summary>
        /// The position gets the same 0x30 offset, so values above 207 overflow Convert.ToByte.
        /// </summary>
        public void SetCursorPosition_A(int i_iPosition)
        {
            byte[] bRcdData;
            bRcdData = new byte[5];
            bRcdData[0] = (byte)EOT;
            bRcdData[1] = (byte)SOH;
            bRcdData[2] = 0x50;
            bRcdData[3] = Convert.ToByte(i_iPosition + (byte)0x30);
            bRcdData[4] = (byte)ETB;
            ExecuteLDCommand(ref bRcdData, true, (byte)ACK);
        }

        /// <summary>
        /// Layer and mode each become one offset byte, with the layer first.
        /// </summary>
        public void DisplaySavedLayer_A(int i_iLayer, int i_iMode)
        {
            byte[] bRcdData;
            bRcdData = new byte[6];
            bRcdData[0] = (byte)EOT;
            bRcdData[1] = (byte)SOH;
            bRcdData[2] = 0x44;
            bRcdData[3] = Convert.ToByte(i_iLayer + (byte)0x30);
            bRcdData[4] = Convert.ToByte(i_iMode + (byte)0x30);
            bRcdData[5] = (byte)ETB;
            ExecuteLDCommand(ref bRcdData, true, (byte)ACK);
        }

        /// <summary>
        /// Unlike the other _A arguments, the code page is sent raw without the 0x30 offset and
        /// must fit in 0 to 255.
        /// </summary>
        public void SetCodePage_A(int i_iCodePage)
        {
            byte[] bRcdData;
            bRcdData = new byte[5];
            bRcdData[0] = (byte)EOT;
            bRcdData[1] = (byte)SOH;

            bRcdData[2] = 0x74;
            bRcdData[3] = Convert.ToByte(i_iCodePage);
            bRcdData[4] = (byte)ETB;
            ExecuteLDCommand(ref bRcdData, true, (byte)ACK);
        }

        /// <summary>
        /// Sends the same US-prefixed sequence as BlinkDisplay_B, with no EOT/SOH framing and no
        /// wait.
        /// </summary>
        public void BlinkDisplay_A(int i_iBlinkRate)
        {
            byte[] bRcdData;
            bRcdData = new byte[3];
            bRcdData[0] = (byte)US;
            bRcdData[1] = 0x45;
            bRcdData[2] = Convert.ToByte(i_iBlinkRate);
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        /// <summary>
        /// Packs a character pattern into five data bytes following ESC, the command byte and the
        /// code. Each pattern byte contributes its low five bits, bit 4 first, as one 0 or 1 in a
        /// 40-slot work array. Up to eight pattern bytes fit, and missing ones leave their slots
        /// zero. The slots are then packed eight at a time into bytes 3 to 7, with the first slot
        /// as the lowest bit.
        /// </summary>
        public void DownloadCharacter_A(int i_iCode, ref byte[] i_bPattern)
        {
            byte[] bRcdData;
            byte[] bWkData;
            byte bWorkByte;
            int iGaiji;
            int iBlock;
            int iOffset;
            int iSet;
            int iCmpVal;
            bRcdData = new byte[2];
            bRcdData[0] = (byte)ESC;
            bRcdData[1] = 0x55;
            // Grows the two-byte header to the full eight-byte command, keeping ESC and the
            // command byte.
            bRcdData = (byte[])Utils.CopyArray(bRcdData, new byte[8]);
            bWkData = new byte[40];
            bRcdData[2] = Convert.ToByte(i_iCode);
            iOffset = 0;

            for (int iLoopIndex = 0; iLoopIndex <= i_bPattern.GetUpperBound(0); iLoopIndex += 1)
            {
                iBlock = 0;
                do
                {
                    // The mask 2^(4 - iBlock) walks bits 4 down to 0, so a pattern byte 0x11 gives
                    // slots 1, 0, 0, 0, 1. Bits 5 to 7 are never read.
                    iCmpVal = i_bPattern[iLoopIndex] & Convert.ToByte(Math.Pow(2d, 4 - iBlock));
                    if (iCmpVal > 0)
                        bWkData[iOffset] = 1;
                    else
                        bWkData[iOffset] = 0;

                    iOffset += 1;
                    iBlock += 1;
                }
                while (iBlock <= 4);
            }

            iGaiji = 0;

            for (int iLoopIndex = 0; iLoopIndex <= bWkData.GetUpperBound(0); iLoopIndex += 8)
            {
                bWorkByte = 0;
                for (iSet = iLoopIndex; iSet <= iLoopIndex + 7; iSet += 1)
                    bWorkByte += Convert.ToByte(Math.Pow(2d, iSet - iLoopIndex) * bWkData[iSet]);

                bRcdData[iGaiji + 3] = bWorkByte;
                iGaiji += 1;
            }

            ExecuteLDCommand(ref bRcdData, true, (byte)ACK);
        }

        /// <summary>
        /// Sends ESC, its command byte and the code without EOT/SOH framing, then waits for ACK.
        /// </summary>
        public void ClearDownloadCharacter_A(int i_iCode)
        {
            byte[] bRcdData;
            bRcdData = new byte[3];
            bRcdData[0] = (byte)ESC;
            bRcdData[1] = 0x3F;
            bRcdData[2] = Convert.ToByte(i_iCode);
            ExecuteLDCommand(ref bRcdData, true, (byte)ACK);
        }

        public void SetDisplayMode_B(int i_iDisplayMode)
        {
            byte[] bRcdData;
            bRcdData = new byte[2];
            bRcdData[0] = (byte)US;
            bRcdData[1] = Convert.ToByte(i_iDisplayMode);
            // No reply is read because i_blnWaitReply is false, so the ACK end byte has no effect.
            ExecuteLDCommand(ref bRcdData, false, (byte)ACK);
        }

        /// <summary>
        /// Encoding.ASCII turns characters outside ASCII into '?'. Unlike SendText_A, zero bytes
        /// are kept, and an empty string still runs the write and resets ResultCode to success.
        /// </summary>
        public void SendText_B(string i_sText)
        {
            byte[] bRcdData;

            bRcdData = Encoding.ASCII.GetBytes(i_sText);
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void Initialize_B()
        {
            byte[] bRcdData;

            bRcdData = new byte[2];
            bRcdData[0] = (byte)ESC;
            bRcdData[1] = 0x40;

            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void SetInternationalCharacterSet_B(int i_iCharacterSet)
        {
            byte[] bRcdData;

            bRcdData = new byte[3];
            bRcdData[0] = (byte)ESC;
            bRcdData[1] = 0x52;

            bRcdData[2] = Convert.ToByte(i_iCharacterSet);

            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void CharacterCodeTable_B(int i_iCharacterCodeTable)
        {
            byte[] bRcdData;
            
            bRcdData = new byte[3];
            bRcdData[0] = (byte)ESC;

            bRcdData[1] = 0x74;

            bRcdData[2] = Convert.ToByte(i_iCharacterCodeTable);
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void BlinkDisplay_B(int i_iBlinkRate)
        {
            byte[] bRcdData;
            
            bRcdData = new byte[3];
            bRcdData[0] = (byte)US;

            bRcdData[1] = 0x45;

            bRcdData[2] = Convert.ToByte(i_iBlinkRate);
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void ReverseCharacter_B(int i_iReverseCharacter)
        {
            byte[] bRcdData;

            bRcdData = new byte[3];
            bRcdData[0] = (byte)US;

            bRcdData[1] = 0x72;

            bRcdData[2] = Convert.ToByte(i_iReverseCharacter);
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void DisplayCursor_B(int i_iDisplayCursor)
        {
            byte[] bRcdData;
            
            bRcdData = new byte[3];
            bRcdData[0] = (byte)US;

            bRcdData[1] = 0x43;

            bRcdData[2] = Convert.ToByte(i_iDisplayCursor);
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void SelfTest_B()
        {
            byte[] bRcdData;
            
            bRcdData = new byte[2];
            bRcdData[0] = (byte)US;
            bRcdData[1] = 0x40;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        /// <summary>
        /// Single-byte commands like this one carry no prefix and get no reply.
        /// </summary>
        public void ClearScreen_B()
        {
            byte[] bRcdData;
            bRcdData = new byte[1];
            bRcdData[0] = 0xC;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void ClearCursorLine_B()
        {
            byte[] bRcdData;
            bRcdData = new byte[1];
            bRcdData[0] = 24;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        /// <summary>
        /// Moving up needs the US prefix before byte 10, while MoveCursorDown_B sends byte 10 on
        /// its own.
        /// </summary>
        public void MoveCursorUp_B()
        {
            byte[] bRcdData;
            
            bRcdData = new byte[2];
            bRcdData[0] = (byte)US;
            bRcdData[1] = 10;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void MoveCursorDown_B()
        {
            byte[] bRcdData;
            bRcdData = new byte[1];
            bRcdData[0] = 10;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void MoveCursorLeft_B()
        {
            byte[] bRcdData;
            bRcdData = new byte[1];
            bRcdData[0] = 8;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void MoveCursorRight_B()
        {
            byte[] bRcdData;
            bRcdData = new byte[1];
            bRcdData[0] = 9;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void MoveCursorHome_B()
        {
            byte[] bRcdData;
            bRcdData = new byte[1];
            bRcdData[0] = 11;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void MoveCursorToLeftSide_B()
        {
            byte[] bRcdData;
            bRcdData = new byte[1];
            bRcdData[0] = 13;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void MoveCursorToButtonSide_B()
        {
            byte[] bRcdData;
            
            bRcdData = new byte[2];
            bRcdData[0] = (byte)US;
            bRcdData[1] = 66;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        public void MoveCursorToRightSide_B()
        {
            byte[] bRcdData;

            bRcdData = new byte[2];
            bRcdData[0] = (byte)US;

            bRcdData[1] = 13;
            ExecuteLDCommand(ref bRcdData, false, 0);
        }

        /// <summary>
        /// The column is sent before the row, and each must fit in a byte.
        /// </summary>
        public void SetCursorPosition_B(int i_iRow, int i_iColumn)
        {
            byte[] bRcdData;
            
            bRcdData = new byte[4];
            bRcdData[0] = (byte)US;
            
            bRcdData[1] = 0x24;
            
            bRcdData[2] = Convert.ToByte(i_iColumn);
            bRcdData[3] = Convert.ToByte(i_iRow);
            ExecuteLDCommand(ref bRcdData, false, 0);
        }
    }
}
