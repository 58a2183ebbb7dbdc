using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Services;

public class CompanyProfileService(ValdaRiaDbContext db) : ICompanyProfileService
{
    public Task<List<CompanyProfileViewModel>> GetAllCompanyProfile() => db.CompanyProfiles.Select(p => new CompanyProfileViewModel
    {
        TenantId = p.TenantId,
        CompanyCode = p.CompanyCode,
        CompanyName = p.CompanyName,
        TaxId = p.TaxId,
        BranchCode = p.BranchNo,
        BuildingNumber = p.BuildingNumber,
        BuildingName = p.BuildingName,
        Address = p.Address1,
        Address2 = p.Address2,
        SubDistrictCode = p.SubDistrictCode,
        DistrictCode = p.DistrictCode,
        ProvinceCode = p.ProvinceCode,
        PostCode = p.PostCode,
        CountryCode = p.CountryCode,
        IsSendPdfPassword = p.IsSendPdfPassword,
        LogoFileName = p.LogoFileName
    }).ToListAsync();
}
