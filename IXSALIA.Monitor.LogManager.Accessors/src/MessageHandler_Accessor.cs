/*
 * Lets tests drive the non-public instance members of MessageHandler through reflection. A static
 * constructor binds a PrivateType to the target type. AttachShadow then wraps a real handler in a
 * PrivateObject, and each instance wrapper forwards to it through the inherited m_privateObject by
 * member name and parameter types. The class also implements IMessageConsumer and IDisposable, so
 * it can stand where those interfaces are expected while every call still lands on the wrapped
 * handler.
 */
namespace IXSALIA.Monitor.LogManager
{
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Utilities.Logging;
using RabbitMQ.Client;
using log4net;


    [Shadowing("IXSALIA.Monitor.LogManager.MessageHandler")]
    public class MessageHandler_Accessor : BaseShadow, IMessageConsumer, IDisposable
    {
        protected static PrivateType m_privateType;

        #region Class Constructor

        static MessageHandler_Accessor()
        {
            m_privateType = new PrivateType("IXSALIA.Monitor.LogManager, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "IXSALIA.Monitor.LogManager.MessageHandler");
        }
        #endregion

        #region Constructors

        public MessageHandler_Accessor(PrivateObject a)
            : base(a)
        {
        }

        #endregion

        #region Properties

        public static PrivateType ShadowedType
        {
            get
            {
                return m_privateType;
            }
        }

        #endregion

        #region Methods

        public static MessageHandler_Accessor AttachShadow(object a)
        {
            return new MessageHandler_Accessor(new PrivateObject(a, m_privateType));
        }

        [Shadowing("ConsumeMessage@3")]
        public void ConsumeMessage(Message message, global::RabbitMQ.Client.IModel channel, DeliveryHeader header)
        {
            // The three types are listed in the same order as the parameters of ConsumeMessage, so
            // reflection finds that exact overload.
            Type[] t = new Type[3];
            object[] i = new object[3];

            t[0] = typeof(Message);
            t[1] = typeof(global::RabbitMQ.Client.IModel);
            t[2] = typeof(DeliveryHeader);

            i[0] = message;
            i[1] = channel;
            i[2] = header;

            // Invoke acts on the wrapped object, so only a shadow built from a PrivateObject
            // around a real handler reaches one.
            m_privateObject.Invoke("ConsumeMessage", t, i);
        }

        [Shadowing("write@3")]
        public void write(LogType level, string message, log4net.ILog logger)
        {
            Type[] t = new Type[3];
            object[] i = new object[3];

            t[0] = typeof(LogType);
            t[1] = typeof(string);
            t[2] = typeof(log4net.ILog);

            i[0] = level;
            i[1] = message;
            i[2] = logger;

            // level is boxed into the argument array, and the LogType entry in t keeps the enum
            // overload selected.
            m_privateObject.Invoke("write", t, i);
        }
        [Shadowing("Dispose@0")]
        public void Dispose()
        {
            // Both Dispose wrappers call a method named Dispose. Only the Type array differs,
            // empty here and one bool below, and that difference picks the parameterless or the
            // bool overload.
            Type[] t = new Type[0];

            object[] i = new object[0];

            m_privateObject.Invoke("Dispose", t, i);
        }

        [Shadowing("Dispose@1")]
        public void Dispose(bool disposing)
        {
            Type[] t = new Type[1];
            object[] i = new object[1];

            t[0] = typeof(bool);

            i[0] = disposing;

            // disposing is passed through unchanged, so tests can exercise either branch of the
            // handler's Dispose(bool) directly.
            m_privateObject.Invoke("Dispose", t, i);
        }

        #endregion
        #region Fields
        [Shadowing("disposed")]
        public bool disposed
        {
            get
            {
                // Reads the handler's private disposed flag. Setting it alters the real object's
                // state, for example marking it disposed without running Dispose.
                return (bool)m_privateObject.GetField("disposed");
            }
            set
            {
                m_privateObject.SetField("disposed", value);
            }
        }

        #endregion
    }
}
