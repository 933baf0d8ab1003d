/*
 * Snapshot of a file's UTC creation and last-write times; HasChanged returns true when either time
 * differs from the file as it is now, as after a rewrite.
 */
using System;
using System.IO;

namespace Executor
{
    public class Timestamp
    {
        public Timestamp(FileInfo file) : this(file.CreationTimeUtc, file.LastWriteTimeUtc)
        {
        }

        public Timestamp(DateTime creationTime, DateTime writeTime)
        {
            CreationTime = creationTime;
            WriteTime = writeTime;
        }

        public DateTime CreationTime { get; set; }

        public DateTime WriteTime { get; set; }

        public bool HasChanged(FileInfo file)
        {
            return CreationTime != file.CreationTimeUtc || WriteTime != file.LastWriteTimeUtc;
        }
    }
}
