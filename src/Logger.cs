using DM2WebLib;

namespace SysaVan
{
    /// <summary>
    /// Holds the module's logger. Creating a Logger makes its wrapper the one that instance()
    /// returns; until then instance() hands out a default wrapper.
    /// </summary>
    class Logger
    {
        private static EvDebugDM2Wrapper s_logger;

        public Logger(EvDebugDM2Wrapper logger)
        {
            s_logger = logger;
        }

        public static EvDebugDM2Wrapper instance()
        {
            if (s_logger == null)
            {
                s_logger = new EvDebugDM2Wrapper();
            }
            return s_logger;
        }
    }
}
