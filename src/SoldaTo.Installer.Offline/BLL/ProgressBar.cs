using System.Windows.Forms;

namespace SoldaTo.Installer.Offline.BLL
{
    /// <summary>
    /// Shows the install steps on the wizard's progress bar and label. Disabled, or before Init,
    /// it does nothing.
    /// </summary>
    public static class ProgressBar
    {
        private static System.Windows.Forms.ProgressBar progressBar;
        private static Label progressLabel;

        public static bool Enabled { get; set; }

        public static void Init(System.Windows.Forms.ProgressBar bar, Label label)
        {
            progressBar = bar;
            progressLabel = label;
        }

        /// <summary>
        /// Moves the bar one step (PerformStep stops at Maximum) and shows the step's text.
        /// </summary>
        public static void NextStep(string message)
        {
            if (Enabled && progressBar != null)
            {
                progressBar.PerformStep();
                UpdateMessage(message);
            }
        }

        /// <summary>
        /// The install runs on the UI thread, so DoEvents lets the form repaint.
        /// </summary>
        public static void UpdateMessage(string message)
        {
            if (Enabled && progressLabel != null)
            {
                progressLabel.Text = message;
                Application.DoEvents();
            }
        }
    }
}
