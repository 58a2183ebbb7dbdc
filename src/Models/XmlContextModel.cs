using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using TKSLibrary;
using ZonedDateTime;

namespace valdaRia.Core.Generator.Models
{
    /// <summary>
    /// Represents the context model for XML document generation, containing all necessary information and configuration.
    /// </summary>
    public class XmlContextModel
    {
        /// <summary>
        /// Gets the eTax number for the current document.
        /// </summary>
        public string ETaxNo { get; }

        /// <summary>
        /// Gets the job task containing processing information.
        /// </summary>
        public JobTask JobTask { get; }

        /// <summary>
        /// Gets the template token used for document generation.
        /// </summary>
        public TemplateToken Template { get; }

        /// <summary>
        /// Gets the product configuration.
        /// </summary>
        public Product Product { get; }

        /// <summary>
        /// Gets the company information.
        /// </summary>
        public Company Company { get; }

        /// <summary>
        /// Gets the list of available company profiles.
        /// </summary>
        public List<CompanyProfile> CompanyProfiles { get; }

        /// <summary>
        /// Gets the workings flag indicating processing configuration.
        /// </summary>
        public Workings WorkingFlag { get; }

        /// <summary>
        /// Gets a value indicating whether PDF signing should be skipped.
        /// </summary>
        public bool SkipSignPdfPrinting { get; }

        /// <summary>
        /// Gets the DocOne configuration.
        /// </summary>
        public Configuration DocOneConfig { get; }

        /// <summary>
        /// Gets the timestamp server configuration.
        /// </summary>
        public Configuration TimestampServer { get; }

        /// <summary>
        /// Gets or sets the key pair for encryption.
        /// </summary>
        public KeyPair KeyPair { get; set; }

        /// <summary>
        /// Gets the DocOne path from configuration.
        /// </summary>
        public string PathDocOne => DocOneConfig?.Value;

        /// <summary>
        /// Gets the output path from product or company configuration.
        /// </summary>
        public string PathOutput => Product?.OutputPath ?? Company?.OutputPath;

        /// <summary>
        /// Gets the base path from product or company configuration.
        /// </summary>
        public string BasePath => Product?.BasePath ?? Company?.BasePath;

        /// <summary>
        /// Gets a value indicating whether external SFTP is configured.
        /// </summary>
        public bool IsExternalSftp => Product?.IsExternalSftp ?? Company?.IsExternalSftp ?? false;

        /// <summary>
        /// Gets a value indicating whether DocOne is configured for processing.
        /// </summary>
        public bool IsDocOne => Product?.IsDocOne ?? Company?.IsDocOne ?? false;

        /// <summary>
        /// Gets the XML name format configured for the current context.
        /// Falls back to the default format when the configured format is empty.
        /// </summary>
        public string XmlNameFormat
        {
            get
            {
                var configured = Product?.XmlNameFormat ?? Company?.XmlNameFormat;
                // Product settings win over company ones; an empty string at either level falls
                // back to "{{Name}}", but an empty product value hides a set company value.
                return string.IsNullOrEmpty(configured) ? "{{Name}}" : configured;
            }
        }

        /// <summary>
        /// Gets or sets the group ID for document grouping.
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// Gets the formatted date folder based on the current date.
        /// </summary>
        public string DateFolder => ZonedDateTimeHelper.Now.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN);

        /// <summary>
        /// Gets the XML output path for the current document.
        /// </summary>
        public string PathOutputXml => Path.Combine(PathOutput ?? string.Empty, "Daily", DateFolder, "XML");

        /// <summary>
        /// Initializes a new instance of the XmlContextModel class from an existing GeneratorContextModel.
        /// </summary>
        /// <param name="generatorContextModel">The source generator context model.</param>
        public XmlContextModel(GeneratorContextModel generatorContextModel)
        {
            // This constructor copies values without checking them, unlike the other, which
            // rejects nulls.
            if (generatorContextModel == null)
            {
                throw new ArgumentNullException(nameof(generatorContextModel), "GeneratorContextModel cannot be null");
            }

            ETaxNo = generatorContextModel.ETaxNo;
            JobTask = generatorContextModel.JobTask;
            Template = generatorContextModel.Template;
            Product = generatorContextModel.Product;
            Company = generatorContextModel.Company;
            WorkingFlag = generatorContextModel.WorkingFlag;
            SkipSignPdfPrinting = generatorContextModel.SkipSignPdfPrinting;
            DocOneConfig = generatorContextModel.DocOneConfig;
            TimestampServer = generatorContextModel.TimestampServer;
            CompanyProfiles = generatorContextModel.CompanyProfiles;
            KeyPair = generatorContextModel.KeyPair;
            GroupId = generatorContextModel.GroupId;
        }

        /// <summary>
        /// Initializes a new instance of the XmlContextModel class with specified parameters.
        /// </summary>
        /// <param name="etaxNo">The eTax number.</param>
        /// <param name="jobTask">The job task containing processing information.</param>
        /// <param name="template">The template token for document generation.</param>
        /// <param name="product">The product configuration.</param>
        /// <param name="company">The company information.</param>
        /// <param name="companyProfiles">The list of company profiles.</param>
        /// <param name="workingFlag">The workings flag indicating processing configuration.</param>
        /// <param name="skipSignPdfPrinting">Whether to skip PDF signing during printing.</param>
        /// <param name="docOneConfig">The DocOne configuration.</param>
        /// <param name="timestampServer">The timestamp server configuration.</param>
        /// <param name="keyPair">The key pair for encryption.</param>
        /// <param name="groupId">The group ID for document grouping.</param>
        /// <exception cref="ArgumentNullException">Thrown when required parameters are null.</exception>
        public XmlContextModel(string etaxNo, JobTask jobTask, TemplateToken template, Product product, Company company, List<CompanyProfile> companyProfiles, Workings workingFlag, bool skipSignPdfPrinting, Configuration docOneConfig, Configuration timestampServer, KeyPair keyPair, string groupId)
        {
            // DocOneConfig, KeyPair and GroupId may be null; the others are required.
            ETaxNo = etaxNo ?? throw new ArgumentNullException(nameof(etaxNo));
            JobTask = jobTask ?? throw new ArgumentNullException(nameof(jobTask));
            Template = template ?? throw new ArgumentNullException(nameof(template));
            Product = product ?? throw new ArgumentNullException(nameof(product));
            Company = company ?? throw new ArgumentNullException(nameof(company));
            CompanyProfiles = companyProfiles ?? throw new ArgumentNullException(nameof(companyProfiles));
            WorkingFlag = workingFlag;
            SkipSignPdfPrinting = skipSignPdfPrinting;
            DocOneConfig = docOneConfig;
            TimestampServer = timestampServer ?? throw new ArgumentNullException(nameof(timestampServer));
            KeyPair = keyPair;
            GroupId = groupId;
        }
    }
}
