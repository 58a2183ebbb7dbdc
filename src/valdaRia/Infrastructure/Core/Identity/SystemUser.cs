// Stand-in for the sign-in service: the signed-in user is read from the "SystemUser" settings.
using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Infrastructure.Core.Identity;

public class SystemUser : ISystemUser
{
    public string UserId { get; set; }
    public string CompanyCode { get; set; }
    public int AccessLevel { get; set; }
}
