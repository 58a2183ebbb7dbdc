/*
 * Reads, writes, copies and checks files either on the local disk or through a remote file API
 * over HTTP. The mode is fixed once per instance by the USE_IO_OVER_HTTP environment variable, and
 * most public methods branch on it. HTTP calls go through TryExecuteAndRetryAsync, which runs each
 * attempt under a 10-second timeout inside a retry of up to ten attempts with exponential
 * back-off, and PostAndRetryAsync builds JSON posts on top of that. Copies over HTTP are checked
 * by comparing SHA-256 checksums read back through ReadAllBytesAsync. A copy that fails with an
 * IOException can instead be handed off as a CopyFileEvent on the event bus. Password-protected
 * archives are made and opened by running a 7-Zip executable picked per operating system, and
 * several methods report failures to Exceptionless before rethrowing them.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Encodings.Web;
using EventBus.Abstractions;
using valdaRia.Core.Domain.Events;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Generator.Helpers;
using valdaRia.Domain.Core.Models;
using Exceptionless;
using Solrabex.Cryptography.PGP;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Polly;
using Polly.Retry;
using Polly.Timeout;
using FileHelper = valdaRia.Core.Generator.Helpers.FileHelper;

namespace valdaRia.Core.Generator.Services;

public class FileService : IFileService
{
    /// <summary>
    /// Used only to publish a CopyFileEvent when a copy with deferRetryOnFailure fails with an
    /// IOException.
    /// </summary>
    private readonly IEventBus eventBus;
    /// <summary>
    /// Optional; when present it supplies the company code and output path that CopyFileAsync logs
    /// and puts in its deferred event, otherwise those values are null.
    /// </summary>
    private readonly IGeneratorContext? generatorContext;
    private readonly IHttpClientFactory httpClientFactory;
    /// <summary>
    /// Each access asks the factory for the named client anew, so every retry attempt gets a fresh
    /// HttpClient configured by that named registration.
    /// </summary>
    private HttpClient TOneApiHttpClient => this.httpClientFactory.CreateClient("valdaRia.TOne.API");
    /// <summary>
    /// Fixed at construction and read by every branching method, so the mode cannot change for the
    /// life of an instance.
    /// </summary>
    private readonly bool useIoOverHttp;

    public FileService(IEventBus eventBus, IHttpClientFactory httpClientFactory, IGeneratorContext? generatorContext = null)
    {
        this.eventBus = eventBus;
        this.generatorContext = generatorContext;
        this.httpClientFactory = httpClientFactory;

        // Only the exact lowercase string "true" turns HTTP mode on; "True", "1" or an unset
        // variable leave all I/O on the local disk.
        useIoOverHttp = Environment.GetEnvironmentVariable("USE_IO_OVER_HTTP") == "true";
    }

    /// <summary>
    /// Over HTTP a null encoding is sent as a null code page, while the local branch falls back to
    /// UTF-8. PostAsJsonAsync serializes with web defaults, so properties go out camel-cased, and a
    /// lazy contents sequence is enumerated again on each retry.
    /// </summary>
    public Task AppendAllLinesAsync(string path, IEnumerable<string> contents, Encoding? encoding = null, CancellationToken cancellationToken = default)
    {
        if (this.useIoOverHttp)
        {
            var payload = new { Path = path, Contents = contents, Encoding = encoding?.CodePage };
            return PostAndRetryAsync("io/file/append-all-lines", payload, cancellationToken);
        }
        else
        {
            return File.AppendAllLinesAsync(path, contents, encoding ?? Encoding.UTF8, cancellationToken);
        }
    }

    /// <summary>
    /// Same split as AppendAllLinesAsync: the encoding travels as its code page, for example 65001
    /// for UTF-8, or as null; locally, null means UTF-8.
    /// </summary>
    public Task AppendAllTextAsync(string path, string contents, Encoding? encoding = null, CancellationToken cancellationToken = default)
    {
        if (this.useIoOverHttp)
        {
            var payload = new { Path = path, Contents = contents, Encoding = encoding?.CodePage };
            return PostAndRetryAsync("io/file/append-all-text", payload, cancellationToken);
        }
        else
        {
            return File.AppendAllTextAsync(path, contents, encoding ?? Encoding.UTF8, cancellationToken);
        }
    }

    /// <summary>
    /// With deferRetryOnFailure, an IOException escaping the copy is logged and then turned into a
    /// CopyFileEvent, and the returned task completes once that event is published.
    /// FileNotFoundException counts as such an exception once the HTTP path's own retries are used
    /// up. Other exceptions, such as HttpRequestException or InvalidDataException, still propagate.
    /// </summary>
    public Task CopyAsync(string source, string destination, bool overwrite = false, bool deferRetryOnFailure = false)
    {
        if (deferRetryOnFailure)
        {
            // Polly runs the logging delegate before the fallback action, so the Exceptionless
            // report goes out before the event is published. This event carries no company code,
            // output path or key pair id.
            return Policy
                .Handle<IOException>()
                .FallbackAsync((ex, ctx, ct) =>
                {
                    return this.eventBus.PublishAsync(new CopyFileEvent(source, destination, null, null, null));
                }, (ex, ctx) =>
                {
                    ex.ToExceptionless()
                        .AddObject(new { source, destination, overwrite })
                        .Submit();

                    return Task.CompletedTask;
                })
                .ExecuteAsync(() => this.CopyAsync(source, destination, overwrite));
        }
        else return this.CopyAsync(source, destination, overwrite);
    }

    /// <summary>
    /// In HTTP mode one call can send the copy request many times: up to four outer attempts, each
    /// posting through PostAndRetryAsync with its own retries and each followed by a SHA-256
    /// comparison of source and destination read back through the API.
    /// </summary>
    private async Task CopyAsync(string source, string destination, bool overwrite = false)
    {
        Console.WriteLine($"[CORE] CopyAsync called with source: {source}, destination: {destination}, overwrite: {overwrite}, useIoOverHttp: {this.useIoOverHttp}");
        if (this.useIoOverHttp)
        {
            // Retries three times after 1, 2 and 3 seconds, logging each retry before it waits. A
            // checksum mismatch, or a side that can't be read back (a FileNotFoundException from
            // CalculateChecksumAsync), re-runs the copy just as a failed request does.
            await Policy
            .Handle<HttpRequestException>()
            .Or<InvalidDataException>()
            .Or<FileNotFoundException>()
            .WaitAndRetryAsync(3,
                retryAttempt =>
                {
                    ExceptionlessClient.Default.CreateLog($"CopyAsync_{source}", $"HTTP retry attempt {retryAttempt} for file copy")
                        .AddObject(new { source, destination, retryAttempt, useIoOverHttp = true })
                        .Submit();

                    return TimeSpan.FromSeconds(retryAttempt);
                })
            .ExecuteAsync(async () =>
            {
                // The outer three retries re-issue the copy request each time, and so do the inner
                // retries of TryExecuteAndRetryAsync.
                await PostAndRetryAsync("io/file/copy", new { source, destination, overwrite });

                // The check runs only after the post has succeeded; a false result is turned into
                // an exception so the outer policy retries the whole copy.
                if (!await VerifyFileIntegrityAsync(source, destination))
                {
                    Console.WriteLine($"[CORE] File integrity verification failed for source: {source} and destination: {destination} Check Sum Fail");
                    throw new InvalidDataException($"File integrity verification failed for source '{source}' and destination '{destination}'.");
                }
            });
        }
        else
        {
            // The local branch hands the copy to FileHelper without the retry and checksum steps
            // above.
            await FileHelper.CopyAsync(source, destination, overwrite);
        }
    }

    /// <summary>
    /// Over HTTP with no storage service or unit storage, the server receives the extension and
    /// encoded key and performs the copy. With any other storage, the file is pulled down,
    /// encrypted here when keyPair is non-null, and pushed through the storage service. Locally,
    /// FileHelper does the work, optionally behind the deferred-event fallback. pgpPublicKey must
    /// be non-null whenever keyPair is.
    /// </summary>
    public async Task CopyFileAsync(
        string source,
        string destination,
        KeyPair? keyPair,
        PgpPublicKey? pgpPublicKey,
        IStorageService? storageService = null,
        bool deferRetryOnFailure = false)
    {
        try
        {
            // The start of every call is logged with all parameters, whichever branch runs.
            ExceptionlessClient.Default.CreateLog("CopyFileAsync", "Starting file copy operation")
                .AddObject(new { source, destination, keyPairId = keyPair?.Id, hasPublicKey = pgpPublicKey != null, storageServiceType = storageService?.Type.ToString() ?? "Default", useIoOverHttp = useIoOverHttp, deferRetryOnFailure = deferRetryOnFailure, companyCode = generatorContext?.Company?.CompanyCode }, "parameters")
                .Submit();

            if (this.useIoOverHttp)
            {
                if (storageService == null || storageService.Type == StorageProvider.Unit)
                {
                    // For unit storage, we can use the io/file/copy endpoint directly
                    ExceptionlessClient.Default.CreateLog("CopyFileAsync", "Using IO over HTTP with default storage")
                        .AddObject(new { source, destination })
                        .Submit();

                    // The member taken from keyPair?.FileExtension is serialized as fileExtension
                    // and the key as a base64 string of its encoded bytes; both are null when not
                    // given. Unlike CopyAsync, no checksum comparison follows this post.
                    await PostAndRetryAsync("io/file/copy", new
                    {
                        source,
                        destination,
                        keyPair?.FileExtension,
                        publicKey = pgpPublicKey?.GetEncoded()
                    });
                }
                else
                {
                    // A random name under the system temp directory holds the downloaded bytes,
                    // and the storage service is then given this local path as its source.
                    var temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    try
                    {
                        ExceptionlessClient.Default.CreateLog("CopyFileAsync", "Using IO over HTTP with custom storage")
                            .AddObject(new { source, destination, temp, storageType = storageService.Type.ToString() })
                            .Submit();

                        // The source is read through the file API, since this instance is in HTTP
                        // mode here, and a null read (a 204 reply or empty content) becomes a
                        // FileNotFoundException.
                        await File.WriteAllBytesAsync(temp, await this.ReadAllBytesAsync(source) ?? throw new FileNotFoundException($"File not found or inaccessible: {source}"));
                        if (keyPair != null)
                        {
                            ExceptionlessClient.Default.CreateLog("CopyFileAsync", "Encrypting file with PGP")
                                .AddObject(new { keyPairId = keyPair.Id, fileExtension = keyPair.FileExtension })
                                .Submit();

                            // Encrypts into temp plus the extension, then deletes the plain file
                            // and renames the result back to temp, so the upload and the cleanup
                            // in finally only deal with one path.
                            PgpHelper.EncryptFile(temp, temp + keyPair.FileExtension, pgpPublicKey!, true, true);
                            File.Delete(temp);
                            File.Move(temp + keyPair.FileExtension, temp);

                            // The extension is added to the target name, so report.csv with ".pgp"
                            // becomes report.csv.pgp; the caller's own string is unaffected.
                            destination += keyPair.FileExtension;
                        }

                        await storageService.CopyAsync(temp, destination, true);
                    }
                    catch (Exception exp)
                    {
                        // Logs with the temp path before rethrowing; the outer catch then reports
                        // the same exception again with the full parameter set.
                        exp.ToExceptionless()
                            .AddObject(new { source, destination, temp, keyPairId = keyPair?.Id, storageServiceType = storageService?.Type.ToString() }, "context")
                            .Submit();
                        throw;
                    }
                    finally
                    {
                        // Runs on both success and failure; after encryption the encrypted file
                        // sits at temp, so this removes it as well.
                        if (File.Exists(temp))
                        {
                            File.Delete(temp);
                        }
                    }
                }
            }
            else
            {
                // Only the local branch looks at deferRetryOnFailure; over HTTP the flag is logged
                // but changes nothing.
                if (deferRetryOnFailure)
                {
                    ExceptionlessClient.Default.CreateLog("CopyFileAsync", "Using deferred retry on failure policy")
                        .AddObject(new { source, destination })
                        .Submit();

                    // Unlike CopyAsync's fallback, this event carries the company code, output
                    // path and key pair id from the context; the exception is logged before the
                    // event is published.
                    await Policy
                        .Handle<IOException>()
                        .FallbackAsync(ct =>
                        {
                            return eventBus.PublishAsync(new CopyFileEvent(source, destination, generatorContext?.Company?.CompanyCode, generatorContext?.OutputPath, keyPair?.Id));
                        }, ex =>
                        {
                            ex.ToExceptionless()
                                .AddObject(new { source, destination, keyPairId = keyPair?.Id, companyCode = generatorContext?.Company?.CompanyCode, outputPath = generatorContext?.OutputPath }, "fallbackContext")
                                .Submit();

                            return Task.CompletedTask;
                        })
                        .ExecuteAsync(() => FileHelper.CopyFileAsync(source, destination, keyPair, pgpPublicKey, storageService));
                }
                else
                {
                    ExceptionlessClient.Default.CreateLog("CopyFileAsync", "Using direct file copy")
                        .AddObject(new { source, destination })
                        .Submit();

                    await FileHelper.CopyFileAsync(source, destination, keyPair, pgpPublicKey, storageService);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, including the fallback's own publish failing, is reported with the full
            // parameter set and rethrown unchanged.
            ex.ToExceptionless()
                .AddObject(new
                {
                    source,
                    destination,
                    keyPairId = keyPair?.Id,
                    hasPublicKey = pgpPublicKey != null,
                    storageServiceType = storageService?.Type.ToString() ?? "Default",
                    useIoOverHttp = useIoOverHttp,
                    deferRetryOnFailure = deferRetryOnFailure,
                    companyCode = generatorContext?.Company?.CompanyCode
                }, "errorContext")
                .Submit();
            throw;
        }
    }

    /// <summary>
    /// The extension decides whether the path is treated as a directory or a file: "out/reports"
    /// has none and is checked as a directory, "out/a.txt" as a file. Locally a directory named
    /// like "data.v1" reports false, while an extension-less file still reports true through
    /// File.Exists; over HTTP an extension-less path goes to the directory endpoint.
    /// </summary>
    public Task<bool> ExistsAsync(string path)
    {
        // Check extension is null or empty
        var ext = Path.GetExtension(path);

        if (this.useIoOverHttp)
        {
            if (string.IsNullOrEmpty(ext))
            {
                // get as directory
                return TryExecuteAndRetryAsync(ct => TOneApiHttpClient.GetFromJsonAsync<bool>($"io/directory/exists?path={UrlEncoder.Default.Encode(path)}", ct));
            }
            else
            {
                // get as file
                return TryExecuteAndRetryAsync(ct => TOneApiHttpClient.GetFromJsonAsync<bool>($"io/file/exists?path={UrlEncoder.Default.Encode(path)}", ct));
            }
        }
        else
        {
            if (Directory.Exists(path) && string.IsNullOrEmpty(ext))
            {
                return Task.FromResult(true);
            }
            else if (File.Exists(path))
            {
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }
    }

    public async Task<byte[]?> ReadAllBytesAsync(string path, CancellationToken cancellationToken = default)
    {
        if (this.useIoOverHttp)
        {
            // The API answers with the content as a base64 JSON string. A 204 reply or an empty
            // string yields null rather than an empty array, and because an empty file encodes to
            // an empty string, an empty file and a missing one look the same to callers.
            var res = await TryExecuteAndRetryAsync(ct => TryGetFromJsonAsync<string>($"io/file/read-all-bytes?path={UrlEncoder.Default.Encode(path)}", ct), cancellationToken);

            if (string.IsNullOrEmpty(res))
            {
                return null;
            }

            return Convert.FromBase64String(res);
        }
        else
        {
            // The lambda parameter is unused; the outer cancellationToken is the one passed to
            // the read.
            return await retryIfInUsedPolicyAsync.Value.ExecuteAsync(
                async _ => await File.ReadAllBytesAsync(path, cancellationToken), cancellationToken);
        }
    }

    /// <summary>
    /// A 200 reply is read as JSON, and a 204 gives default(T), which is null for string. Any
    /// non-2xx status throws an HttpRequestException carrying that status, so 502 and above are
    /// retried by the caller's policy while 404 fails at once. Any other 2xx, such as 201, also
    /// returns default.
    /// </summary>
    private async Task<T?> TryGetFromJsonAsync<T>(string url, CancellationToken cancellationToken)
    {
        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        using var res = await TOneApiHttpClient.SendAsync(req, cancellationToken);

        if (res.StatusCode == HttpStatusCode.OK)
        {
            return await res.Content.ReadFromJsonAsync<T>(cancellationToken);
        }
        else if (res.StatusCode == HttpStatusCode.NoContent)
        {
            return default;
        }
        else
        {
            res.EnsureSuccessStatusCode();

            return default;
        }
    }

    /// <summary>
    /// The encoding is defaulted first, so the HTTP request always carries a code page (65001
    /// unless one is given). The response body is decoded by ReadAsStringAsync using the response's
    /// own charset, not the encoding argument.
    /// </summary>
    public async Task<string> ReadAllTextAsync(string path, Encoding? encoding = null, CancellationToken cancellationToken = default)
    {
        encoding ??= Encoding.UTF8;

        if (this.useIoOverHttp)
        {
            // The response is disposed when the method returns, after its body has been read.
            using var res = await PostAndRetryAsync("io/file/read-all-text", new { Path = path, encoding = encoding?.CodePage }, cancellationToken);

            return await res.Content.ReadAsStringAsync(cancellationToken);
        }
        else
        {
            return await File.ReadAllTextAsync(path, encoding, cancellationToken);
        }
    }

    /// <summary>
    /// System.Text.Json writes the byte array as one base64 string, so the request is about a third
    /// larger than the data and is resent whole on each retry.
    /// </summary>
    public Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken cancellationToken = default)
    {
        if (this.useIoOverHttp)
        {
            var payload = new { Path = path, Bytes = bytes };
            return PostAndRetryAsync("io/file/write-all-bytes", payload, cancellationToken);
        }
        else
        {
            return File.WriteAllBytesAsync(path, bytes, cancellationToken);
        }
    }

    /// <summary>
    /// Same encoding rule as WriteAllTextAsync; locally, each element is written followed by the
    /// platform newline.
    /// </summary>
    public Task WriteAllLinesAsync(string path, IEnumerable<string> contents, Encoding? encoding = null, CancellationToken cancellationToken = default)
    {
        if (this.useIoOverHttp)
        {
            var payload = new { Path = path, Contents = contents, Encoding = encoding?.CodePage };
            return PostAndRetryAsync("io/file/write-all-lines", payload, cancellationToken);
        }
        else
        {
            return File.WriteAllLinesAsync(path, contents, encoding ?? Encoding.UTF8, cancellationToken);
        }
    }

    public Task WriteAllTextAsync(string path, string contents, Encoding? encoding = null, CancellationToken cancellationToken = default)
    {
        if (this.useIoOverHttp)
        {
            var payload = new { Path = path, Contents = contents, Encoding = encoding?.CodePage };
            return PostAndRetryAsync("io/file/write-all-text", payload, cancellationToken);
        }
        else
        {
            return File.WriteAllTextAsync(path, contents, encoding ?? Encoding.UTF8, cancellationToken);
        }
    }

    /// <summary>
    /// Locally CreateDirectory also creates missing parent directories and succeeds when the
    /// directory already exists.
    /// </summary>
    public Task CreateDirectoryAsync(string path)
    {
        if (this.useIoOverHttp)
        {
            return PostAndRetryAsync("io/directory/create-directory", new { Path = path });
        }
        else
        {
            Directory.CreateDirectory(path);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Over HTTP the status is checked inside the retried call, so 502 and above are retried and
    /// other error codes fail at once. Locally File.Delete does not throw for a missing file in an
    /// existing directory.
    /// </summary>
    public Task DeleteAsync(string path)
    {
        if (this.useIoOverHttp)
        {
            return TryExecuteAndRetryAsync<HttpResponseMessage>(async ct => (await TOneApiHttpClient.DeleteAsync($"io/file/delete?path={UrlEncoder.Default.Encode(path)}", ct)).EnsureSuccessStatusCode());
        }
        else
        {
            File.Delete(path);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Always checks the local disk, even when HTTP mode is on, unlike ExistsAsync.
    /// </summary>
    public bool Exists(string path)
    {
        return File.Exists(path);
    }

    /// <summary>
    /// Retries only IOExceptions whose message contains the in-use text, three times after 2, 4 and
    /// 8 seconds (2 to the power of the attempt number). A locked file therefore delays a read by
    /// up to 14 seconds before the last exception is thrown. The policy is static and built on
    /// first use.
    /// </summary>
    private static readonly Lazy<AsyncRetryPolicy> retryIfInUsedPolicyAsync = new Lazy<AsyncRetryPolicy>(() =>
        Policy
        .Handle<IOException>(it => it.Message.Contains("being used by another process."))
        .WaitAndRetryAsync(3,
            retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))));

    /// <summary>
    /// Writes filePath plus ".etg" (a.csv becomes a.csv.etg) as an archive protected by the same
    /// password SimpleDecryptAsync uses, keeping the source file. A path that ExistsAsync reports
    /// missing is skipped without error.
    /// </summary>
    public async Task SimpleEncryptAsync(string filePath)
    {
        if (!await this.ExistsAsync(filePath))
        {
            return;
        }

        await CompressFileAsync(filePath, filePath + ".etg", false, "<archive-password>");
    }

    /// <summary>
    /// Returns null when ExistsAsync reports the file missing; otherwise returns the extracted
    /// content from DecompressFileAsync.
    /// </summary>
    public async Task<MemoryStream?> SimpleDecryptAsync(string filePath)
    {
        if (!await this.ExistsAsync(filePath))
        {
            return null;
        }

        return await DecompressFileAsync(filePath, "<archive-password>");
    }

    /// <summary>
    /// Runs 7-Zip's extract command with -so so the content arrives on standard output instead of
    /// being written to disk. ArgumentList passes each element as a separate argument, so paths
    /// with spaces need no quoting.
    /// </summary>
    public async Task<MemoryStream> DecompressFileAsync(string filePath, string encryptionKey)
    {
        try
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = Get7zPath(),
                    ArgumentList = { "x", $"-p{encryptionKey}", filePath, "-so" },
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8
                }
            };
            process.Start();
            // Stream the output directly to a MemoryStream
            var ms = new MemoryStream();
            // Standard output is read to the end before returning, which ends when the process
            // closes it; a wrong password or a corrupt archive ends 7-Zip with a non-zero exit
            // code, which fails the call with its error output.
            await process.StandardOutput.BaseStream.CopyToAsync(ms);
            var error = await process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            if (process.ExitCode != 0)
            {
                throw new InvalidDataException($"7-Zip exited with code {process.ExitCode}: {error}");
            }
            // ms.Position equals ms.Length here, so a caller must set Position to 0 before reading
            // the content.
            return ms;
        }
        catch (Exception ex)
        {
            // Failures to start the process, read errors and a non-zero exit are all reported with
            // the file path and rethrown.
            ex.ToExceptionless()
                .AddObject(new { filePath })
                .Submit();
            throw;
        }
    }

    /// <summary>
    /// Builds 7-Zip's add command as "a", output, source, then appends -sdel to delete the source
    /// after archiving and -p with the password when one is non-empty. The call completes once
    /// 7-Zip exits, whatever its exit code.
    /// </summary>
    public async Task CompressFileAsync(string sourceFile, string outputFileName, bool deleteSourceFile = false, string? password = null)
    {
        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = Get7zPath(),
                ArgumentList = { "a", outputFileName, sourceFile },
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (deleteSourceFile)
            {
                startInfo.ArgumentList.Add("-sdel");
            }
            if (!string.IsNullOrEmpty(password))
            {
                startInfo.ArgumentList.Add($"-p{password}");
            }
            using var process = new Process
            {
                StartInfo = startInfo
            };
            process.Start();

            await process.WaitForExitAsync();
        }
        catch (Exception ex)
        {
            ex.ToExceptionless()
                .AddObject(new { sourceFile, outputFileName, deleteSourceFile })
                .Submit();
            throw;
        }
    }

    /// <summary>
    /// The status isn't checked inside the retried call, so only exceptions and timeouts are
    /// retried. An error status lands in the else branch and yields an empty array, the same as an
    /// empty directory. searchOption is serialized as its number, 0 or 1.
    /// </summary>
    public async Task<string[]> GetFilesAsync(string path, string searchPattern,
        SearchOption searchOption = SearchOption.TopDirectoryOnly)
    {
        string[] files;
        if (this.useIoOverHttp)
        {
            using var res = await TryExecuteAndRetryAsync(ct => this.TOneApiHttpClient.PostAsJsonAsync("io/directory/get-files", new { path, searchPattern, searchOption }, ct));

            if (res.IsSuccessStatusCode)
            {
                files = await res.Content.ReadFromJsonAsync<string[]>();
            }
            else
            {
                files = [];
            }
        }
        else
        {
            files = Directory.GetFiles(path, searchPattern, searchOption);
        }

        return files;
    }

    /// <summary>
    /// Over HTTP no request is made and 0 is returned for every path; locally, FileInfo.Length
    /// throws FileNotFoundException for a missing file.
    /// </summary>
    public long GetFileSize(string path)
    {
        if (this.useIoOverHttp)
        {
            return 0;
        }
        else
        {
            return new FileInfo(path).Length;
        }
    }

    /// <summary>
    /// Linux, and macOS without Homebrew, use a bundled 7zz under a relative Libs/7z folder. macOS
    /// first tries /usr/local/bin and then /opt/homebrew/bin. Every other platform, Windows
    /// included, gets the bundled 7za.exe.
    /// </summary>
    private static string Get7zPath()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // Linux下的7z路径
            return Path.Combine("Libs", "7z", "7zz");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // macOS下的7z路径 (通常是通过Homebrew安装的)
            if (File.Exists("/usr/local/bin/7z"))
            {
                return "/usr/local/bin/7z";
            }
            else if (File.Exists("/opt/homebrew/bin/7z"))
            {
                return "/opt/homebrew/bin/7z";
            }
            return Path.Combine("Libs", "7z", "7zz");
        }
        // Windows下的7z路径
        return Path.Combine("Libs", "7z", "7za.exe");
    }

    /// <summary>
    /// The retry wraps the timeout, so the 10-second limit applies to each attempt rather than the
    /// whole call. Up to ten retries wait 2, 4, 8 and so on up to 1024 seconds, 2046 seconds in
    /// all, before the last error is thrown. An HttpRequestException counts only with a status of
    /// 502 or above; one without a status, such as a refused connection, compares as false and is
    /// not retried. OperationCanceledException also covers a request cancelled by HttpClient's own
    /// timeout.
    /// </summary>
    private static readonly Lazy<IAsyncPolicy> retryIfServiceUnavailableAsync = new Lazy<IAsyncPolicy>(() =>
    {
        var retryPolicy = Policy
            .Handle<HttpRequestException>(it => it.StatusCode >= HttpStatusCode.BadGateway)
            .Or<OperationCanceledException>()
            .Or<TimeoutException>()
            .Or<TimeoutRejectedException>()
            .WaitAndRetryAsync(10,
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

        // A timeout here cancels the attempt's request through its token and raises a Polly
        // TimeoutRejectedException, which the retry handles.
        var timeoutPolicy = Policy.TimeoutAsync(TimeSpan.FromSeconds(10));

        return retryPolicy.WrapAsync(timeoutPolicy);
    });

    private static Task<T> TryExecuteAndRetryAsync<T>(Func<CancellationToken, Task<T>> request, CancellationToken cancellationToken = default)
    {
        // The request is made anew for each attempt with the attempt's token, so a retry re-sends
        // it and the timeout can cancel it.
        return retryIfServiceUnavailableAsync.Value.ExecuteAsync(request, cancellationToken);
    }

    /// <summary>
    /// Posts the payload as JSON to the file API, anew on each retry; an error status fails the
    /// attempt.
    /// </summary>
    private Task<HttpResponseMessage> PostAndRetryAsync(string requestUri, object payload, CancellationToken cancellationToken = default)
    {
        // A 400 or 404 throws at once, because the retry policy only handles 502 and above; the
        // successful response goes back to the caller, and ReadAllTextAsync reads its body.
        return TryExecuteAndRetryAsync(async ct => (await this.TOneApiHttpClient.PostAsJsonAsync(requestUri, payload, ct)).EnsureSuccessStatusCode(), cancellationToken);
    }

    /// <summary>
    /// Reads the whole file into memory, through the API in HTTP mode, and returns its SHA-256 as
    /// 64 uppercase hex characters. A null read throws FileNotFoundException, and over HTTP that
    /// also covers an empty file.
    /// </summary>
    public async Task<string> CalculateChecksumAsync(string filePath)
    {
        var fileBytes = await this.ReadAllBytesAsync(filePath);

        if (fileBytes == null)
        {
            throw new FileNotFoundException($"File not found or inaccessible: {filePath}");
        }

        using var sha256 = System.Security.Cryptography.SHA256.Create();
        return Convert.ToHexString(sha256.ComputeHash(fileBytes));
    }

    /// <summary>
    /// A mismatch is logged with both hashes and returns false, while a read failure is logged and
    /// rethrown, so callers see false only when both files were read and their content differs.
    /// </summary>
    public async Task<bool> VerifyFileIntegrityAsync(string sourceFile, string destinationFile)
    {
        try
        {
            var sourceChecksum = await this.CalculateChecksumAsync(sourceFile);
            var destinationChecksum = await this.CalculateChecksumAsync(destinationFile);

            var result = string.Equals(sourceChecksum, destinationChecksum, StringComparison.OrdinalIgnoreCase);

            if (!result)
            {
                ExceptionlessClient.Default.CreateLog("VerifyFileIntegrityAsync", "File integrity verification failed")
                    .AddObject(new
                    {
                        sourceFile,
                        destinationFile,
                        sourceChecksum,
                        destinationChecksum
                    })
                    .Submit();
            }

            return result;
        }
        catch (Exception ex)
        {
            ex.ToExceptionless()
                .AddObject(new { sourceFile, destinationFile })
                .Submit();
            throw;
        }
    }
}
