namespace SelriVan.Comm
{
    // http://www.asciitable.com/
    public enum ControlCodes : byte
    {
        /// <summary>
        /// This enum is separate from AstmImplementation.ControlCodes. The two match only by byte
        /// value.
        /// </summary>
        NUL = 0x00, // Null
        SOH = 0x01, // Start of Header
        STX = 0x02, // Start of Text.
        ETX = 0x03, // End of Text
        EOT = 0x04, // End of TRansmission
        ENQ = 0x05, // Enquiry
        ACK = 0x06, // Acknowledge
        BEL = 0x07, // Bell
        HT  = 0x09, // Horizontal Tab
        LF  = 0x0A, // Line Feed
        VT  = 0x0B, // Vertical Tab
        CR  = 0x0D, // Carriage Return
        DLE = 0x10, // Data Link Escape
        DC1 = 0x11, // Device Control 1 XON
        DC2 = 0x12, // Device Control 2
        DC3 = 0x13, // Device Control 3 XOFF
        DC4 = 0x14, // Device Control 4
        NAK = 0x15, // Negative Acknowledge
        ETB = 0x17, // End Transmission Block
        FS  = 0x1C, // File Separator
        GS  = 0x1D, // Group Separator
        RS  = 0x1E  // Record Separator
    }
}
