/*
 * Turns imported data into CSV output and records export progress on a job task. Its dependencies
 * arrive through the constructor and are kept in read-only fields. ConvertCsv passes the import
 * model to ConvertToCsvAsync and returns the bytes it produces. ExportCsv writes no data itself;
 * it moves the import's job task to the ExportData status, stamped with the current user from the
 * generator context, and reports whether that update succeeded.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using EventBus;
using EventBus.Abstractions;
using AutoMapper;
using valdaRia.Core.Domain.CoreModels;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using ClosedXML.Excel;
using valdaRia.Core.Domain.Interfaces.V2;

namespace valdaRia.Core.Generator.Services
{
    public partial class ConvertorService : IConvertorService
    {
        private readonly IMapper mapper;
        private readonly IAddressV2Repository addressV2Repository;

        private readonly ITemplateTokenRepository templateTokenRepository;
        private readonly ICompanyRepository companyRepository;
        private readonly IProductRepository productRepository;

        private readonly IJobTaskService jobTaskService;
        private readonly IGeneratorContext generatorContext;

        private readonly IDistrictRepository districtRepository;
        private readonly ISubDistrictRepository subDistrictRepository;
        private readonly IProvinceRepository provinceRepository;

        /// <summary>
        /// Holds the unwrapped Excel mapping settings rather than the IOptions wrapper, so members
        /// read the settings object directly.
        /// </summary>
        private readonly ExcelMappingModel optionsExcelMappingModel;

        private readonly ILogoService logoService;

        private readonly ICompanyProfileRepository companyProfileRepository;
        private readonly IAddressGeneratorService addressGeneratorService;
        private readonly IReportPdfService reportPdfService;
        private readonly ICompanyProfileService companyProfileService;
        private readonly IFileService fileService;
        
        private readonly ILocalizationService localizationService;

        public ConvertorService(
            IMapper mapper,
            IAddressV2Repository addressV2Repository,
            ITemplateTokenRepository templateTokenRepository,
            ICompanyRepository companyRepository,
            IProductRepository productRepository,
            IJobTaskService jobTaskService,
            IGeneratorContext generatorContext,
            IDistrictRepository districtRepository,
            ISubDistrictRepository subDistrictRepository,
            IProvinceRepository provinceRepository,
            IOptions<ExcelMappingModel> optionsExcelMappingModel,
            ILogoService logoService,
            ICompanyProfileRepository companyProfileRepository,
            IAddressGeneratorService addressGeneratorService,
            IReportPdfService reportPdfService,
            ICompanyProfileService companyProfileService,
            IFileService fileService,
            ILocalizationService localizationService
        )
        {
            this.mapper = mapper;
            this.addressV2Repository = addressV2Repository;

            this.templateTokenRepository = templateTokenRepository;
            this.companyRepository = companyRepository;
            this.productRepository = productRepository;

            this.jobTaskService = jobTaskService;
            this.generatorContext = generatorContext;

            this.districtRepository = districtRepository;
            this.subDistrictRepository = subDistrictRepository;
            this.provinceRepository = provinceRepository;

            // The options value is read once here, so this service keeps that settings object for
            // its whole lifetime.
            this.optionsExcelMappingModel = optionsExcelMappingModel.Value;

            this.logoService = logoService;

            this.companyProfileRepository = companyProfileRepository;
            this.addressGeneratorService = addressGeneratorService;
            this.reportPdfService = reportPdfService;
            this.companyProfileService = companyProfileService;
            this.fileService = fileService;
            this.localizationService = localizationService;
        }

        /// <summary>
        /// Awaits ConvertToCsvAsync and hands back its bytes unchanged, with no extra checks or
        /// wrapping.
        /// </summary>
        public async Task<byte[]> ConvertCsv(DataImportModel rawData)
        {
            return await ConvertToCsvAsync(rawData);
        }

        /// <summary>
        /// The dataImport argument must not be null, because its JobTaskID is read when the status
        /// model is built. Only the status is recorded here; the result is whatever the job task
        /// service reports for that update.
        /// </summary>
        public async Task<bool> ExportCsv(DataImportModel dataImport)
        {
            bool isSuccess;
            #region Export Data
            // The status enum is cast to int because the view model carries the status as an
            // integer. ModifiedBy comes from the generator context, so the update is attributed to
            // the current user, not to anything in dataImport.
            isSuccess = await jobTaskService.UpdateJobTaskStatusAsync(new JobTaskStatusViewModel()
            {
                JobTaskID = dataImport.JobTaskID,
                JobTaskStatus = (int)ETaxJobTaskStatus.ExportData,
                ModifiedBy = generatorContext.UserID
            });

            #endregion
            // A false result means the status update did not succeed; exceptions from the job task
            // service are not caught and reach the caller.
            return isSuccess;
        }
    }
}
