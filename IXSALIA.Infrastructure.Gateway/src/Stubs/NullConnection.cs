/*
 * NullConnection implements IConnection with no broker behind it, so it can be passed wherever an
 * IConnection is expected. Its close, abort and handler methods do nothing, its properties return
 * fixed placeholder values, and CreateModel hands out a new NullModel on each call. Three property
 * getters throw NotImplementedException instead of returning a value.
 */
namespace IXSALIA.Infrastructure.Gateway.Stubs
{
    using System;
    using System.Collections.Generic;
    using RabbitMQ.Client;
    using RabbitMQ.Client.Events;

    public class NullConnection : IConnection
    {
        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region IConnection Members

        public void Abort(ushort reasonCode, string reasonText, int timeout)
        {
        }

        public void Abort(int timeout)
        {
        }

        public void Abort(ushort reasonCode, string reasonText)
        {
        }

        public void Abort()
        {
        }

        /// <summary>
        /// The getter returns true whatever was assigned, because the setter discards its value.
        /// </summary>
        public bool AutoClose
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        /// <summary>
        /// None of these events is raised anywhere in this class, so handlers attached to them are
        /// never called.
        /// </summary>
        public event EventHandler<CallbackExceptionEventArgs> CallbackException;
        public event EventHandler<ConnectionBlockedEventArgs> ConnectionBlocked;
        public event EventHandler<ConnectionRecoveryErrorEventArgs> ConnectionRecoveryError;
        public event EventHandler<EventArgs> ConnectionUnblocked;
        public event EventHandler<EventArgs> RecoverySucceeded;
        public ushort ChannelMax
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// A new empty dictionary is built on every read, so entries added to the returned instance
        /// are not kept.
        /// </summary>
        public IDictionary<string, object> ClientProperties
        {
            get
            {
                return new Dictionary<string, object>();
            }
        }

        public string ClientProvidedName
        {
            get
            {
                return null;
            }
        }

        public ConsumerWorkService ConsumerWorkService
        {
            get
            {
                return null;
            }
        }

        public int LocalPort
        {
            get
            {
                return 0;
            }
        }

        public int RemotePort
        {
            get
            {
                return 0;
            }
        }

        public void HandleConnectionBlocked(string reason)
        {
        }

        public void HandleConnectionUnblocked()
        {
        }

        /// <summary>
        /// The Close overloads are empty, so the Close(1, ...) calls in GatewayFactory.Dispose
        /// complete here without raising AlreadyClosedException.
        /// </summary>
        public void Close(ushort reasonCode, string reasonText, int timeout)
        {
        }

        public void Close(int timeout)
        {
        }

        public void Close(ushort reasonCode, string reasonText)
        {
        }

        public void Close()
        {
        }

        /// <summary>
        /// Each read builds a new ShutdownEventArgs with initiator Application, code 200 and text
        /// "test", even though IsOpen reports true.
        /// </summary>
        public ShutdownEventArgs CloseReason
        {
            get
            {
                return new ShutdownEventArgs(ShutdownInitiator.Application, 200, "test");
            }
        }
        public event EventHandler<ShutdownEventArgs> ConnectionShutdown;

        /// <summary>
        /// Each call returns a separate NullModel, so RabbitAdmin can dispose one channel per
        /// declaration without affecting the others.
        /// </summary>
        public IModel CreateModel()
        {
            return new NullModel();
        }

        public AmqpTcpEndpoint Endpoint
        {
            get
            {
                return new AmqpTcpEndpoint();
            }
        }

        public uint FrameMax
        {
            get
            {
                return 1;
            }
        }

        public ushort Heartbeat
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// The result stays true after Close or Abort, since neither one changes any state.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return true;
            }
        }

        public AmqpTcpEndpoint[] KnownHosts
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Reading this property, ServerProperties or ShutdownReport throws
        /// NotImplementedException.
        /// </summary>
        public IProtocol Protocol
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public IDictionary<string, object> ServerProperties
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public IList<ShutdownReportEntry> ShutdownReport
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
        #endregion
    }
}
