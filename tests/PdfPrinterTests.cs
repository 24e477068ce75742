using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

public class PdfPrinterTests
{
    // The CUPS-PDF queue that .ci/run installs as the default printer, and where its jobs land.
    private const string Queue = "PDF";
    private static readonly string Output = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

    private static string Run(string program, string arguments)
    {
        var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // A non-zero exit gives null, so a file that pdfinfo can't read yet is simply tried again
        // on the next pass.
        return process.ExitCode == 0 ? output : null;
    }

    private static byte[] ThreePagePdf()
    {
        var file = Path.GetTempFileName();
        // The PostScript loop runs from 1 to 3, showing "Page " and the number and then calling
        // showpage, so the file has three pages.
        Run("gs", $"-q -sDEVICE=pdfwrite -o {file} -c \"/Helvetica findfont 48 scalefont setfont 1 1 3 {{ 100 400 moveto (Page ) show 3 string cvs show showpage }} for\"");
        return File.ReadAllBytes(file);
    }

    // The page count of the first finished PDF that the queue writes after the given ones.
    private static string NextOutputPages(string[] before)
    {
        // Makes up to 60 passes half a second apart, about 30 seconds, and sleeps after each pass.
        for (var i = 0; i < 60; i++, Thread.Sleep(500))
            foreach (var file in Directory.Exists(Output) ? Directory.GetFiles(Output).Except(before) : new string[0])
            {
                var info = Run("pdfinfo", $"\"{file}\"");
                if (info != null)
                    return info.Split('\n').First(line => line.StartsWith("Pages:")).Substring(6).Trim();
            }
        return null;
    }

    [Fact]
    public void Prints_every_page_to_the_default_printer_and_to_a_printer_named_in_other_case()
    {
        // null asks for the default printer, and "pdf" differs from the queue only in case; both
        // must resolve to the queue name PDF.
        foreach (var name in new[] { null, Queue.ToLower() })
        {
            // Files already in the folder are excluded, so only this job's output is counted.
            var before = Directory.Exists(Output) ? Directory.GetFiles(Output) : new string[0];
            var result = new PdfPrinter().PrintPdfFromBytes(ThreePagePdf(), name, "7");
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(Queue, result.PrinterName);
            Assert.Equal(3, result.PagesPrinted);
            Assert.Equal("3", NextOutputPages(before));
        }
    }

    [Fact]
    public void A_printer_that_is_not_installed_is_refused()
    {
        var result = new PdfPrinter().PrintPdfFromBytes(ThreePagePdf(), "NoSuchPrinter");
        Assert.False(result.Success);
        Assert.Equal("Printer not found or not specified", result.ErrorMessage);
    }

    [Fact]
    public void Reports_the_job_id_to_the_hub_when_it_starts_and_ends()
    {
        using (var hub = new HubStandIn())
        {
            PdfPrinter.connectionHub = new HubConnectionBuilder().WithUrl(ConfigurationManager.AppSettings["ConnectionUrl"]).Build();
            try
            {
                PdfPrinter.connectionHub.StartAsync().Wait();
                // A job printed with the default null name has no id and is not reported.
                Assert.True(new PdfPrinter().PrintPdfFromBytes(ThreePagePdf()).Success);
                Assert.True(new PdfPrinter().PrintPdfFromBytes(ThreePagePdf(), null, "42").Success);
                // The hub receives the id negated first and then as given, matching the start and
                // end reports named in the test.
                Assert.Equal("GetPrintResultInfo -42", hub.WaitFor(20, "GetPrintResultInfo "));
                Assert.Equal("GetPrintResultInfo 42", hub.WaitFor(20, "GetPrintResultInfo "));
            }
            finally
            {
                PdfPrinter.connectionHub.DisposeAsync().AsTask().Wait();
                // Reset so that later tests, which run one at a time, find no hub on the static
                // field.
                PdfPrinter.connectionHub = null;
            }
        }
    }
}
