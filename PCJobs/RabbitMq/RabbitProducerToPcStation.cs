/*
 * Publishes string messages to RabbitMQ queues through a pool of producers bound to a single host.
 * GetOptions builds the pool settings: port 5672, credentials from ConfigManager, a fixed virtual
 * host, non-durable auto-deleting queues and three initial producers. The constructor hands these
 * settings to BaseProducerPool. Publish rents a producer, sends one message with its own queue
 * arguments, and then gives the producer back.
 */
using BRARENEX.Framework.RabbitMQ;
using BRARENEX.Framework.RabbitMQ.Integration;
using System.Collections.Generic;

namespace PCJobs.RabbitMq
{
    public class RabbitProducerToPcStation : BaseProducerPool
    {
        internal static RabbitProducerOptions GetOptions(string host)
        {

            string[] hosts = new string[] { host };
            int port = 5672;
            string userName = ConfigManager.RabbitmqUser;
            string password = ConfigManager.RabbitmqPassword;
            string virtualHost = "CorrectCommonVirtualhost";
            Dictionary<string, object> x_arguments = new Dictionary<string, object>()
            {
                ["x-queue-type"] = "classic"
            };

            // Multiplying by 1000 gives milliseconds: 2400 * 1000 = 2,400,000 (40 minutes) and
            // 3600 * 1000 = 3,600,000 (60 minutes).
            int messageTTL = 2400 * 1000;
            int expires = 3600 * 1000;

            // Each call builds a new dictionary, so these Add calls cannot hit a key that is
            // already there.
            x_arguments.Add("message-ttl", messageTTL);
            x_arguments.Add("expires", expires);

            var options = new RabbitProducerOptions()
            {
                Hosts = hosts,
                Password = password,
                Port = port,
                UserName = userName,
                VirtualHost = virtualHost,
                Arguments = x_arguments,
                Durable = false,
                AutoDelete = true,

                InitializeCount = 3,
            };
            return options;
        }

        public RabbitProducerToPcStation(string host) : base(GetOptions(host))
        {

        }

        public bool Publish(string msg, string queue)
        {
           
            // The producer is rented before the try block, so if renting throws, there is nothing
            // to return.
            var mqProducer = base.RentProducer();

            Dictionary<string, object> argumnets = new Dictionary<string, object>();
            // These arguments apply to this publish only: 1,800,000 ms (30 minutes) for
            // x-message-ttl and 2,400,000 ms (40 minutes) for x-expires.
            argumnets.Add("x-message-ttl", 1800 * 1000);
            argumnets.Add("x-expires", 2400 * 1000);

            try
            {
                mqProducer.Publish(queue,
                new string[] { msg }, new QueueOptions
                {
                    Arguments = argumnets,
                    AutoDelete = true,
                    Durable = false,
                    DeliveryMode = 1,
                });
            }
            finally
            {
                // The producer goes back to the pool even when the publish throws.
                base.ReturnProducer(mqProducer);
            }

            // The method returns true whenever Publish does not throw; a failure shows up as an
            // exception, never as false.
            return true;
        }
    }
}
