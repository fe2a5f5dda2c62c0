namespace IXSALIA.Infrastructure.Gateway.Stubs
{
    using System.Collections;
    using RabbitMQ.Client;
    using RabbitMQ.Client.Events;

    /// <summary>
    /// Connection that never contacts a broker: every Close and Abort overload does nothing, IsOpen
    /// is always true and CreateModel returns a NullModel, so factory and admin code can run in
    /// tests without a server.
    /// </summary>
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
        public event CallbackExceptionEventHandler CallbackException;
        public ushort ChannelMax
        {
            get
            {
                return 1;
            }
        }

        public IDictionary ClientProperties
        {
            get
            {
                // A new empty table on each read, so anything a caller adds is not kept.
                return new Hashtable();
            }
        }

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

        public ShutdownEventArgs CloseReason
        {
            get
            {
                // Always reports an application-initiated shutdown with code 200, even though
                // IsOpen stays true.
                return new ShutdownEventArgs(ShutdownInitiator.Application, 200, "test");
            }
        }
        public event ConnectionShutdownEventHandler ConnectionShutdown;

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
                // Callers must handle a null KnownHosts.
                return null;
            }
        }

        /// <summary>
        /// Protocol, ServerProperties and ShutdownReport throw NotImplementedException, so code
        /// under test must not read them.
        /// </summary>
        public IProtocol Protocol
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public IDictionary ServerProperties
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public IList ShutdownReport
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
        #endregion
    }
}
