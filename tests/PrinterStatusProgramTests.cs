/*
 * Starts PrinterStatus.exe as a child mono process in the test output folder and checks the report
 * it prints. The answer the program gets is the content of the file named by IOMEM_ANSWER. With
 * that variable absent, the program must report broken communication.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

public class PrinterStatusProgramTests
{
    // Runs PrinterStatus.exe under mono beside the iomem stand-in, with IOMEM_ANSWER set to answerFile.
    static string Run(string answerFile)
    {
        var start = new ProcessStartInfo("mono", "PrinterStatus.exe")
        {
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        // Removed first so that a value inherited from the runner's environment cannot reach the
        // no-answer case.
        start.EnvironmentVariables.Remove("IOMEM_ANSWER");
        if (answerFile != null)
            start.EnvironmentVariables["IOMEM_ANSWER"] = answerFile;
        using (Process process = Process.Start(start))
        {
            // Closing standard input at once means a read from it ends immediately instead of
            // waiting.
            process.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full output pipe cannot stall the
            // child while the test waits.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    [Fact]
    public void StatusIsReadAndDecoded()
    {
        // "READY", its zero byte, two bytes, the length byte 16, then the 16 status bytes.
        var answer = new byte[25];
        Encoding.ASCII.GetBytes("READY").CopyTo(answer, 0);
        answer[8] = 16;
        // The layout is five letters, the zero byte at 5, two bytes at 6 and 7, and the length at
        // 8, so status bytes start at index 9. These lines set status bytes 9 and 12, and the
        // array length is 9 + 16 = 25.
        answer[9 + 9] = 0x01;
        answer[9 + 12] = 0x02;
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, answer);

        string output = Run(file);

        Assert.Contains("IsErrorCover: True", output);
        Assert.Contains("IsCoverOpened: True", output);
        Assert.Contains("IsRibbonDetected: False", output);
        File.Delete(file);
    }

    [Fact]
    public void NoAnswerMeansBrokenCommunication()
    {
        Assert.StartsWith("Error: communication with printer broken", Run(null));
    }
}
