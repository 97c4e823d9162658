/*
 * Keeps one shared text log in the application's isolated storage. Each message gets its level and
 * the local time, then waits in a memory buffer. The buffer is appended to the file as UTF-8 once
 * it grows past its limit, or at once when an ERROR, WARNING or KEY_INFO message arrives. One lock
 * object guards the singleton, the stream, the buffer and the frozen flag, and Write, GetLog,
 * Frozen, Dissolve and Release all take it. GetLog closes the append stream to read the whole
 * file, then reopens it. Release closes it and drops the instance, so the next GetInstance opens
 * the file afresh.
 */
namespace Wellevio
{
    using System;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Text;
    using System.Threading;
    using System.Windows;
    
    public class NELog
    {
        /// <summary>
        /// File name relative to the isolated-storage root; Open appends to it and GetLog reads it.
        /// </summary>
        private readonly string mszFilePathe = "log.txt";
        /// <summary>
        /// Buffer threshold in characters (0x400 = 1024). It is checked after each append, so the
        /// buffer is written once it holds more than this.
        /// </summary>
        private static readonly int MaxSize = 0x400;
        /// <summary>
        /// Created lazily by GetInstance; mMonitor guards it together with all the per-instance
        /// state below.
        /// </summary>
        private static NELog mInstance = null;
        private static object mMonitor = new object();
        /// <summary>
        /// Append-mode write stream. It is null when Open failed or after Shutdown, and then Write
        /// and Flush do nothing.
        /// </summary>
        private IsolatedStorageFileStream mStream;
        private StringBuilder mBuffer = new StringBuilder(MaxSize);

        /// <summary>
        /// Minimum level: a message whose level compares below this is dropped.
        /// </summary>
        private static LogLevel mLogLevel = LogLevel.DEBUG;
        /// <summary>
        /// While true, Write discards new messages and Flush leaves the buffer alone; Frozen sets
        /// it and Dissolve clears it.
        /// </summary>
        private bool mbFrozenStatus;

        private NELog()
        {
            Open();
        }

        /// <summary>
        /// The instance is created under the lock, so two threads calling this at the same time
        /// still get the same object.
        /// </summary>
        public static NELog GetInstance()
        {
            Monitor.Enter(mMonitor);
            if (mInstance == null) {
                mInstance = new NELog();
            }
            Monitor.Exit(mMonitor);
            return mInstance;
        }

        public static void LogMsg(LogLevel aLevel, string szlog)
        {
            NELog log = GetInstance();
            if (log != null) {
                log.Write(aLevel, szlog);
            }
        }

        public void Write_d(string szLog)
        {
            Write(LogLevel.DEBUG, szLog);
        }

        public void Write(LogLevel aLevel, string szLog)
        {
            if (szLog == null) {
                return;
            }
            Monitor.Enter(mMonitor);
            // A closed stream, frozen state or too-low level drops the message rather than
            // buffering it, and this early return has to release the lock itself.
            if (mStream == null || mbFrozenStatus || (aLevel < mLogLevel)) {
                Monitor.Exit(mMonitor);
                return;
            }
            try {
                DateTime now = DateTime.Now;
                string szTime = now.ToString("yyyy-MM-dd HH:mm:ss");

                // An entry reads: level name, the time in yyyy-MM-dd HH:mm:ss inside brackets, a
                // space, the message, then CRLF.
                string szOut = String.Format("{0}[{1}] {2}\r\n", aLevel.ToString(), szTime, szLog);

                mBuffer.Append(szOut);

                // Example: nine 110-character DEBUG entries (990 characters) stay buffered; the
                // tenth makes 1100 > 1024 and all ten are written together. An ERROR, WARNING or
                // KEY_INFO entry writes at once and carries any earlier buffered entries with it.
                if (mBuffer.Length > MaxSize ||
                    aLevel == LogLevel.ERROR ||
                    aLevel == LogLevel.WARNING ||
                    aLevel == LogLevel.KEY_INFO) {
                    string szLogString = mBuffer.ToString();
                    byte[] arrayToWrite = Encoding.UTF8.GetBytes(szLogString);
                    mStream.Write(arrayToWrite, 0, arrayToWrite.Length);
                    mStream.Flush();
                    mBuffer.Length = 0;
                }
            }
            catch {
            }
            // Exceptions from formatting or I/O are swallowed above, so this release is reached;
            // after a failed write the buffer is not cleared and is retried next time.
            Monitor.Exit(mMonitor);
        }

        /// <summary>
        /// bMonitor says whether to take the lock; Shutdown passes false because its callers
        /// already hold it.
        /// </summary>
        private void Flush(bool bMonitor)
        {
            if (bMonitor) {
                Monitor.Enter(mMonitor);
            }
            try {
                if (mStream != null && !mbFrozenStatus && mBuffer != null && mBuffer.Length > 0) {
                    string temp = mBuffer.ToString();
                    byte[] arrayToWrite = Encoding.UTF8.GetBytes(temp);
                    mStream.Write(arrayToWrite, 0, arrayToWrite.Length);
                    mStream.Flush();
                    // Write empties the buffer by setting Length to 0, while this swaps in a fresh
                    // builder of the same capacity.
                    mBuffer = new StringBuilder(MaxSize);
                }
            }
            catch {
            }
            if (bMonitor) {
                Monitor.Exit(mMonitor);
            }
        }

