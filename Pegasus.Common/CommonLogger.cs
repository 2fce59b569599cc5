/*
 * Points Serilog's global logger at the console and hands out Microsoft loggers over it. Run
 * SetupForSerilog first, or GetCurrent's loggers write nothing.
 */
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;

namespace Pegasus.Common.Utilities
{
    public static class CommonLogger
    {
        public static void SetupForSerilog()
        {
            Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
        }

        public static ILogger<T> GetCurrent<T>()
        {
            // Each call builds a new factory, so callers get a fresh logger every time.
            return new SerilogLoggerFactory().CreateLogger<T>();
        }
    }
}
