// Stand-in for the queue framework BRARENEX.Framework.RabbitMQ, which is not served: only the
// members that PCJobs calls, each handing on to RabbitMQ.Client.
using BRARENEX.Framework.RabbitMQ.Integration;
using BRARENEX.Framework.RabbitMQ.Integration.MQEventArgs;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BRARENEX.Framework.RabbitMQ
{
    /// <summary>
    /// Where the broker is and how to log in.
    /// </summary>
    public class RabbitBaseOptions
    {
        public string[] Hosts { get; set; }
        public int Port { get; set; } = 5672;
        public string UserName { get; set; }
        public string Password { get; set; }
        public string VirtualHost { get; set; } = "/";
        public Dictionary<string, object> Arguments { get; set; }
        public bool Durable { get; set; }
        public bool AutoDelete { get; set; }

        internal IConnection CreateConnection()
        {
            var factory = new ConnectionFactory
            {
                Port = Port,
                UserName = UserName,
                Password = Password,
                VirtualHost = VirtualHost,
                AutomaticRecoveryEnabled = true
            };
            var connection = factory.CreateConnection(Hosts.ToList());
            // Closed when its application domain is unloaded or its process exits: under Mono
            // their threads can't end while one still reads from the broker.
            EventHandler abort = (s, e) => connection.Abort();
            AppDomain.CurrentDomain.DomainUnload += abort;
            AppDomain.CurrentDomain.ProcessExit += abort;
            return connection;
        }
    }

    public class RabbitProducerOptions : RabbitBaseOptions
    {
        /// <summary>
        /// Producers the pool opens at start.
        /// </summary>
        public int InitializeCount { get; set; } = 1;
    }

    public class RabbitConsumerOptions : RabbitBaseOptions
    {
        public bool AutoAck { get; set; }
        public ushort FetchCount { get; set; } = 1;
    }
}

namespace BRARENEX.Framework.RabbitMQ.Integration
{
    public class QueueOptions
    {
        public Dictionary<string, object> Arguments { get; set; }
        public bool AutoDelete { get; set; }
        public bool Durable { get; set; }
        /// <summary>
        /// 1 non-persistent, 2 persistent.
        /// </summary>
        public int DeliveryMode { get; set; } = 1;
    }

    public class ConsumeQueueOptions : QueueOptions
    {
        public bool AutoAck { get; set; }
        public ushort FetchCount { get; set; } = 1;
    }

    /// <summary>
    /// Producers share one connection, each with its own channel; a rented producer is used by
    /// one caller until it is returned.
    /// </summary>
    public class BaseProducerPool
    {
        private readonly IConnection _connection;
        private readonly ConcurrentBag<RabbitMQ.RabbitMQProducer> _producers = new ConcurrentBag<RabbitMQ.RabbitMQProducer>();

        public BaseProducerPool(RabbitProducerOptions options)
        {
            _connection = options.CreateConnection();
            for (int i = 0; i < options.InitializeCount; i++)
            {
                _producers.Add(new RabbitMQ.RabbitMQProducer(_connection.CreateModel()));
            }
        }

        public RabbitMQ.RabbitMQProducer RentProducer()
        {
            return _producers.TryTake(out var producer) && producer.IsOpen ? producer : new RabbitMQ.RabbitMQProducer(_connection.CreateModel());
        }

        public void ReturnProducer(RabbitMQ.RabbitMQProducer producer)
        {
            _producers.Add(producer);
        }
    }
}

namespace BRARENEX.Framework.RabbitMQ.Integration.MQEventArgs
{
    /// <summary>
    /// One received message: its text, and Commit to acknowledge it.
    /// </summary>
    public class RecieveResult
    {
        private readonly IModel _channel;
        private readonly ulong _deliveryTag;

        public RecieveResult(IModel channel, BasicDeliverEventArgs args)
        {
            _channel = channel;
            _deliveryTag = args.DeliveryTag;
            Body = Encoding.UTF8.GetString(args.Body.ToArray());
        }

        public string Body { get; }

        public void Commit()
        {
            _channel.BasicAck(_deliveryTag, false);
        }
    }
}

namespace BRARENEX.Framework.RabbitMQ.RabbitMQ
{
    public class RabbitMQProducer
    {
        private readonly IModel _channel;

        public RabbitMQProducer(IModel channel)
        {
            _channel = channel;
        }

        internal bool IsOpen => _channel.IsOpen;

        /// <summary>
        /// Declares the queue with the given options, then publishes each message to it.
        /// </summary>
        public void Publish(string queue, string[] messages, QueueOptions options)
        {
            _channel.QueueDeclare(queue, options.Durable, false, options.AutoDelete, options.Arguments);
            var props = _channel.CreateBasicProperties();
            props.DeliveryMode = (byte)options.DeliveryMode;
            foreach (var message in messages)
            {
                _channel.BasicPublish("", queue, props, Encoding.UTF8.GetBytes(message));
            }
        }
    }

    public class RabbitMQConsumer
    {
        private readonly RabbitConsumerOptions _options;
        private IConnection _connection;

        public RabbitMQConsumer(RabbitConsumerOptions options)
        {
            _options = options;
        }

        /// <summary>
        /// Declares the queue with the configured options and calls handler for each message.
        /// </summary>
        public void Listen(string queue, Action<ConsumeQueueOptions> configure, Action<RecieveResult> handler)
        {
            var options = new ConsumeQueueOptions
            {
                AutoAck = _options.AutoAck,
                AutoDelete = _options.AutoDelete,
                Durable = _options.Durable,
                FetchCount = _options.FetchCount
            };
            configure?.Invoke(options);
            if (_connection == null) _connection = _options.CreateConnection();
            var channel = _connection.CreateModel();
            channel.QueueDeclare(queue, options.Durable, false, options.AutoDelete, options.Arguments);
            channel.BasicQos(0, options.FetchCount, false);
            var consumer = new EventingBasicConsumer(channel);
            consumer.Received += (sender, args) => handler(new RecieveResult(channel, args));
            channel.BasicConsume(queue, options.AutoAck, consumer);
        }
    }
}
