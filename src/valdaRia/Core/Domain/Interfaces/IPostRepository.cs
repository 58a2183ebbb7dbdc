/*
 * Lists the Post records for one sub-district code.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IPostRepository
{
    Task<List<Post>> GetPosts(string subDistrictCode);
}
