/*
 * Integration event wrapping a GenerationJobRequestDto, which the constructor stores in Data.
 */
using valdaRia.Core.Domain.DTOs;
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class GenerationJobRequestEvent : IntegrationEvent
    {
        public GenerationJobRequestDto Data { get; set; }
        public GenerationJobRequestEvent(GenerationJobRequestDto generationJobRequestDto) => Data = generationJobRequestDto;
    }
}
