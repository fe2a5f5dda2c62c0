// Stand-in for the old Visual Studio private-accessor base (BaseShadow, ShadowingAttribute) that
// folder 012's accessors derive from; no package serves it. It only keeps the PrivateObject and the
// shadowed names that the accessors hand it.
namespace Microsoft.VisualStudio.TestTools.UnitTesting
{
    using System;

    public abstract class BaseShadow
    {
        protected PrivateObject m_privateObject;

        protected BaseShadow(PrivateObject privateObject)
        {
            m_privateObject = privateObject;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ShadowingAttribute : Attribute
    {
        public ShadowingAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
