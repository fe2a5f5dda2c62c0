/*
 * Declares a serializable exception type built only from a message string.
 */
using System;

namespace IXSALIA.Utitlities.Common
{
    [Serializable]
    public class FakeException : Exception
    {
        public FakeException(string message) :
            base(message)
        {
        }
    }
}
