/*
 * Prints a PDF to a Windows printer by rasterizing each page with Ghostscript and drawing it
 * through System.Drawing printing, and reports job progress to a SignalR hub. PrintPdfFromBytes
 * wraps the bytes in a stream, and PrintPdfFromStream resolves the printer through
 * ValidatePrinter, then drives a PrintDocument whose PrintPage handler draws one page per call.
 * The BeginPrint and EndPrint handlers send the job id parsed from the document name to the shared
 * static hub connection: negated at start and on cancel or failure, positive on normal completion.
 * Failures inside the print path come back as a PdfPrintResult rather than as exceptions.
 */
using System;
using Ghostscript.NET.Rasterizer;
using Ghostscript.NET;
using Microsoft.AspNetCore.SignalR.Client;
using System.Drawing.Printing;

/// <summary>
/// Outcome of one print call: PrinterName and PagesPrinted are set only on success, and
/// ErrorMessage only on failure.
/// </summary>
public class PdfPrintResult
{
    public bool Success { get; set; }
    public string PrinterName { get; set; }
    public string ErrorMessage { get; set; }
    public int PagesPrinted { get; set; }
}

public class PdfPrinter
{
    /// <summary>
    /// Shared by every instance; while it is null, no progress is reported, but printing still
    /// proceeds.
    /// </summary>
    public static HubConnection connectionHub;

    // Print PDF from byte array directly
    public PdfPrintResult PrintPdfFromBytes(byte[] pdfData, string printerName = null, string docname = null)
    {
        // The stream lives until PrintPdfFromStream returns, and Print() runs the whole job
        // synchronously inside that call, so the rasterizer is done with it by then.
        using (var pdfStream = new System.IO.MemoryStream(pdfData))
        {
            return PrintPdfFromStream(pdfStream, printerName,docname);
        }
    }
    
