// Drives every job of the SDK against a backend, such as the stand-in in stubs/LabelDesignerBackend:
// dotnet run --project examples/QuickStart -- <apiBaseUrl> <apiKey> [designerUrl]
using LabelDesigner.Integration.Sdk;

if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: QuickStart <apiBaseUrl> <apiKey> [designerUrl]");
    return 2;
}

var options = new LabelDesignerClientOptions { ApiBaseUrl = args[0], ApiKey = args[1], DesignerUrl = args.Length > 2 ? args[2] : null };
try
{
    using (var client = new LabelDesignerClient(options))
    {
        // 1. Push jobs for the sample label and for a label the backend doesn't hold, then the first again.
        var parcel = new PushPrintJobItem { LabelCategory = "Shipping", LabelName = "Parcel", ExternalId = "order-1001", Copies = 2, Priority = 5 };
        parcel.Data["recipient"] = "Ada Lovelace";
        parcel.Data["sku"] = "A-42";
        var unknown = new PushPrintJobItem { LabelCategory = "Shipping", LabelName = "Unknown", ExternalId = "order-1002" };
        foreach (var items in new[] { new[] { parcel, unknown }, new[] { parcel } })
        {
            var pushed = await client.PushPrintJobAsync(new PushPrintJobRequest { Jobs = items });
            Console.WriteLine($"Pushed: {pushed.Accepted} accepted, {pushed.Duplicated} duplicated");
            foreach (var job in pushed.Jobs)
            {
                Console.WriteLine($"  {job.Id} {job.Status} [{job.DataSummary}]");
            }
        }

        // 2. The designer launch URL for the sample label.
        try
        {
            var url = await client.CreateLaunchUrlAsync(new DesignerLaunchRequest { LabelCategory = "Shipping", LabelName = "Parcel" });
            Console.WriteLine("Designer: " + url);
        }
        catch (InvalidOperationException e)
        {
            Console.WriteLine("Designer: " + e.Message);
        }

        // 3. As a print agent: claim the waiting jobs, "print" them to the console and report each.
        var pulled = await client.PullPrintJobsAsync(new PullPrintJobsRequest { AgentName = "QuickStart" });
        foreach (var job in pulled.Jobs)
        {
            var hasContent = job.LabelContentJson != null;
            var data = string.Join(", ", job.Data.Select(p => p.Key + "=" + p.Value));
            Console.WriteLine($"Job {job.JobId}: {job.LabelCategory}/{job.LabelName} x{job.Copies} [{data}], label content {(hasContent ? "received" : "missing")}");
            var report = new ReportPrintJobRequest { JobId = job.JobId, Success = hasContent };
            if (hasContent)
            {
                report.PrinterName = "Console";
                Console.WriteLine($"  printed {job.Copies} x {job.LabelName} on {report.PrinterName}");
            }
            else
            {
                report.ErrorMessage = job.ResolveError;
            }
            await client.ReportPrintJobAsync(report);
            Console.WriteLine("  reported " + (hasContent ? "success" : "failure: " + job.ResolveError));
        }
    }
    return 0;
}
catch (LabelDesignerIntegrationException e)
{
    Console.Error.WriteLine($"Failed: {e.Code} (HTTP {e.StatusCode}) {e.Message}");
    return 1;
}
