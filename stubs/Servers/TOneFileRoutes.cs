// Stand-in for the TOne file API (client "valdaRia.TOne.API", paths io/file/* and io/directory/*):
// does the file work it is asked for on this machine's disk.
using System.Text;

public static class TOneFileRoutes
{
    record LinesRequest(string Path, string[] Contents, int? Encoding);
    record TextRequest(string Path, string? Contents, int? Encoding);
    record BytesRequest(string Path, byte[] Bytes);
    record CopyRequest(string Source, string Destination, bool Overwrite);
    record FilesRequest(string Path, string SearchPattern, SearchOption SearchOption);

    static Encoding Enc(int? codePage) => codePage is int c ? Encoding.GetEncoding(c) : Encoding.UTF8;

    public static WebApplication MapTOneFileRoutes(this WebApplication app)
    {
        app.MapPost("/io/file/append-all-lines", (LinesRequest r) => File.AppendAllLinesAsync(r.Path, r.Contents, Enc(r.Encoding)));
        app.MapPost("/io/file/append-all-text", (TextRequest r) => File.AppendAllTextAsync(r.Path, r.Contents, Enc(r.Encoding)));
        app.MapPost("/io/file/write-all-lines", (LinesRequest r) => File.WriteAllLinesAsync(r.Path, r.Contents, Enc(r.Encoding)));
        app.MapPost("/io/file/write-all-text", (TextRequest r) => File.WriteAllTextAsync(r.Path, r.Contents, Enc(r.Encoding)));
        app.MapPost("/io/file/write-all-bytes", (BytesRequest r) => File.WriteAllBytesAsync(r.Path, r.Bytes));
        app.MapPost("/io/file/read-all-text", async (TextRequest r) => Results.Text(await File.ReadAllTextAsync(r.Path, Enc(r.Encoding))));
        app.MapGet("/io/file/read-all-bytes", async (string path) =>
            File.Exists(path) ? Results.Ok(Convert.ToBase64String(await File.ReadAllBytesAsync(path))) : Results.NoContent());
        app.MapGet("/io/file/exists", (string path) => File.Exists(path));
        app.MapGet("/io/directory/exists", (string path) => Directory.Exists(path));
        app.MapDelete("/io/file/delete", (string path) => File.Delete(path));
        app.MapPost("/io/directory/create-directory", (TextRequest r) => Directory.CreateDirectory(r.Path).FullName);
        app.MapPost("/io/directory/get-files", (FilesRequest r) => Directory.GetFiles(r.Path, r.SearchPattern, r.SearchOption));
        app.MapPost("/io/file/copy", (CopyRequest r) =>
        {
            // As on local disk: the folder is made, and without overwrite an existing file is kept.
            Directory.CreateDirectory(Path.GetDirectoryName(r.Destination)!);
            if (r.Overwrite || !File.Exists(r.Destination))
            {
                File.Copy(r.Source, r.Destination, true);
            }
        });
        return app;
    }
}
