namespace SelriVan.Comm.AstmImplementation
{
    // http://www.asciitable.com/
    public enum ControlCodes : byte
    {
        NUL = 0x00, // Null
        SOH = 0x01, // Start of Header
        STX = 0x02, // Start of Text.
        ETX = 0x03, // End of Text
        EOT = 0x04, // End of TRansmission
        ENQ = 0x05, // Enquiry
        ACK = 0x06, // Acknowledge
        BEL = 0x07, // Bell - Horn
        LF  = 0x0A, // Line Feed
        CR = 0x0D, // Carriage Return
        DLE = 0x10, // Data Link Escape
        NAK = 0x15, // Negative Acknowledge
        ETB = 0x17, // End Transmission Block
        GS = 0x1D, // Group Separator
        RS = 0x1E  // Record Separator
    }
}
