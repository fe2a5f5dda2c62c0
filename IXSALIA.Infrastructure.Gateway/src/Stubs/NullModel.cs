/*
 * An IModel stub that stands in for a channel when converters and argument checks are tested
 * without a broker. Its events are declared but never raised. Its state properties describe an
 * open channel, number 1, with no close reason. Void methods do nothing. Queries return zero or
 * null, or a QueueDeclareOk echoing the queue name with zero counts. Confirm waits report success.
 */
namespace IXSALIA.Infrastructure.Gateway.Stubs
{
    using System;
    using System.Collections.Generic;
    using RabbitMQ.Client;
    using RabbitMQ.Client.Events;

    /// <summary>
    /// Channel that never contacts a broker: every method does nothing and returns an empty
    /// result, except CreateBasicProperties, which gives real properties so converters run on it.
    /// </summary>
    public class NullModel : IModel
    {
        /// <summary>
        /// None of these events is ever raised, so handlers attached to them never run.
        /// </summary>
        public event EventHandler<BasicAckEventArgs> BasicAcks;
        public event EventHandler<BasicNackEventArgs> BasicNacks;
        public event EventHandler<EventArgs> BasicRecoverOk;
        public event EventHandler<BasicReturnEventArgs> BasicReturn;
        public event EventHandler<CallbackExceptionEventArgs> CallbackException;
        public event EventHandler<FlowControlEventArgs> FlowControl;
        public event EventHandler<ShutdownEventArgs> ModelShutdown;

        /// <summary>
        /// A fixed channel number of 1.
        /// </summary>
        public int ChannelNumber { get { return 1; } }
        /// <summary>
        /// There is no close reason, consistent with IsOpen returning true.
        /// </summary>
        public ShutdownEventArgs CloseReason { get { return null; } }
        /// <summary>
        /// These two auto-properties simply hold whatever is set on them.
        /// </summary>
        public TimeSpan ContinuationTimeout { get; set; }
        public IBasicConsumer DefaultConsumer { get; set; }
        public bool IsClosed { get { return false; } }
        public bool IsOpen { get { return true; } }
        public ulong NextPublishSeqNo { get { return 0; } }

        public IBasicProperties CreateBasicProperties()
        {
            // The client library's concrete properties class, so a converter can set ContentType
            // and ContentEncoding and read them back.
            return new RabbitMQ.Client.Framing.BasicProperties();
        }

        /// <summary>
        /// There is no publish batch; a caller that uses the result would get null.
        /// </summary>
        public IBasicPublishBatch CreateBasicPublishBatch() { return null; }
        public void Abort() { }
        public void Abort(ushort replyCode, string replyText) { }
        public void BasicAck(ulong deliveryTag, bool multiple) { }
        public void BasicCancel(string consumerTag) { }
        /// <summary>
        /// Echoes the consumer tag it was given. The consumer is never called, so nothing is ever
        /// delivered.
        /// </summary>
        public string BasicConsume(string queue, bool autoAck, string consumerTag, bool noLocal, bool exclusive, IDictionary<string, object> arguments, IBasicConsumer consumer) { return consumerTag; }
        /// <summary>
        /// Null is the same result an empty queue gives, so a loop that reads until null stops at
        /// once.
        /// </summary>
        public BasicGetResult BasicGet(string queue, bool autoAck) { return null; }
        public void BasicNack(ulong deliveryTag, bool multiple, bool requeue) { }
        public void BasicPublish(string exchange, string routingKey, bool mandatory, IBasicProperties basicProperties, byte[] body) { }
        public void BasicQos(uint prefetchSize, ushort prefetchCount, bool global) { }
        public void BasicRecover(bool requeue) { }
        public void BasicRecoverAsync(bool requeue) { }
        public void BasicReject(ulong deliveryTag, bool requeue) { }
        public void Close() { }
        public void Close(ushort replyCode, string replyText) { }
        public void ConfirmSelect() { }
        public uint ConsumerCount(string queue) { return 0; }
        public void Dispose() { }
        public void ExchangeBind(string destination, string source, string routingKey, IDictionary<string, object> arguments) { }
        public void ExchangeBindNoWait(string destination, string source, string routingKey, IDictionary<string, object> arguments) { }
        public void ExchangeDeclare(string exchange, string type, bool durable, bool autoDelete, IDictionary<string, object> arguments) { }
        public void ExchangeDeclareNoWait(string exchange, string type, bool durable, bool autoDelete, IDictionary<string, object> arguments) { }
        public void ExchangeDeclarePassive(string exchange) { }
        public void ExchangeDelete(string exchange, bool ifUnused) { }
        public void ExchangeDeleteNoWait(string exchange, bool ifUnused) { }
        public void ExchangeUnbind(string destination, string source, string routingKey, IDictionary<string, object> arguments) { }
        public void ExchangeUnbindNoWait(string destination, string source, string routingKey, IDictionary<string, object> arguments) { }
        public uint MessageCount(string queue) { return 0; }
        public void QueueBind(string queue, string exchange, string routingKey, IDictionary<string, object> arguments) { }
        public void QueueBindNoWait(string queue, string exchange, string routingKey, IDictionary<string, object> arguments) { }
        /// <summary>
        /// Echoes the queue name with 0 messages and 0 consumers.
        /// </summary>
        public QueueDeclareOk QueueDeclare(string queue, bool durable, bool exclusive, bool autoDelete, IDictionary<string, object> arguments) { return new QueueDeclareOk(queue, 0, 0); }
        public void QueueDeclareNoWait(string queue, bool durable, bool exclusive, bool autoDelete, IDictionary<string, object> arguments) { }
        public QueueDeclareOk QueueDeclarePassive(string queue) { return new QueueDeclareOk(queue, 0, 0); }
        public uint QueueDelete(string queue, bool ifUnused, bool ifEmpty) { return 0; }
        public void QueueDeleteNoWait(string queue, bool ifUnused, bool ifEmpty) { }
        public uint QueuePurge(string queue) { return 0; }
        public void QueueUnbind(string queue, string exchange, string routingKey, IDictionary<string, object> arguments) { }
        public void TxCommit() { }
        public void TxRollback() { }
        public void TxSelect() { }
        /// <summary>
        /// Every confirm wait succeeds at once, and the timed-out flag is always false.
        /// </summary>
        public bool WaitForConfirms() { return true; }
        public bool WaitForConfirms(TimeSpan timeout) { return true; }
        public bool WaitForConfirms(TimeSpan timeout, out bool timedOut) { timedOut = false; return true; }
        /// <summary>
        /// Never throws, since nothing is ever unconfirmed.
        /// </summary>
        public void WaitForConfirmsOrDie() { }
        public void WaitForConfirmsOrDie(TimeSpan timeout) { }
    }
}
