using valdaRia.Core.Domain.Interfaces;

namespace valdaRia.Infrastructure.Core.Services;

/// <summary>
/// Injected by ResignXmlAndUploadEventHandler, which calls no member of it.
/// </summary>
public class JobTaskDetailService : IJobTaskDetailService
{
}
