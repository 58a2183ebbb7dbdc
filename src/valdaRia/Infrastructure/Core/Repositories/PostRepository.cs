using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class PostRepository(ValdaRiaDbContext context) : IPostRepository
{
    public Task<List<Post>> GetPosts(string subDistrictCode) =>
        context.Posts.Where(p => p.SubDistrictCode == subDistrictCode).OrderBy(p => p.PostCode).ToListAsync();
}
