/*
 * Builds the list of AutoMapper profiles the generator registers, which holds one
 * domain-to-view-model mapping profile instance.
 */
using AutoMapper;
using System.Collections.Generic;

namespace valdaRia.Core.Generator.AutoMapper
{
    public static class GeneratorAutoMapperConfiguration
    {
        public static List<Profile> RegisterMappings()
        {
            return new List<Profile>()
            {
                new DomainToViewModelMappingProfile(),
            };
        }
    }
}
