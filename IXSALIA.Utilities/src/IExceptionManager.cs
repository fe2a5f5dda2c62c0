/*
 * Contract for handling an exception, where the bool reports whether handling succeeded.
 */
using System;
using IXSALIA.Utilities.Logging;

namespace IXSALIA.Utilities
{
    public interface IExceptionManager
    {
        bool ManageException(Exception ex);

        bool ManageException(Exception ex, LogType loglevel);
    }
}