        public string GetLog(int iSize)
        {
            // Buffered entries are pushed to the file first, so the read below includes them.
            Flush(true);
            Monitor.Enter(mMonitor);
            bool bRun = false;
            if (mStream != null) {
                // The append stream is closed before the file is opened for reading, and bRun
                // records that it must be reopened afterwards.
                Shutdown();
                bRun = true;
            }
            string szLog = string.Empty;
            IsolatedStorageFileStream _mStream = null;
            try {
                IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();
                // OpenOrCreate makes a missing log file give an empty result instead of an
                // exception.
                _mStream = new IsolatedStorageFileStream(mszFilePathe, System.IO.FileMode.OpenOrCreate, FileAccess.Read, userStore);
                byte[] bContent = GetAllDataFrom(_mStream);
                if (bContent != null) {
                    szLog = Encoding.UTF8.GetString(bContent, 0, bContent.Length);
                }
            }
            catch {
            }
            if (_mStream != null) {
                _mStream.Close();
            }
            _mStream = null;
            if (bRun) {
                Open();
            }
            // Keeps only the tail. For a 10-character log and iSize 4, size is 6 and Substring(6,
            // 3) returns characters 6 through 8.
            if (szLog.Length > iSize) {
                int size = szLog.Length - iSize;
                szLog = szLog.Substring(size, iSize - 1);
            }
            Monitor.Exit(mMonitor);
            return szLog;
        }

        public string GetLogFilePath()
        {
            return mszFilePathe;
        }

        public void Frozen()
        {
            Monitor.Enter(mMonitor);
            mbFrozenStatus = true;
            Monitor.Exit(mMonitor);
        }

        public void Dissolve()
        {
            Monitor.Enter(mMonitor);
            mbFrozenStatus = false;
            Monitor.Exit(mMonitor);
        }

        /// <summary>
        /// After this, the next GetInstance builds a new logger, which reopens the file for
        /// appending.
        /// </summary>
        public static void Release()
        {
            Monitor.Enter(mMonitor);
            if (mInstance != null) {
                mInstance.Shutdown();
                mInstance = null;
            }
            Monitor.Exit(mMonitor);
        }

        /// <summary>
        /// Swaps each adjacent pair of bytes in place, so {1,2,3,4} becomes {2,1,4,3}; a null or
        /// odd-length array is left as it is.
        /// </summary>
        private void Shullfe(byte[] unicode)
        {
            if (unicode == null || unicode.Length % 2 != 0) {
                return;
            }
            for (int i = 0; i < unicode.Length - 1; i += 2) {
                byte temp = unicode[i];
                byte temp2 = unicode[i + 1];
                unicode[i] = temp2;
                unicode[i + 1] = temp;
            }
        }

        /// <summary>
        /// Reads the whole stream in 10240-byte chunks into an array sized to the stream length;
        /// 25000 bytes arrive as 10240, 10240 and 4520. A read returning 0 ends the loop and leaves
        /// the rest of the array as zero bytes, and any exception gives null.
        /// </summary>
        private byte[] GetAllDataFrom(Stream aStream)
        {
            try {
                int u = 0;
                int iResidueLength = (int)aStream.Length;
                int iReadLen = 10240;
                byte[] temp = new byte[iReadLen];
                byte[] iFileContent = new byte[aStream.Length];
                while (iResidueLength > 0) {
                    int iRealRead = aStream.Read(temp, 0, iReadLen);
                    if (iRealRead <= 0) {
                        break;
                    }
                    for (int i = 0; i < iRealRead; i++) {
                        iFileContent[u + i] = temp[i];
                    }
                    u += iRealRead;
                    iResidueLength -= iRealRead;
                }
                return iFileContent;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Opens the log for appending and seeks to its end. On failure mStream stays null and
        /// logging stays silent until a later Open succeeds.
        /// </summary>
        private void Open()
        {
            try {
                IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();
                mStream = new IsolatedStorageFileStream(mszFilePathe, System.IO.FileMode.Append, System.IO.FileAccess.Write, userStore);
                mStream.Seek(0L, System.IO.SeekOrigin.End);
            }
            catch {
            }
        }

        /// <summary>
        /// Writes out pending entries, then closes and clears the stream; GetLog and Release call
        /// this while already holding mMonitor.
        /// </summary>
        private void Shutdown()
        {
            try {
                Flush(false);
                if (mStream != null) {
                    mStream.Close();
                }
                mStream = null;
            }
            catch {
            }
        }
    }
}
