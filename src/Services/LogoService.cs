/*
 * Fetches a tenant's logo from cloud storage and returns it either as bytes or as a base64 data
 * URI, scaling images taller than 100 pixels down to 100. GetLogoByCompanyProfile resolves the
 * company from the profile's tenant id and reads the file at a path built from the tax id and logo
 * file name. It resizes and re-encodes only when the height requires it.
 * GetLogoBase64ByCompanyProfile wraps that result, returning null whenever no bytes came back.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using Exceptionless;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Processing;
using System;
using System.IO;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Services;

public class LogoService : ILogoService
{
    private readonly IStorageProviderFactory storageProviderFactory;
    private readonly ICompanyRepository companyRepository;

    public LogoService(IStorageProviderFactory storageProviderFactory, ICompanyRepository companyRepository)
    {
        this.storageProviderFactory = storageProviderFactory;
        this.companyRepository = companyRepository;
    }

    public async Task<(byte[]?, string?)> GetLogoByCompanyProfile(CompanyProfileViewModel profile)
    {
        // The company lookup runs before the logo-name check, so it happens even when the profile
        // has no logo file name.
        var company = await companyRepository.GetByGuid(profile.TenantId ?? Guid.Empty);
        if (string.IsNullOrEmpty(profile.LogoFileName) || company == null)
        {
            return (null, null);
        }

        var storageService = await this.storageProviderFactory.CreateCloudFlareStorageProviderAsync(company, profile.TaxId);

        var path = $"{StorageR2PreFix.Logo}/{profile.TaxId}/logo/{profile.LogoFileName}";
        var fileInfo = new StorageFileInfo(path);
        // Read errors are only reported to Exceptionless. Execution carries on to the length
        // check, which alone decides whether bytes are returned.
        try
        {
            await storageService.ReadFileAsync(fileInfo);
        }
        catch (Exception ex)
        {
            ex.ToExceptionless().Submit();
        }

        if (fileInfo.Content.Length > 0)
        {
            using (var ms = new MemoryStream(fileInfo.Content.ToArray()))
            using (var image = Image.Load(ms))
            {
                // Images up to 100 pixels high are returned as the original stored bytes; only
                // taller ones are scaled and re-encoded.
                if (image.Height > 100)
                {
                    var imageResize = ResizeImage(image, 100) ?? image;
                    using (var resizedMs = new MemoryStream())
                    {
                        // The encoder follows the stored file name's extension, so the re-encoded
                        // bytes match the format the returned name suggests.
                        await imageResize.SaveAsync(resizedMs, GetImageFormat(Path.GetExtension(fileInfo.Name)));
                        return (resizedMs.ToArray(), fileInfo.Name);
                    }
                }
                else
                {
                    return (fileInfo.Content.ToArray(), fileInfo.Name);
                }
            }
        }
        return (null, null);
    }

    public async Task<string?> GetLogoBase64ByCompanyProfile(CompanyProfileViewModel profile)
    {
        (byte[]? logo, string? fileName) = await this.GetLogoByCompanyProfile(profile);
        // The MIME subtype is the extension without its dot, so logo.png gives
        // data:image/png;base64,... and photo.jpg gives data:image/jpg.
        return logo != null
            ? $"data:image/{Path.GetExtension(fileName).TrimStart('.')};base64,{Convert.ToBase64String(logo)}"
            : null;
    }

    /// <summary>
    /// Keeps the aspect ratio: a 400x200 image with newHeight 100 gives a ratio of 0.5 and a width
    /// of 200. The width is truncated, not rounded. The image is changed in place, and the same
    /// instance is returned.
    /// </summary>
    private Image ResizeImage(Image image, int newHeight)
    {
        var ratio = (double)newHeight / image.Height;
        var newWidth = (int)(image.Width * ratio);

        image.Mutate(x =>
        {
            x.Resize(newWidth, newHeight);
        });

        return image;
    }

    private IImageEncoder GetImageFormat(string extension)
    {
        // Matching ignores case through ToLower. Any other extension, including an empty one,
        // falls back to JPEG.
        switch (extension.ToLower())
        {
            case ".jpg":
            case ".jpeg":
                return new JpegEncoder();
            case ".png":
                return new PngEncoder();
            case ".gif":
                return new GifEncoder();
            default:
                return new JpegEncoder(); // Default
        }
    }
}
