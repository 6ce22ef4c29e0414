namespace MiscData
{
    /// <summary>
    /// Launch options of a script: !conf, !debug, !lib_m and !supr.
    /// </summary>
    public struct ExecParams
    {
        public bool help_conf;
        public bool debug;
        public bool lib_mode;
        public bool SupprIO;

        /// <summary>
        /// Puts every option in its initial state: off.
        /// </summary>
        public void ip()
        {
            help_conf = false;
            debug = false;
            lib_mode = false;
            SupprIO = false;
        }
    }
}
