// Stand-in for the EventBus library (not served by any registry): an IEventBus over RabbitMQ
// (RabbitMQ.Client 7). One durable direct exchange; routing key = event class name; JSON body
// (Newtonsoft.Json); one durable queue per subscription named event class name + suffix.
using System.Collections.Concurrent;
using System.Text;
using EventBus.Abstractions;
using EventBus.Events;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace EventBus;

public sealed class RabbitMqEventBus : IEventBus, IAsyncDisposable
{
    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
    };

    private readonly IServiceScopeFactory scopeFactory;
    private readonly ILogger<RabbitMqEventBus> logger;
    private readonly ConnectionFactory connectionFactory;
    private readonly string exchangeName;
    private readonly SemaphoreSlim gate = new(1, 1);
    private readonly SemaphoreSlim publishGate = new(1, 1);
    private readonly ConcurrentDictionary<string, IChannel> consumerChannels = new();
    private IConnection? connection;
    private IChannel? publishChannel;
    private IChannel? confirmChannel;

    public RabbitMqEventBus(IServiceScopeFactory scopeFactory, ILogger<RabbitMqEventBus> logger, string amqpUri, string exchangeName)
    {
        this.scopeFactory = scopeFactory;
        this.logger = logger;
        this.exchangeName = exchangeName;
        connectionFactory = new ConnectionFactory
        {
            Uri = new Uri(amqpUri),
            ClientProvidedName = $"valdaRia-{exchangeName}",
            AutomaticRecoveryEnabled = true,
        };
    }

    public async Task PublishAsync(IntegrationEvent @event, bool waitForConfirm = false, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(@event);
        var eventName = @event.GetType().Name;
        var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(@event, @event.GetType(), JsonSettings));
        var properties = new BasicProperties
        {
            ContentType = "application/json",
            DeliveryMode = DeliveryModes.Persistent,
            MessageId = @event.Id.ToString(),
            Type = eventName,
        };

        var channel = await GetPublishChannelAsync(waitForConfirm, cancellationToken);
        await publishGate.WaitAsync(cancellationToken);
        try
        {
            // On a channel with confirmation tracking this awaits the broker's ack and throws on a nack.
            await channel.BasicPublishAsync(exchangeName, eventName, false, properties, body, cancellationToken);
        }
        finally
        {
            publishGate.Release();
        }

        logger.LogDebug("Published {EventName} {EventId} to {Exchange}", eventName, @event.Id, exchangeName);
    }

    public async Task SubscribeAsync<TEvent, THandler>(string suffix)
        where TEvent : IntegrationEvent
        where THandler : IIntegrationEventHandler<TEvent>
    {
        var eventName = typeof(TEvent).Name;
        var queueName = eventName + suffix;
        if (consumerChannels.ContainsKey(queueName))
        {
            return;
        }

        var conn = await GetConnectionAsync(CancellationToken.None);
        var channel = await conn.CreateChannelAsync();
        if (!consumerChannels.TryAdd(queueName, channel))
        {
            await channel.DisposeAsync();
            return;
        }

        await channel.ExchangeDeclareAsync(exchangeName, ExchangeType.Direct, durable: true, autoDelete: false);
        await channel.QueueDeclareAsync(queueName, durable: true, exclusive: false, autoDelete: false);
        await channel.QueueBindAsync(queueName, exchangeName, eventName);
        await channel.BasicQosAsync(0, 1, false);

        var consumer = new AsyncEventingBasicConsumer(channel);
        consumer.ReceivedAsync += async (_, delivery) =>
        {
            var json = Encoding.UTF8.GetString(delivery.Body.Span);
            TEvent? @event;
            try
            {
                @event = JsonConvert.DeserializeObject<TEvent>(json, JsonSettings);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Dropping unreadable {EventName} message from {Queue}", eventName, queueName);
                await channel.BasicNackAsync(delivery.DeliveryTag, false, false);
                return;
            }

            if (@event is null)
            {
                logger.LogError("Dropping empty {EventName} message from {Queue}", eventName, queueName);
                await channel.BasicNackAsync(delivery.DeliveryTag, false, false);
                return;
            }

            try
            {
                await using var scope = scopeFactory.CreateAsyncScope();
                var handler = (IIntegrationEventHandler<TEvent>?)scope.ServiceProvider.GetService(typeof(THandler))
                    ?? scope.ServiceProvider.GetRequiredService<IIntegrationEventHandler<TEvent>>();
                await handler.Handle(@event);
                await channel.BasicAckAsync(delivery.DeliveryTag, false);
            }
            catch (Exception ex)
            {
                // A failed message is given back once; failing again, it is dropped.
                var requeue = !delivery.Redelivered;
                logger.LogError(ex, "Handling {EventName} {EventId} from {Queue} failed (requeue: {Requeue})", eventName, @event.Id, queueName, requeue);
                await channel.BasicNackAsync(delivery.DeliveryTag, false, requeue);
            }
        };

        await channel.BasicConsumeAsync(queueName, autoAck: false, consumer);
        logger.LogInformation("Subscribed {EventName} on queue {Queue}", eventName, queueName);
    }

    private async Task<IConnection> GetConnectionAsync(CancellationToken cancellationToken)
    {
        if (connection is not null)
        {
            return connection;
        }

        await gate.WaitAsync(cancellationToken);
        try
        {
            if (connection is null)
            {
                var conn = await connectionFactory.CreateConnectionAsync(cancellationToken);
                await using (var channel = await conn.CreateChannelAsync(cancellationToken: cancellationToken))
                {
                    await channel.ExchangeDeclareAsync(exchangeName, ExchangeType.Direct, durable: true, autoDelete: false, cancellationToken: cancellationToken);
                }

                connection = conn;
            }

            return connection;
        }
        finally
        {
            gate.Release();
        }
    }

    private async Task<IChannel> GetPublishChannelAsync(bool confirm, CancellationToken cancellationToken)
    {
        var existing = confirm ? confirmChannel : publishChannel;
        if (existing is not null)
        {
            return existing;
        }

        var conn = await GetConnectionAsync(cancellationToken);
        await gate.WaitAsync(cancellationToken);
        try
        {
            if (confirm)
            {
                confirmChannel ??= await conn.CreateChannelAsync(
                    new CreateChannelOptions(publisherConfirmationsEnabled: true, publisherConfirmationTrackingEnabled: true),
                    cancellationToken);
                return confirmChannel;
            }

            publishChannel ??= await conn.CreateChannelAsync(cancellationToken: cancellationToken);
            return publishChannel;
        }
        finally
        {
            gate.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var channel in consumerChannels.Values)
        {
            await channel.DisposeAsync();
        }

        consumerChannels.Clear();
        if (publishChannel is not null)
        {
            await publishChannel.DisposeAsync();
        }

        if (confirmChannel is not null)
        {
            await confirmChannel.DisposeAsync();
        }

        if (connection is not null)
        {
            await connection.DisposeAsync();
        }
    }
}
