/*
 * The logger that the library's caller hands to every accessor.
 */
using System;

namespace PribeRix.Core.Log
{
    public interface ISynotroLogger
    {
        void Error(string message, Exception exception);
        void Warning(string message);
    }
}
