// Stand-ins for the services the shell and the engine's host register for the module, as the
// example host registers them: a logger that writes to the console, the activation parameters
// of an engine installation, and an exchanger design provider that attaches no engine.
using System;
using System.IO;
using BelneLia.ActivationDashboard.Infrastructure.Contracts;
using Belnelia.ExchangerDesign.Infrastructure;
using Microsoft.Practices.Composite.Logging;

namespace BelneLia.Visualisation.CommonShell
{
    public class ConsoleLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
        {
            Console.WriteLine("{0} ({1}): {2}", category, priority, message);
        }
    }

    public class ActivationParams : IEDRActivationParams
    {
        private readonly string _installFolder;

        /// <summary>The module joins names to the folder directly, so it is kept ending with a separator.</summary>
        public ActivationParams(string installFolder)
        {
            _installFolder = installFolder.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? installFolder
                : installFolder + Path.DirectorySeparatorChar;
        }

        public string BJacTop()
        {
            return _installFolder;
        }
    }

    /// <summary>Reports the given engine version; no engine application is attached to it.</summary>
    public class ExchangerDesignProvider : IExchangerDesignProvider
    {
        public ExchangerDesignProvider(string engineVersion)
        {
            CompatibleExchangerVersionString = engineVersion;
        }

        public string CompatibleExchangerVersionString { get; private set; }

        public IntPtr GetATVInterface(string objectType, string objectKey)
        {
            return IntPtr.Zero;
        }
    }
}
