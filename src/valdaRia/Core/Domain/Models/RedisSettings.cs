/*
 * Redis connection string plus CompanyCacheTtlSeconds, which stays null unless set.
 */
namespace valdaRia.Core.Domain.Models;

public class RedisSettings
{
    public string ConnectionString { get; set; }
    public int? CompanyCacheTtlSeconds { get; set; }
}
