/*
 * Reads and writes the contact text file for the bound mail account in isolated storage. The file
 * sits under a folder named by the Base64 form of that account's address. Call OpenFile first.
 * ReadFile returns null and WriteFile does nothing until a stream is open. CloseFile releases the
 * stream. WriteFile replaces the whole contents rather than appending.
 */
using System;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;

namespace Wellevio.XMLDB
{
    public class ContactFile
    {
        private const string ContactFileName = "mailContact.txt";
        private string m_FileName;
        private IsolatedStorageFile _isf;
        private IsolatedStorageFileStream mFileStream;
        public ContactFile()
        {
            // The path is built once per instance, so a change of bound mail afterwards does not
            // affect an existing ContactFile.
            m_FileName = Utility.ConvertString2Base64(Utility.WellevioState.BindingMail);
            m_FileName += "/";
            m_FileName += ContactFileName;
        }

        public bool OpenFile()
        {
            try
            {
                _isf = IsolatedStorageFile.GetUserStoreForApplication();
                // An existing file is opened and rewound to the start; otherwise a new empty file
                // is created.
                if (_isf.FileExists(m_FileName))
                {
                    mFileStream = new IsolatedStorageFileStream(m_FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, _isf);
                    mFileStream.Seek(0, System.IO.SeekOrigin.Begin);
                }
                else
                {
                    mFileStream = new IsolatedStorageFileStream(m_FileName, FileMode.Create, FileAccess.ReadWrite, _isf);
                }
                if (mFileStream != null)
                    return true;
            }
            catch
            {
                return false;
            }

            return false;
        }

        public void CloseFile()
        {
            if (mFileStream != null)
            {
                mFileStream.Close();
                mFileStream = null;
            }
        }
        public void DeleteFile()
        {
            // The stream is closed first so the file is not held open by this object while it is
            // deleted.
            CloseFile();
            _isf = IsolatedStorageFile.GetUserStoreForApplication();
            _isf.DeleteFile(m_FileName);
        }

        private bool IsFileExist()
        {
            _isf = IsolatedStorageFile.GetUserStoreForApplication();
            if (_isf.FileExists(m_FileName))
            {
                return true;
            }
            return false;
        }

        public string ReadFile()
        {
            if (mFileStream != null)
            {
                // The whole file is read with a single Read into a buffer sized to the stream
                // length, then decoded as UTF-8.
                Byte[] bytes = new Byte[mFileStream.Length];
                mFileStream.Seek(0, System.IO.SeekOrigin.Begin);
                mFileStream.Read(bytes, 0, bytes.Length);
                return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
            return null;
        }
        private void FlushFile()
        {
            if (mFileStream != null)
            {
                mFileStream.Flush();
            }
        }
        public void WriteFile(string content)
        {
            FlushFile();
            if (mFileStream != null)
            {
                Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(content);
                // The file is truncated before writing, so shorter new content leaves no trailing
                // bytes from the old text.
                mFileStream.SetLength(0);
                mFileStream.Write(bytes, 0, bytes.Length);                
            }
        }
    }
}
