/*
 * Runs the console program under Mono, with TMPDIR pointed at a fresh folder for each test, and
 * feeds it Intel HEX firmware files. Each test then checks the message the program prints and the
 * files it writes into numbered fNNN folders. The constructor creates the folder and Dispose
 * deletes it with its contents, so folder numbering starts from f000 in every test. WriteHex
 * builds input files from the record constants, and Run starts the program on them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// Starts the built ConsoleApplication1.exe under Mono as a user would, with TMPDIR at a folder of
/// the test's own and standard input closed, and reads what it prints and writes.
/// </summary>
public class ProgramTests : IDisposable
{
    /// <summary>
    /// Intel HEX records. This one is a type-04 extended linear address that sets the upper address
    /// half to 0x0800. The next three are data records holding bytes 0x00 to 0x27 at offsets 0x00,
    /// 0x10 and 0x20. Then come a type-05 start address and the end-of-file record.
    /// </summary>
    private const string LINEAR_0800 = ":020000040800F2";
    private const string DATA_00_0F = ":10000000000102030405060708090A0B0C0D0E0F78";
    private const string DATA_10_1F = ":10001000101112131415161718191A1B1C1D1E1F68";
    private const string DATA_20_27 = ":080020002021222324252627BC";
    private const string ST_LINEAR = ":0400000508000000EF";
    private const string END_RECORD = ":00000001FF";

    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own random folder.
    /// </summary>
    private readonly string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public ProgramTests()
    {
        Directory.CreateDirectory(temp);
    }

    public void Dispose()
    {
        Directory.Delete(temp, true);
    }

    private string Run(params string[] args)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConsoleApplication1.exe");
        // Only the exe path is quoted; the arguments are joined with single spaces as given.
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args));
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.EnvironmentVariables["TMPDIR"] = temp;
        // Lets the program's backslash paths resolve under Mono.
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process process = Process.Start(info))
        {
            // Closing input makes any console read in the program see end of input instead of
            // waiting.
            process.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full pipe cannot stall the child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    private string WriteHex(params string[] lines)
    {
        string path = Path.Combine(temp, "firm.hex");
        // Lines use CRLF, including a trailing one after the last record.
        File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
        return path;
    }

    private string Folder(string name)
    {
        return Path.Combine(temp, "Zalnodor.KPT-100", name);
    }

    private static byte[] Ascii(string text)
    {
        return Encoding.ASCII.GetBytes(text);
    }

    private static byte[] Bytes(int first, int count)
    {
        return Enumerable.Range(first, count).Select(i => (byte)i).ToArray();
    }

    [Fact]
    public void NoArgumentIsRefused()
    {
        Assert.Equal("Can't open this program file.", Run());
    }

    [Fact]
    public void MissingFirmwareFileIsRefused()
    {
        Assert.Equal("FileName is Wrong.", Run(Path.Combine(temp, "missing.hex")));
    }

    [Fact]
    public void AllFortySevenFoldersTakenIsRefused()
    {
        // Creates f000 through f046, 47 folders, so no free number is left.
        for (int i = 0; i <= 46; i++)
        {
            Directory.CreateDirectory(Folder("f0" + i.ToString("00")));
        }

        Assert.Equal("Can't open the firmware file.", Run(WriteHex("!P1234", "%I5678", LINEAR_0800, DATA_00_0F, END_RECORD, "$END")));
        Assert.False(Directory.Exists(Folder("f047")));
    }

    [Fact]
    public void FirmwareIsConvertedIntoTheNextFreeFolder()
    {
        string hex = WriteHex("!P1234", "%I5678", LINEAR_0800, DATA_00_0F, DATA_10_1F, DATA_20_27, ST_LINEAR, END_RECORD, "$END");

        // The program prints the folder it chose, with backslashes and a trailing separator.
        Assert.Equal(Path.Combine(temp, "Zalnodor.KPT-100") + @"\f000\", Run(hex));

        // The 0x28 length is 16 + 16 + 8 data bytes, and $08000000 comes from the type-04 record.
        // The command lines come before the #bin block, and $END goes in the trailer.
        byte[] expected = Ascii("#command\r\n!P1234\r\n%I5678\r\n#end\r\n#bin $08000000 &00000028\r\n\r\n")
            .Concat(Bytes(0, 0x28))
            .Concat(Ascii("\r\n\r\n#end\r\n$END\r\n#end\r\n#EOF\r\n")).ToArray();
        Assert.Equal(expected, File.ReadAllBytes(Path.Combine(Folder("f000"), "binary_firmware.bin")));
        // The check file repeats the two header lines and then one line the program computes.
        Assert.Equal("!P1234\r\n%I5678\r\n@14A3\r\n", File.ReadAllText(Path.Combine(Folder("f000"), "FirmCheck.bin")));

        // The same bytes as one 32-byte record in lower-case hex.
        hex = WriteHex("!P1234", "%I5678", ":020000040800f2", ":20000000" + string.Concat(Bytes(0, 0x20).Select(x => x.ToString("x2"))) + "f0",
            DATA_20_27, ST_LINEAR, END_RECORD, "$END");
        // f000 is now taken, so the output goes to f001. Matching bytes show that lower-case hex
        // and a 32-byte record give the same output.
        Assert.Equal(Path.Combine(temp, "Zalnodor.KPT-100") + @"\f001\", Run(hex));
        Assert.Equal(expected, File.ReadAllBytes(Path.Combine(Folder("f001"), "binary_firmware.bin")));
    }

    [Fact]
    public void FileStartingWithARecordGetsAnEightDigitAddress()
    {
        // Without the header lines the file starts directly with the #bin block, so only that
        // prefix is compared.
        Run(WriteHex(LINEAR_0800, DATA_00_0F, DATA_10_1F, DATA_20_27, ST_LINEAR, END_RECORD));

        byte[] expected = Ascii("#bin $08000000 &00000028\r\n\r\n").Concat(Bytes(0, 0x28)).ToArray();
        Assert.Equal(expected, File.ReadAllBytes(Path.Combine(Folder("f000"), "binary_firmware.bin")).Take(expected.Length));
    }

    [Fact]
    public void EachBlockGetsItsOwnHeaderInOrder()
    {
        Run(WriteHex("!P1", "%I1", LINEAR_0800, DATA_00_0F, END_RECORD,
            "!P2", "%I2", ":020000040810E2", ":10000000404142434445464748494A4B4C4D4E4F78",
            ":020000020001FB", ":0800000050515253545556575C", END_RECORD, "$END"));

        string written = Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(Folder("f000"), "binary_firmware.bin")));
        // The second block's type-02 record adds segment 0x0001 × 16 = 0x10. Its bytes therefore
        // continue the 16 at 0x08100000, giving 0x18 in total.
        int first = written.IndexOf("#bin $08000000 &00000010\r\n\r\n");
        int second = written.IndexOf("#bin $08100000 &00000018\r\n\r\n");
        Assert.True(first >= 0 && second > first, written);
        // The header string is 28 characters long, so the data starts right after it.
        Assert.Equal(Encoding.ASCII.GetString(Bytes(0x40, 0x18)), written.Substring(second + 28, 0x18));
    }

    [Theory]
    [InlineData("Data length is Wrong.", DATA_00_0F, DATA_10_1F)]
    [InlineData("Address is Wrong or Break Buffer.", LINEAR_0800, DATA_00_0F, ":10001000GG1112131415161718191A1B1C1D1E1F68")]
    public void BadRecordsEndTheConversion(string message, params string[] records)
    {
        string[] lines = new[] { "!P1", "%I1" }.Concat(records).Concat(new[] { END_RECORD, "$END" }).ToArray();

        Assert.Equal(message, Run(WriteHex(lines)));
    }
}
