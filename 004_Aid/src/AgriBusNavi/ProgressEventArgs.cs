/*
 * Event data carrying a progress percentage that the constructor clamps to 0 through 100, so
 * handlers only ever read an in-range value.
 */
namespace Aid.AgriBusNavi
{
    using System;

    public class ProgressEventArgs : EventArgs
    {
        public int ProgressPercentage { get; private set; }

        // ===========
        // Constractors.
        // ===========
        public ProgressEventArgs(int progressPercentage)
        {
            // --- Caps value.
            if (progressPercentage < 0)
            {
                // For example, -5 is stored as 0 and 150 as 100.
                this.ProgressPercentage = 0;
            }
            else if (100 < progressPercentage)
            {
                this.ProgressPercentage = 100;
            }
            else
            {
                this.ProgressPercentage = progressPercentage;
            }
        }
    }
}
