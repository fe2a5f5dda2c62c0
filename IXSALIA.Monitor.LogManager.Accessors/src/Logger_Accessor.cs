/*
 * Gives test code access to the non-public static members of the Logger class in the
 * IXSALIA.Monitor.LogManager assembly through reflection. A static constructor binds one
 * PrivateType to that class. Every static wrapper then forwards to the PrivateType, naming the
 * target member and giving its parameter types, and casts the returned object to the declared
 * type. AttachShadow covers instance access by wrapping an existing object in a PrivateObject that
 * is tied to the same PrivateType.
 */
namespace IXSALIA.Monitor.LogManager
{
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;


    [Shadowing("IXSALIA.Monitor.LogManager.Logger")]
    public class Logger_Accessor : BaseShadow
    {
        protected static PrivateType m_privateType;

        #region Class Constructor

        static Logger_Accessor()
        {
            // The assembly name, version and type name are resolved at run time, not checked at
            // build, so they must match the target exactly or the first use of this class breaks.
            m_privateType = new PrivateType("IXSALIA.Monitor.LogManager, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null", "IXSALIA.Monitor.LogManager.Logger");
        }
        #endregion

        #region Constructors

        public Logger_Accessor(PrivateObject a)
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

        public static Logger_Accessor AttachShadow(object a)
        {
            // Pairing the given object with m_privateType makes later instance calls resolve
            // against Logger, so the object passed in should be a Logger.
            return new Logger_Accessor(new PrivateObject(a, m_privateType));
        }

        [Shadowing("GetLogRoot@0")]
        public static string GetLogRoot()
        {
            // An empty Type array selects the parameterless overload of GetLogRoot, and the empty
            // argument array matches it.
            Type[] t = new Type[0];

            object[] i = new object[0];

            return (string)m_privateType.InvokeStatic("GetLogRoot", t, i);
        }

        [Shadowing("CreateDir@1")]
        public static void CreateDir(string name)
        {
            Type[] t = new Type[1];
            object[] i = new object[1];

            // The Type array picks the overload to call, and i carries the actual argument at the
            // same position, here the single string name.
            t[0] = typeof(string);

            i[0] = name;

            m_privateType.InvokeStatic("CreateDir", t, i);
        }

        [Shadowing("ConvertToPath@1")]
        public static string ConvertToPath(string name)
        {
            Type[] t = new Type[1];
            object[] i = new object[1];

            t[0] = typeof(string);

            i[0] = name;

            return (string)m_privateType.InvokeStatic("ConvertToPath", t, i);
        }

        [Shadowing("CreateAppender@1")]
        public static log4net.Appender.IAppender CreateAppender(string repositoryName)
        {
            Type[] t = new Type[1];
            object[] i = new object[1];

            t[0] = typeof(string);

            i[0] = repositoryName;

            // The result is cast directly, so a returned object that is not an IAppender throws
            // InvalidCastException here rather than inside Logger.
            return (log4net.Appender.IAppender)m_privateType.InvokeStatic("CreateAppender", t, i);
        }

        [Shadowing("Get@1")]
        public static log4net.ILog Get(string name)
        {
            Type[] t = new Type[1];
            object[] i = new object[1];

            t[0] = typeof(string);

            i[0] = name;

            return (log4net.ILog)m_privateType.InvokeStatic("Get", t, i);
        }

        #endregion
        #region Fields
        [Shadowing("logRoot")]
        public static string logRoot
        {
            get
            {
                // Reads the private static field directly. The setter below writes the same field,
                // so later calls into Logger see the new value.
                return (string)m_privateType.GetStaticField("logRoot");
            }
            set
            {
                m_privateType.SetStaticField("logRoot", value);
            }
        }

        [Shadowing("LOG_PATTERN")]
        public static string LOG_PATTERN
        {
            get
            {
                // LOG_PATTERN and ConfigDriveKey have only getters here, so tests can read these
                // fields through this class but not change them.
                return (string)m_privateType.GetStaticField("LOG_PATTERN");
            }
        }

        [Shadowing("ConfigDriveKey")]
        public static string ConfigDriveKey
        {
            get
            {
                return (string)m_privateType.GetStaticField("ConfigDriveKey");
            }
        }

        #endregion
    }
}
