/*
 * Event data carrying three counts, of fields, task records and reflines, that the constructor
 * stores as given and consumers can only read.
 */
namespace Aid.AgriBusNavi
{
    using System;

    public class FinishedDownloadableCountEventArgs : EventArgs
    {
        public int Fields { get; private set; }
        public int TaskRecords { get; private set; }
        public int Reflines { get; private set; }

        // ===========
        // Constractors.
        // ===========
        public FinishedDownloadableCountEventArgs(int fields, int taskrecords, int reflines)
        {
            // No range checks apply, so zero or negative counts pass through unchanged.
            this.Fields = fields;
            this.TaskRecords = taskrecords;
            this.Reflines = reflines;
        }
    }
}
