// Stand-in for the label-design backend that LabelDesignerClient calls, which can't be had here.
// It serves only the SDK's four endpoints, keeps its state in memory and reads its API keys and
// labels folder from appsettings.json. It is not the real backend.
using System.Security.Cryptography;
using System.Text.Json.Serialization;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();
var apiKeys = app.Configuration.GetSection("ApiKeys");
var labelsFolder = Path.Combine(app.Environment.ContentRootPath, app.Configuration["LabelsFolder"]);
var ticketLifetime = app.Configuration.GetValue<int>("TicketExpiresInSeconds");
var jobs = new List<PrintJob>();

// Every call: the X-Api-Key header names the customer whose jobs it sees.
app.Use(async (context, next) =>
{
    var key = context.Request.Headers["X-Api-Key"].ToString();
    var customer = key.Length == 0 ? null : apiKeys[key];
    if (string.IsNullOrEmpty(customer))
    {
        await Error(401, "UNAUTHORIZED", "Missing or unknown X-Api-Key.").ExecuteAsync(context);
        return;
    }
    context.Items["customer"] = customer;
    await next(context);
});

app.MapPost("/api/labeling/print-job-push/push", (PushRequest request, HttpContext context) =>
{
    var items = request.Jobs ?? new List<PushItem>();
    if (items.Any(i => string.IsNullOrWhiteSpace(i.LabelCategory) || string.IsNullOrWhiteSpace(i.LabelName) || i.Copies < 1))
    {
        return Error(400, "INVALID_ARGUMENT", "Every job needs labelCategory, labelName and copies of at least 1.");
    }

    var customer = (string)context.Items["customer"];
    var queued = new List<PrintJob>();
    lock (jobs)
    {
        foreach (var item in items)
        {
            if (item.ExternalId != null && jobs.Any(j => j.CustomerName == customer && j.ExternalId == item.ExternalId))
            {
                continue;
            }
            var data = (item.Data ?? new Dictionary<string, string>()).ToDictionary(p => p.Key, p => p.Value ?? "");
            var job = new PrintJob
            {
                Id = Guid.NewGuid(), CustomerName = customer, ExternalId = item.ExternalId, LabelCategory = item.LabelCategory,
                LabelName = item.LabelName, Copies = item.Copies, PrinterName = item.PrinterName, Priority = item.Priority,
                Status = "Pending", Remark = item.Remark, Data = data, CreationTime = DateTime.UtcNow,
                DataSummary = string.Join(", ", data.Select(p => p.Key + "=" + p.Value))
            };
            jobs.Add(job);
            queued.Add(job);
        }
    }
    return Results.Ok(new { accepted = queued.Count, duplicated = items.Count - queued.Count, jobs = queued });
});

app.MapPost("/api/labeling/designer-ticket", (TicketRequest request) =>
{
    var mode = string.IsNullOrWhiteSpace(request.Mode) ? "editor" : request.Mode.ToLowerInvariant();
    if (string.IsNullOrWhiteSpace(request.LabelCategory) || string.IsNullOrWhiteSpace(request.LabelName) || (mode != "editor" && mode != "labelling"))
    {
        return Error(400, "INVALID_ARGUMENT", "labelCategory and labelName are needed; mode is editor or labelling.");
    }

    var ticket = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    return Results.Ok(new { ticket, url = mode + "?ticket=" + ticket, expiresIn = ticketLifetime });
});

app.MapPost("/api/labeling/print-job-agent/pull", (PullRequest request, HttpContext context) =>
{
    if (request.MaxCount < 1)
    {
        return Error(400, "INVALID_ARGUMENT", "maxCount must be at least 1.");
    }

    var customer = (string)context.Items["customer"];
    List<PrintJob> claimed;
    lock (jobs)
    {
        claimed = jobs.Where(j => j.CustomerName == customer && j.Status == "Pending")
            .OrderByDescending(j => j.Priority).ThenBy(j => j.CreationTime).Take(request.MaxCount).ToList();
        foreach (var job in claimed)
        {
            job.Status = "Claimed";
            Console.WriteLine($"Job {job.Id}: Claimed by agent {request.AgentName}");
        }
    }

    return Results.Ok(new
    {
        jobs = claimed.Select(j =>
        {
            var file = Path.Combine(labelsFolder, j.LabelCategory, j.LabelName, "labelcontent.label");
            var content = File.Exists(file) ? File.ReadAllText(file) : null;
            return new
            {
                jobId = j.Id, j.LabelCategory, j.LabelName, j.ExternalId, j.PrinterName, j.CustomerName, j.Copies, j.Data,
                labelContentJson = content,
                resolveError = content == null ? $"Label {j.LabelCategory}/{j.LabelName} was not found." : null
            };
        }).ToList()
    });
});

app.MapPost("/api/labeling/print-job-agent/report", (ReportRequest request, HttpContext context) =>
{
    var customer = (string)context.Items["customer"];
    lock (jobs)
    {
        var job = jobs.FirstOrDefault(j => j.Id == request.JobId && j.CustomerName == customer && j.Status == "Claimed");
        if (job == null)
        {
            return Error(404, "NOT_FOUND", $"No claimed job {request.JobId}.");
        }
        job.Status = request.Success ? "Completed" : "Failed";
        job.ErrorMessage = request.Success ? null : request.ErrorMessage;
        job.PrinterName = request.PrinterName ?? job.PrinterName;
        job.Remark = request.Remark ?? job.Remark;
        Console.WriteLine($"Job {job.Id}: {job.Status} (printer {job.PrinterName ?? "none"}) {job.ErrorMessage}");
    }
    return Results.Ok();
});

app.Run();

static IResult Error(int status, string code, string message) =>
    Results.Json(new { error = new { code, message } }, statusCode: status);

record PushItem(string LabelCategory, string LabelName, Dictionary<string, string> Data, string ExternalId, string PrinterName, int Priority, int Copies, string Remark);
record PushRequest(List<PushItem> Jobs);
record TicketRequest(string LabelCategory, string LabelName, string Mode);
record PullRequest(int MaxCount, string AgentName);
record ReportRequest(Guid JobId, bool Success, string PrinterName, string ErrorMessage, string Remark);

/// <summary>A queued print job; serialized with the fields of the SDK's PrintJobInfo.</summary>
class PrintJob
{
    public Guid Id { get; set; }
    public string CustomerName { get; set; }
    public string ExternalId { get; set; }
    public string LabelCategory { get; set; }
    public string LabelName { get; set; }
    public int Copies { get; set; }
    public string PrinterName { get; set; }
    public int Priority { get; set; }
    public string Status { get; set; }
    public string ErrorMessage { get; set; }
    public string DataSummary { get; set; }
    public DateTime CreationTime { get; set; }
    [JsonIgnore] public string Remark { get; set; }
    [JsonIgnore] public Dictionary<string, string> Data { get; set; }
}
