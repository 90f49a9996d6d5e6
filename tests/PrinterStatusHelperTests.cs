/*
 * Feeds QuanolinPrinterStatusHelper.Update hand-built answers. A well-formed one gives NoError,
 * the leading text from GetPrinterAnswer and flag lines in Info. Null, empty, text-only and
 * length-mismatched answers each give their own error code.
 */
using System.Linq;
using System.Text;
using SupervisorLayer;
using Xunit;

public class PrinterStatusHelperTests
{
    // Text, its zero byte, two bytes, the length byte, then the status bytes.
    static byte[] Answer(string text, byte length, byte[] status)
    {
        return Encoding.ASCII.GetBytes(text).Concat(new byte[] { 0, 7, 7, length }).Concat(status).ToArray();
    }

    [Fact]
    public void WellFormedAnswerIsDecoded()
    {
        var status = new byte[16];
        status[4] = 0x80;
        status[12] = 0x22;
        var helper = new QuanolinPrinterStatusHelper();

        Assert.Equal(IPrinterStatusHelperError.NoError, helper.Update(Answer("READY", 16, status)));

        Assert.Equal("READY", helper.GetPrinterAnswer());
        string info = helper.Info();
        Assert.Contains("IsPrinterClaimed: True", info);
        Assert.Contains("IsErrorCover: True", info);
        Assert.Contains("IsErrorPrintHead: True", info);
        Assert.Contains("IsErrorFeeder: False", info);
    }

    [Fact]
    public void MalformedAnswersAreRejected()
    {
        var helper = new QuanolinPrinterStatusHelper();

        Assert.Equal(IPrinterStatusHelperError.NullData, helper.Update(null));
        Assert.Equal(IPrinterStatusHelperError.NullData, helper.Update(new byte[0]));
        // Text with no zero byte and nothing after it has no status part at all.
        Assert.Equal(IPrinterStatusHelperError.EmptyStatus, helper.Update(Encoding.ASCII.GetBytes("READY")));
        // A length byte of 15 over 16 status bytes, and below 16 over 15, both fail: the length
        // byte must equal the number of status bytes that follow.
        Assert.Equal(IPrinterStatusHelperError.DecodingError, helper.Update(Answer("READY", 15, new byte[16])));
        Assert.Equal(IPrinterStatusHelperError.DecodingError, helper.Update(Answer("READY", 16, new byte[15])));
    }
}
