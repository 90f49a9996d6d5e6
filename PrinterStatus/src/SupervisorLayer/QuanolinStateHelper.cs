using System;
using System.Text;

namespace SupervisorLayer
{
    /// <summary>
    /// Error type of helper
    /// </summary>
    public enum IPrinterStatusHelperError
    {
        /// <summary>
        /// Returned for a null reference and for a zero-length array alike.
        /// </summary>
        NullData,          // data is empty or null
        DecodingError,     // data is not well formed
        EmptyStatus,       // no status received
        MemoryError,       // problem with memory allocation
        NoError            // decoding successful
    }

    /// <summary>
    /// Helper for Quanolin Status decoding
    /// </summary>
    interface IPrinterStatusHelper
    {
        /// <summary>
        /// Decoding from array of byte
        /// </summary>
        /// <param name="answer">Data to decode</param>
        /// <returns>IPrinterStatusHelperError</returns>
        IPrinterStatusHelperError Update(byte[] answer);

        /// <summary>
        /// Getting the String answer
        /// </summary>
        /// <returns>The Status string</returns>
        string GetPrinterAnswer();

        /// <summary>
        /// Is Any application claiming the printer
        /// </summary>
        /// <returns>Is a printer busy with a commercial application</returns>
        bool IsPrinterClaimed();

        /// <summary>
        /// Is the Printer busy : read from I/O operation
        /// </summary>
        /// <returns>Is a printer busy with any I/O on a card</returns>
        bool IsPrinterBusy();

        /// <summary>
        /// Is a chip station connected to the printer
        /// </summary>
        /// <returns>Is a chip station connected to the printer</returns>
        bool IsChipStationAvailable();

        /// <summary>
        /// Is the printer ready for card
        /// </summary>
        /// <returns>Is the printer ready for card</returns>
        bool IsCardAvailable();

        /// <summary>
        /// Is the cover opened
        /// </summary>
        /// <returns>Is the cover opened</returns>
        bool IsCoverOpened();

        /// <summary>
        /// Is a ribbon print film/ribbon detected
        /// </summary>
        /// <returns>Is a Ribbon detected</returns>
        bool IsRibbonDetected();

        /// <summary>
        /// Is printer in a correct print film/ribbon position
        /// </summary>
        /// <returns>Is the printer in a correct ribbon posiion</returns>
        bool IsRibbonWellDefined();

        /// <summary>
        /// Is a error occurs due to end of print film/ribbon
        /// </summary>
        /// <returns>Is a is a ribbon end error</returns>
        bool IsEndOfRibbon();

        /// <summary>
        /// Is a Error due to print head
        /// </summary>
        /// <returns>Is a print head error</returns>
        bool IsErrorPrintHead();

        /// <summary>
        /// Is a Error due to cover opened
        /// </summary>
        /// <returns>Is the cover opened</returns>
        bool IsErrorCover();

        /// <summary>
        /// Is a Error due to ribbon problem
        /// </summary>
        /// <returns>Is a print film/ribbon problem </returns>
        bool IsErrorRibbon();

        /// <summary>
        /// Is a Error due media feeding problem
        /// </summary>
        /// <returns>Is a printer film feeding  problem</returns>
        bool IsErrorFeeder();

        /// <summary>
        /// Is a Error due to mechanical problem : should call manufacturer
        /// </summary>
        /// <returns>Is a printer mechanical problem </returns>
        bool IsErrorMechanical();

        /// <summary>
        /// Is a card in the printer
        /// </summary>
        bool IsCardInPrinter();

        /// <summary>
        /// Status to string
        /// </summary>
        /// <returns>The current status</returns>
        string Info();
    }

    /// <summary>
    /// Class to decode Quanolin status
    /// </summary>
    class QuanolinPrinterStatusHelper : IPrinterStatusHelper
    {
        // Status has 16 byte length in Quanolin spec.
        const int StatusSize = 16;

        // The readable answer
        string _printerAnswer;

        // The status bytes
        byte[] _statusBits;

