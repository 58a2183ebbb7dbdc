using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Services;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using Solrabex.Cryptography.PGP;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdaRia.Core.Generator.Models
{
    /// <summary>
    /// Represents the context for the generator, including configuration and processing options.
    /// </summary>
    public class GeneratorContextModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the context has been initialized.
        /// </summary>
        public bool Initialized { get; set; }

        /// <summary>
        /// Gets or sets the key pair used for encryption and decryption.
        /// </summary>
        public KeyPair KeyPair { get; set; }

        /// <summary>
        /// Gets or sets the PGP public key used for encryption.
        /// </summary>
        [JsonIgnore]
        public PgpPublicKey PgpPublicKey { get; set; }

        /// <summary>
        /// Gets or sets the data import model containing the data to be processed.
        /// </summary>
        public DataImportModel Data { get; set; }

        /// <summary>
        /// Gets or sets the token used for authentication or identification.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets the template token used for document generation.
        /// </summary>
        public TemplateToken Template { get; set; }

        /// <summary>
        /// Gets or sets the company associated with the generator.
        /// </summary>
        public Company Company { get; set; }

        /// <summary>
        /// Gets or sets the product associated with the generator.
        /// </summary>
        public Product Product { get; set; }

        /// <summary>
        /// Gets or sets the eTax number associated with the generator.
        /// </summary>
        public string ETaxNo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether batch processing is enabled.
        /// </summary>
        public bool IsBatchProcessing { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether DocOne processing is enabled.
        /// </summary>
        public bool IsDocOne { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to auto-send email.
        /// </summary>
        public bool IsAutoSendMail { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to auto-send SMS.
        /// </summary>
        public bool IsAutoSendSms { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to auto-send RDs.
        /// </summary>
        public bool IsAutoSendRd { get; set; }

        /// <summary>
        /// Gets or sets the working flag for the generator.
        /// </summary>
        public Workings WorkingFlag { get; set; }

        /// <summary>
        /// Gets or sets the DocOne configuration value.
        /// </summary>
        public Configuration DocOneConfig { get; set; }

        /// <summary>
        /// Gets or sets the output path for the generated documents.
        /// </summary>
        public string OutputPath { get; set; }

        /// <summary>
        /// Gets or sets the output path for the current day.
        /// </summary>
        public string OutputPathToday { get; set; }

        /// <summary>
        /// Gets or sets the job task associated with the generator.
        /// </summary>
        public JobTask JobTask { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether PDF signing should be skipped during printing.
        /// </summary>
        public bool SkipSignPdfPrinting { get; set; }

        /// <summary>
        /// Gets or sets the enabled features for the generator.
        /// </summary>
        public EnabledFeatures EnabledFeatures { get; set; }

        /// <summary>
        /// Gets or sets the company profiles associated with the generator.
        /// </summary>
        public List<CompanyProfile> CompanyProfiles { get; set; }

        /// <summary>
        /// Gets or sets the DocOne request DocOne ID result.
        /// </summary>
        public DocOneRequestDocOneIdResult DocOneRequestDocOneIdResult { get; set; }

        /// <summary>
        /// Gets or sets the group ID for document grouping.
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// Gets the batch size for worker processing.
        /// </summary>
        public int BatchSizeWorker { get; }

        /// <summary>
        /// Gets the maximum number of workers allowed.
        /// </summary>
        public int MaxWorker { get; }

        /// <summary>
        /// Gets the queue retry count for worker processing.
        /// </summary>
        public int QueueRetry { get; }

        /// <summary>
        /// Gets the timestamp server configuration.
        /// </summary>
        public Configuration TimestampServer { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratorContextModel"/> class from a generator context.
        /// </summary>
        /// <param name="generatorContext">The generator context to copy properties from.</param>
        public GeneratorContextModel(IGeneratorContext generatorContext)
        {
            // Copies every value from the context at construction; later changes to the context
            // are not seen here, though referenced objects are shared.
            Initialized = generatorContext.Initialized;
            KeyPair = generatorContext.KeyPair;
            // PgpPublicKey is marked JsonIgnore, so it is lost if this model is serialised and
            // rebuilt.
            PgpPublicKey = generatorContext.PgpPublicKey;
            Data = generatorContext.Data;
            Token = generatorContext.Token;
            Template = generatorContext.Template;
            Company = generatorContext.Company;
            Product = generatorContext.Product;
            ETaxNo = generatorContext.ETaxNo;
            IsBatchProcessing = generatorContext.IsBatchProcessing;
            IsDocOne = generatorContext.IsDocOne;
            IsAutoSendMail = generatorContext.IsAutoSendMail;
            IsAutoSendSms = generatorContext.IsAutoSendSms;
            IsAutoSendRd = generatorContext.IsAutoSendRd;
            WorkingFlag = generatorContext.WorkingFlag;
            DocOneConfig = generatorContext.DocOneConfig;
            OutputPath = generatorContext.OutputPath;
            OutputPathToday = generatorContext.OutputPathToday;
            JobTask = generatorContext.JobTask;
            SkipSignPdfPrinting = generatorContext.SkipSignPdfPrinting;
            EnabledFeatures = generatorContext.EnabledFeatures;
            CompanyProfiles = generatorContext.CompanyProfiles;
            GroupId = generatorContext.GroupId;
            DocOneRequestDocOneIdResult = generatorContext.DocOneRequestDocOneIdResult;
            // These four are get-only, so this constructor is the only place they are set.
            MaxWorker = generatorContext.MaxWorker;
            BatchSizeWorker = generatorContext.BatchSizeWorker;
            QueueRetry = generatorContext.QueueRetry;
            TimestampServer = generatorContext.TimestampServer;
            // KeyPair is assigned twice from the same source, which leaves the same value.
            KeyPair = generatorContext.KeyPair;
        }
    }
}
