/*
 * Describes a disposable context for one generation run. It carries the import data, company,
 * template, signing and encryption helpers, storage, output paths, feature flags and worker
 * sizing. One of the initialization methods fills these values in, and Initialized reports whether
 * that has happened. The job task is attached separately through SetJobTask.
 */
using valdaRia.Core.Domain.DTOs;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Models;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using Solrabex.Hsm.Core.Interfaces;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Services
{
    public interface IGeneratorContext : IDisposable
    {
        bool Initialized { get; }
        KeyPair KeyPair { get; }
        PgpPublicKey PgpPublicKey { get; }
        DataImportModel Data { get; }
        string Token { get; }
        TemplateToken Template { get; }
        Company Company { get; }
        Product Product { get; }
        string ETaxNo { get; }
        string UserID { get; }

        bool IsBatchProcessing { get; }

        bool IsDocOne { get; }
        bool IsAutoSendMail { get; }
        bool IsAutoSendSms { get; }
        bool IsAutoSendRd { get; }
        Domain.Models.Enums.Workings WorkingFlag { get; }

        IXmlSigner XmlSigner { get; }
        IPdfSigner PdfSigner { get; }
        IPdfEncrypter PdfEncrypter { get; }

        Configuration DocOneConfig { get; }

        string OutputPath { get; }

        string OutputPathToday { get; }

        valdaRia.Domain.Core.Models.JobTask JobTask { get; }

        /// <summary>
        /// Two overloads start initialization: one from an import model with an optional batch flag
        /// that defaults to false, and one from a prepared context model.
        /// </summary>
        Task InitAsync(DataImportModel dataImportModel, bool isBatch = false);
        Task InitAsync(GeneratorContextModel contextModel);

        /// <summary>
        /// This variant takes the identifiers and data directly and returns a result object, unlike
        /// the two InitAsync overloads, which return no value.
        /// </summary>
        Task<GeneratorContextResultDto> InitNoPgpKeyPairAsync(
      string etaxNo,
      string groupId,
      DataImportModel data
      );

        void SetJobTask(valdaRia.Domain.Core.Models.JobTask jobTask);

        IStorageService StorageService { get; }
        bool SkipSignPdfPrinting { get; }
        EnabledFeatures EnabledFeatures { get; }
        List<CompanyProfile> CompanyProfiles { get; }
        /// <summary>
        /// This is the only property on the interface with a setter, so callers can replace this
        /// result after initialization.
        /// </summary>
        DocOneRequestDocOneIdResult DocOneRequestDocOneIdResult { get; set; }

        string GroupId { get; }

        int BatchSizeWorker { get; }
        int MaxWorker { get; }
        int QueueRetry { get; }

        Configuration TimestampServer { get; }
        byte[] EncryptionKey { get; }


    }
}