    private PdfPrintResult PrintPdfFromStream(System.IO.Stream pdfStream, string printerName,string docname)
    {
        var result = new PdfPrintResult();
        
        try
        {
            
            // Replaces the caller's name with the installed printer's own spelling or with the
            // default printer, or with null if neither resolves.
            printerName = ValidatePrinter(printerName);
           
            
            if (printerName == null)
            {
                result.Success = false;
                result.ErrorMessage = "Printer not found or not specified";
                return result;
            }
            
            using (var rasterizer = new GhostscriptRasterizer())
            {
                // Uses the most recently installed GPL Ghostscript build found on the machine.
                var info = GhostscriptVersionInfo.GetLastInstalledVersion(GhostscriptLicense.GPL, default(GhostscriptLicense));
                rasterizer.Open(pdfStream, info, false);
                
                using (var printDocument = new PrintDocument())
                {
                    printDocument.PrinterSettings.PrinterName = printerName;
                    
                    // StandardPrintController prints without the progress dialog that
                    // PrintDocument shows by default.
                    printDocument.PrintController = new StandardPrintController();
                    // The document name doubles as the job id read by the hub handlers, so a null
                    // or non-numeric name turns reporting off.
                    printDocument.DocumentName = docname;
                    
                    var totalPages = rasterizer.PageCount;
                    // Captured by the PrintPage closure and advanced once per drawn page, so it
                    // both selects the next page and ends as the printed count.
                    var currentPage = 0;
                    
                    printDocument.PrintPage += (sender, e) =>
                    {
                        // Covers a PDF with zero pages: the first call stops the job at once, and
                        // PagesPrinted stays 0.
                        if (currentPage >= totalPages)
                        {
                            e.HasMorePages = false;
                            return;
                        }
                        
                        // Ghostscript pages are numbered from 1, so index currentPage is requested
                        // as page currentPage + 1, rendered at 300 dpi.
                        try
                        {
                            // Get the page as an image
                            using (var image = rasterizer.GetPage(300, currentPage + 1))
                            {
                                var printableArea = e.PageBounds;
                                
                                // Calculate scaling to maintain aspect ratio while fitting the page
                                var scaleX = (float)printableArea.Width / image.Width;
                                var scaleY = (float)printableArea.Height / image.Height;
                                // A letter page at 300 dpi is 2550x3300 pixels; with PageBounds of
                                // 850x1100 both ratios are 1/3, giving 850x1100 at 0,0. With A4
                                // bounds of 827x1169, scaleX of about 0.324 wins, the height
                                // becomes about 1070, and about 49 units of margin go above and
                                // below.
                                var scale = Math.Min(scaleX, scaleY); // Use smaller scale to fit entire page
                                
                                var scaledWidth = (int)(image.Width * scale);
                                var scaledHeight = (int)(image.Height * scale);
                                
                                // Center the image on the page
                                var x = (printableArea.Width - scaledWidth) / 2;
                                // Integer division puts an odd leftover unit on the right or
                                // bottom edge.
                                var y = (printableArea.Height - scaledHeight) / 2;
                                
                                e.Graphics.DrawImage(image, x, y, scaledWidth, scaledHeight);
                            }
                            
                            currentPage++;
                            // Asking for more pages makes PrintDocument call this handler again
                            // for the next sheet.
                            e.HasMorePages = currentPage < totalPages;
                        }
                        catch (Exception)
                        {
                            e.HasMorePages = false;
                            // Rethrowing ends the job and lets Print() throw into the outer catch,
                            // which reports the failure; the end of the job then reports the
                            // negated id to the hub, as a cancelled job does.
                            printDocument.EndPrint -= PrintDocument_EndPrint;
                            printDocument.EndPrint += PrintDocument_BeginPrint;
                            throw;
                        }
                    };
                    
                    // Both handlers are attached before Print() so the hub hears the start and the
                    // outcome of this job.
                    printDocument.EndPrint+=PrintDocument_EndPrint;
                    printDocument.BeginPrint+= PrintDocument_BeginPrint;
                    // Print the document
                    printDocument.Print();
                    
                    
                   
                    result.Success = true;
                    result.PrinterName = printerName;
                    // Print() returns only after the last PrintPage call, so currentPage here is
                    // the number of pages drawn.
                    result.PagesPrinted = currentPage;
                }
            }
            
            return result;
        }
        catch (Exception ex)
        {
            result.Success = false;
            result.ErrorMessage = $"Error printing PDF: {ex.Message}";
            return result;
        }
    }
    private async void PrintDocument_BeginPrint(object sender, PrintEventArgs e)
    {
        // DocumentName must be the job id as digits, and a job without one, such as the default
        // null name, is not reported. With docname "42", this sends -42 when printing starts.
        if (connectionHub == null || !long.TryParse((sender as PrintDocument).DocumentName, out var id)) return;
        // Marks the job as started; a later positive id from EndPrint marks it finished.
        await connectionHub.InvokeAsync("GetPrintResultInfo", -id);
        
    }
    private async void PrintDocument_EndPrint(object sender, PrintEventArgs e)
    {
        
        if (connectionHub == null || !long.TryParse((sender as PrintDocument).DocumentName, out var id)) return;
        // A cancelled job is reported negated unless it was printing to a file; every other ending
        // sends the positive id, for example 42 for docname "42".
        if (e.PrintAction != PrintAction.PrintToFile && e.Cancel)
        {
            
           await connectionHub.InvokeAsync("GetPrintResultInfo", -id);
            
        }
        else
        {
           
            
           await connectionHub.InvokeAsync("GetPrintResultInfo", id);
            
        }
    }

    /// <summary>
    /// Resolves a printer name to an installed printer, or to the default printer when none is
    /// given, and returns null when neither exists.
    /// </summary>
    private string ValidatePrinter(string printerName)
    {
        // Check if printer is available
        if (string.IsNullOrEmpty(printerName))
        {
            // A new PrinterSettings refers to the system's default printer.
            var printerSettings = new PrinterSettings();
            
            if (!printerSettings.IsDefaultPrinter)
            {
                return null; // No default printer
            }
            return printerSettings.PrinterName;
        }
        
        // Verify specified printer exists
        var installedPrinters = PrinterSettings.InstalledPrinters;
        foreach (string printer in installedPrinters)
        {
            // Matches case-insensitively but returns the installed spelling, so "hp laser"
            // resolves to the name that Windows lists.
            if (printer.Equals(printerName, StringComparison.OrdinalIgnoreCase))
            {
                return printer;
            }
        }
        
        return null; // Printer not found
    }
}
