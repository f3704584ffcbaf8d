namespace SoldaTo.Installer.Offline.BLL
{
    /// <summary>
    /// The operation that runs now (a download), and the user's request to cancel it.
    /// </summary>
    public static class OutstandingOperation
    {
        private static bool running = false;

        /// <summary>
        /// Raised by a cancel asked for while an operation runs, until the operation confirms it.
        /// </summary>
        public static bool CancelRequest { get; private set; }

        public static void Start()
        {
            running = true;
            CancelRequest = false;
        }

        public static void Stop()
        {
            running = false;
            CancelRequest = false;
        }

        public static void CancelOutstandingOperation()
        {
            if (running)
            {
                CancelRequest = true;
            }
        }

        public static void CancelRequestConfirmation()
        {
            CancelRequest = false;
        }
    }
}
