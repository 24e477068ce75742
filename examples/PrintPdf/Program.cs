// Example: prints a PDF through PdfPrinter and shows the result.
// Usage: PrintPdf.exe file.pdf [printer, "" for the default] [job id] [hub URL]
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;

static class Program
{
    static async Task Main(string[] args)
    {
        if (args.Length > 3)
        {
            PdfPrinter.connectionHub = new HubConnectionBuilder().WithUrl(args[3]).Build();
            await PdfPrinter.connectionHub.StartAsync();
        }
        var result = new PdfPrinter().PrintPdfFromBytes(File.ReadAllBytes(args[0]),
            args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null);
        Console.WriteLine($"Success: {result.Success}, PrinterName: {result.PrinterName}, PagesPrinted: {result.PagesPrinted}, ErrorMessage: {result.ErrorMessage}");
        if (PdfPrinter.connectionHub != null)
            await PdfPrinter.connectionHub.DisposeAsync();
    }
}
