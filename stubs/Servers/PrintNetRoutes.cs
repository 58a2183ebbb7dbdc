// Stand-in for the PrintNet print API (printapi, workflow/*): a workflow's parameters are made from
// the workflow it names, and a generate call answers with a PDF listing the workflow and its parameters.
using System.Text.Json.Nodes;

public static class PrintNetRoutes
{
    private static int lastTaskId;

    public static WebApplication MapPrintNetRoutes(this WebApplication app)
    {
        // One input and one output parameter (PNetParameterType 0 and 1) named after the workflow.
        app.MapPost("workflow/parameters", (JsonObject body) =>
        {
            var workflow = (string?)body["Workflow"];
            return string.IsNullOrEmpty(workflow)
                ? Results.BadRequest("Workflow is empty")
                : Results.Json(new[]
                {
                    Parameter(0, "Input", "-dif", $"{workflow}.dat"),
                    Parameter(1, "Output", "-o", $"{workflow}.pdf")
                });
        });

        app.MapPost("workflow/generate", (JsonObject body) =>
        {
            var workflow = (string?)body["WorkflowPath"];
            var parameters = (body["Parameters"] as JsonArray ?? []).Where(p => p != null).ToList();
            if (parameters.Count == 0)
            {
                return Results.Json(new { IsSuccess = false, Message = $"Workflow {workflow} was given no parameters" });
            }

            var lines = new List<string> { $"Workflow {workflow} (version {body["Version"]})" };
            lines.AddRange(parameters.Select(p => $"{p!["ModuleName"]} {p["Command"]} {p["FilePath"]}"));
            return Results.Json(new
            {
                IsSuccess = true,
                TaskId = Interlocked.Increment(ref lastTaskId),
                SimpleFile = StubPdf.Make(lines),
                Message = $"Generated {workflow}",
                Modules = parameters.Select(p => new { ModuleName = (string?)p!["ModuleName"], IsSuccess = true, Message = "done" })
            });
        });
        return app;
    }

    private static object Parameter(int type, string module, string command, string filePath) => new
    {
        Type = type,
        ModuleName = module,
        Command = command,
        FilePath = filePath,
        IsEnabled = true,
        ParamRecords = new[] { new { ModuleParamName = module, CommandLine = command, Value = filePath } }
    };
}
