/*
 * Registers a StringLog and a MergedLog wrapped around it as constants in the kernel. It then
 * connects a LoggerFactory, built on a kernel-resolved LoggerAdapter, as Ninject's logger factory.
 */
using Ninject.Core;
using SoldeNex.Net.Core.Log;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    public class LoggerModule : StandardModule
    {
        #region Methods

        public override void Load()
        {
            var stringLog = new StringLog(100);
            var mergedLog = new MergedLog(stringLog);

            // ToConstant makes every injection of these types, such as LogPresenter's StringLog,
            // receive these same instances.
            Bind<MergedLog>().ToConstant(mergedLog);
            Bind<StringLog>().ToConstant(stringLog);

            var loggerAdapter = Kernel.Get<LoggerAdapter>();
            Kernel.Components.Connect<Ninject.Core.Logging.ILoggerFactory>(new LoggerFactory(loggerAdapter));
        }

        #endregion
    }
}
