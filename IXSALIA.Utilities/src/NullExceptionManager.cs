/*
 * Do-nothing IExceptionManager: both overloads ignore their arguments and always return true, for
 * use where nothing should be logged or sent.
 */
using System;
using IXSALIA.Utilities.Logging;

namespace IXSALIA.Utilities
{
    public class NullExceptionManager : IExceptionManager
    {
        #region IExceptionManager Members

        public bool ManageException(Exception ex)
        {
            return true;
        }

        public bool ManageException(Exception ex, LogType loglevel)
        {
            return true;
        }

        #endregion
    }
}
