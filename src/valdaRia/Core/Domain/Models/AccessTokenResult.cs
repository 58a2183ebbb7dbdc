namespace valdaRia.Core.Domain.Models;

public class AccessTokenResult
{
    public string AccessToken { get; set; }
}
