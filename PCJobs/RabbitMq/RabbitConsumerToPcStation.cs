/*
 * Builds the consumer side of a PC station's queue from the host, port, credentials and virtual
 * host that RabbitProducerToPcStation.GetOptions gives for the same host, so both sides reach one
 * broker.
 */
using BRARENEX.Framework.RabbitMQ;
using BRARENEX.Framework.RabbitMQ.RabbitMQ;

namespace PCJobs.RabbitMq
{
    /// <summary>
    /// 本机队列的消费者：与 RabbitProducerToPcStation 同一服务器、账号和虚拟主机，
    /// 队列声明与生产者一致（非持久、自动删除），消息由 ConsumerHandler 手动确认
    /// </summary>
    public class RabbitConsumerToPcStation
    {
        public RabbitConsumerOptions rabbitConsumerOptions { get; }

        public RabbitMQConsumer Consumer { get; }

        public RabbitConsumerToPcStation(string host)
        {
            var producerOptions = RabbitProducerToPcStation.GetOptions(host);
            // Redeclaring a queue with different durable or auto-delete flags is refused by the
            // broker. Manual ack with a fetch count of one hands out one unacknowledged message at
            // a time.
            rabbitConsumerOptions = new RabbitConsumerOptions()
            {
                Hosts = producerOptions.Hosts,
                Port = producerOptions.Port,
                UserName = producerOptions.UserName,
                Password = producerOptions.Password,
                VirtualHost = producerOptions.VirtualHost,
                AutoDelete = true,
                Durable = false,
                AutoAck = false,
                FetchCount = 1
            };
            Consumer = new RabbitMQConsumer(rabbitConsumerOptions);
        }
    }
}