        /// <summary>
        /// Constructor
        /// </summary>
        public QuanolinPrinterStatusHelper()
        {
            // The status bytes start as all zero and keep their last value until a later Update
            // copies new ones. Every Is method reads them, even when no Update has succeeded.
            _statusBits = new byte[StatusSize];
            _printerAnswer = "";
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~QuanolinPrinterStatusHelper()
        {
            _statusBits = null;
        }

        /// <summary>
        /// Decoding from array of byte
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public IPrinterStatusHelperError Update(byte[] answer)
        {
            // Layout expected: ASCII text ended by a zero byte, three more bytes, a length byte
            // equal to StatusSize, then the StatusSize status bytes.
            if (answer == null || answer.Length == 0)
            {
                return IPrinterStatusHelperError.NullData;
            }

            // extract answer
            int lastPos = 0;
            // This leaves lastPos on the zero terminator, or on answer.Length if there is none.
            _printerAnswer = GetPrinterAnswerEx(answer, ref lastPos);

            // Skips the terminator and the two bytes after it to reach the length byte. For a
            // 5-character text the terminator is at 5 and the length byte at 8.
            lastPos += 3;

            // extract rawdata
            if (lastPos >= answer.Length)
            {
                return IPrinterStatusHelperError.EmptyStatus;
            }

            // The length byte must be exactly 16, and 16 bytes must follow it. In the 5-character
            // example the status occupies 9..24, so answer.Length must be at least 25. Extra
            // trailing bytes are ignored.
            if (answer[lastPos] != StatusSize || lastPos + StatusSize >= answer.Length)
            {
                return IPrinterStatusHelperError.DecodingError;
            }
            // Moves past the length byte to the first status byte.
            lastPos++;

            try
            {
                // The bounds were checked above, so this copy fits. On any early return
                // _statusBits is left unchanged.
                Buffer.BlockCopy(answer, lastPos, _statusBits, 0, StatusSize);
            }
            catch (Exception)
            {
                return IPrinterStatusHelperError.MemoryError;
            }

            return IPrinterStatusHelperError.NoError;
        }

        /// <summary>
        /// Getting the String answer
        /// </summary>
        /// <returns></returns>
        public static string GetPrinterAnswer(byte[] answer)
        {
            int position = 0;
            return GetPrinterAnswerEx(answer, ref position);
        }

        /// <summary>
        /// Getting the String answer
        /// </summary>
        /// <returns></returns>
        public string GetPrinterAnswer()
        {
            return _printerAnswer;
        }

        /// <summary>
        /// Is Any application claiming the printer
        /// </summary>
        /// <returns>Application claiming the printer ?</returns>
        public bool IsPrinterClaimed()
        {
            // Each Is method tests one or more bits of one status byte. Index and mask are
            // positions in the 16-byte block, not in the whole answer.
            return ((_statusBits[4] & 0x80) == 0) ? false : true;
        }

        /// <summary>
        /// Is the Printer busy : read from I/O operation
        /// </summary>
        /// <returns>Is a printer busy with I/O operation ?</returns>
        public bool IsPrinterBusy()
        {
            return ((_statusBits[7] & 0x01) == 0) ? false : true;
        }

        /// <summary>
        /// Is a chip station connected to the printer
        /// </summary>
        /// <returns>Is a chip station connected to the printer ?</returns>
        public bool IsChipStationAvailable()
        {
            return ((_statusBits[1] & 0x08) == 0) ? false : true;
        }

        /// <summary>
        /// Is the printer ready for card
        /// </summary>
        /// <returns>Is the printer ready for card ?</returns>
        public bool IsCardAvailable()
        {
            // Inverted sense: a clear bit means a card is available.
            return ((_statusBits[8] & 0x01) == 0) ? true : false;
        }

        /// <summary>
        /// Is the cover opened
        /// </summary>
        /// <returns>Is the cover opened ?</returns>
        public bool IsCoverOpened()
        {
            // True if either bit is set. Byte 12 bit 0x02 is the same bit IsErrorCover reads, so
            // an open-cover error always shows the cover as opened.
            return ((_statusBits[9] & 0x02) == 0 && (_statusBits[12] & 0x02) == 0) ? false : true;
        }

        /// <summary>
        /// Is a ribbon print film/ribbon detected
        /// </summary>
        /// <returns>Is a Ribbon detected ?</returns>
        public bool IsRibbonDetected()
        {
            // Inverted sense: a clear bit means a ribbon is detected.
            return ((_statusBits[9] & 0x01) == 0) ? true : false;
        }

        /// <summary>
        /// Is printer in a correct print film/ribbon position
        /// </summary>
        /// <returns>Is the printer in a correct ribbon posiion ?</returns>
        public bool IsRibbonWellDefined()
        {
            // True only when both bits are clear. Either bit set means the position is not
            // correct.
            return ((_statusBits[5] & 0x10) == 0 && (_statusBits[6] & 0x04) == 0) ? true : false;
        }

        /// <summary>
        /// Is a error occurs due to end of print film/ribbon
        /// </summary>
        /// <returns>Is a is a ribbon end error ?</returns>
        public bool IsEndOfRibbon()
        {
            return ((_statusBits[9] & 0x08) == 0) ? false : true;
        }

        /// <summary>
        /// Is a Error due to print head
        /// </summary>
        /// <returns>Is a print head error ?</returns>
        public bool IsErrorPrintHead()
        {
            return ((_statusBits[12] & 0x20) == 0) ? false : true;
        }

        /// <summary>
        /// Is a Error due to cover opened
        /// </summary>
        /// <returns>Is the cover opened ?</returns>
        public bool IsErrorCover()
        {
            return ((_statusBits[12] & 0x02) == 0) ? false : true;
        }

        /// <summary>
        /// Is a Error due to ribbon problem
        /// </summary>
        /// <returns>Is a print film/ribbon problem ?</returns>
        public bool IsErrorRibbon()
        {
            return ((_statusBits[12] & 0x04) == 0) ? false : true;
        }

        /// <summary>
        /// Is a Error due media feeding problem
        /// </summary>
        /// <returns>Is a printer film feeding  problem ?</returns>
        public bool IsErrorFeeder()
        {
            return ((_statusBits[12] & 0x08) == 0) ? false : true;
        }

        /// <summary>
        /// Is a Error due to mechanical problem : should call manufacturer
        /// </summary>
        /// <returns>Is a printer mechanical problem ?</returns>
        public bool IsErrorMechanical()
        {
            return ((_statusBits[12] & 0x01) == 0) ? false : true;
        }

        /// <summary>
        /// Is a card in the printer
        /// </summary>
        /// <returns>Is a card in the printer ?</returns>
        public bool IsCardInPrinter()
        {
            // True if any of the bits 0x02, 0x04, 0x08 or 0x10 of byte 4 is set. Bit 0x01 is not
            // considered.
            return ((_statusBits[4] & 0x08) == 0 && (_statusBits[4] & 0x10) == 0
                && (_statusBits[4] & 0x04) == 0 && (_statusBits[4] & 0x02) == 0) ? false : true;
        }

        /// <summary>
        /// Status to string
        /// </summary>
        /// <returns>The status</returns>
        public string Info()
        {
            // Lines are joined with CRLF, and the last line also ends with one. The order matches
            // the interface, except that IsCardInPrinter is listed fourth.
            return "IsPrinterClaimed: " + IsPrinterClaimed().ToString() + "\r\n" +
                   "IsPrinterBusy: " + IsPrinterBusy().ToString() + "\r\n" +
                   "IsChipStationAvailable: " + IsChipStationAvailable().ToString() + "\r\n" +
                   "IsCardInPrinter: " + IsCardInPrinter().ToString() + "\r\n" +
                   "IsCardAvailable: " + IsCardAvailable().ToString() + "\r\n" +
                   "IsCoverOpened: " + IsCoverOpened().ToString() + "\r\n" +
                   "IsRibbonDetected: " + IsRibbonDetected().ToString() + "\r\n" +
                   "IsRibbonWellDefined: " + IsRibbonWellDefined().ToString() + "\r\n" +
                   "IsEndOfRibbon: " + IsEndOfRibbon().ToString() + "\r\n" +
                   "IsErrorPrintHead: " + IsErrorPrintHead().ToString() + "\r\n" +
                   "IsErrorCover: " + IsErrorCover().ToString() + "\r\n" +
                   "IsErrorFeeder: " + IsErrorFeeder().ToString() + "\r\n" +
                   "IsErrorRibbon: " + IsErrorRibbon().ToString() + "\r\n" +
                   "IsErrorMechanical: " + IsErrorMechanical().ToString() + "\r\n";
        }
        #region private member

        /// <summary>
        /// Extract printer answer
        /// </summary>
        /// <param name="answer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private static string GetPrinterAnswerEx(byte[] answer, ref int position)
        {
            // Advances position up to the first zero byte. With no zero byte it stops at
            // answer.Length and the whole array is taken as text.
            while (position < answer.Length && answer[position] != 0)
            {
                position++;
            }

            string ans;
            try
            {
                // Takes bytes 0..position-1. This is correct only when the caller started position
                // at 0, as both callers do.
                var tmp = new byte[position];
                Buffer.BlockCopy(answer, 0, tmp, 0, position);
                var encoding = new System.Text.ASCIIEncoding();
                // ASCIIEncoding maps every byte above 127 to '?'. A null answer throws in the loop
                // above, not here, so the catch does not cover it.
                ans = encoding.GetString(tmp);
            }
            catch (Exception)
            {
                ans = "";
            }

            return ans;
        }
        #endregion
    }
}
