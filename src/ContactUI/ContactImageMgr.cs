/*
 * Stores and caches contact pictures as 128 by 128 JPEG files in the application's isolated
 * storage. A single shared instance, built on first request, fixes a per-account folder prefix
 * from the Base64 form of the bound mail address. GetImageByName serves from an in-memory
 * dictionary and falls back to LoadImageFromFile, caching only images it finds. SaveImageToFile
 * writes the JPEG, then pushes the bitmap into both that dictionary and the matching contact's
 * ImgSource, so later reads skip the file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using Wellevio.Dao;
namespace Wellevio.ContactUI
{
    public class ContactImageMgr
    {
        public const int PersonImgPixel = 128;
        private string mFoldName;
        private Dictionary<string, ImageSource> mImageCache;
        /// <summary>
        /// Shared instance; the folder prefix is computed once, so a later change of the bound mail
        /// does not change it.
        /// </summary>
        private static ContactImageMgr g_ContactImageMgr = null;
        private ContactImageMgr()
        {
            String foldname = Utility.ConvertString2Base64(Utility.WellevioState.BindingMail);
            foldname += "/";
            // Result has the form <encoded mail>/UserImages; file paths append the encoded contact
            // name directly to it, with no separator.
            mFoldName = foldname + "UserImages";
            mImageCache = new Dictionary<string, ImageSource>();
        }

        public static ContactImageMgr GetContactImgMgrInstance()
        {
            if (g_ContactImageMgr == null)
            {
                g_ContactImageMgr = new ContactImageMgr();
            }
            if (g_ContactImageMgr == null)
            {
                NELog.LogMsg(LogLevel.ERROR, "Create ContactImageMgr failed.\n");
            }
            return g_ContactImageMgr;
        }

        /// <summary>
        /// Sets ImgSource on the first contact from ContactDao.GetAll163Contacts whose FriendName
        /// equals name; null arguments or no match change nothing.
        /// </summary>
        public void ContactPersonCache(string name, ImageSource src)
        {
            if (name == null || src == null)
            {
                return;
            }
            List<Contact> list = ContactDao.GetAll163Contacts();
            if (list != null && list.Count > 0)
            {
                foreach (Contact c in list)
                {
                    if (c == null)
                        continue;
                    if (c.FriendName.Equals(name))
                    {
                        c.ImgSource = src; 
                        break;
                    }    
                }
            }

        }

        public bool SaveImageToFile(string filename, WriteableBitmap aWriteableBitmap)
        {
            string longname = mFoldName + Utility.ConvertString2Base64(filename);
            IsolatedStorageFile StoreFile = IsolatedStorageFile.GetUserStoreForApplication();
            
            // Any existing file for the name is deleted first so the new JPEG fully replaces it.
            if (StoreFile.FileExists(longname))
            {
                StoreFile.DeleteFile(longname);
            }
            IsolatedStorageFileStream fs = StoreFile.CreateFile(longname);
            if (fs != null)
            {
                // Scaled to PersonImgPixel square at orientation 0 and JPEG quality 85.
                aWriteableBitmap.SaveJpeg(fs, PersonImgPixel, PersonImgPixel, 0, 85);
                fs.Close();
                if (mImageCache != null)
                {
                    ContactPersonCache(filename, aWriteableBitmap);
                    // The indexer overwrites an older cache entry for the same name.
                    mImageCache[filename] = aWriteableBitmap;
                }

                return true;
            }
            NELog.LogMsg(LogLevel.DEBUG, string.Format("Create file {0} failed\n", longname));
            return false;
        }

        public ImageSource LoadImageFromFile(string filename)
        {
            string longname = mFoldName + Utility.ConvertString2Base64(filename);
            IsolatedStorageFile StoreFile = IsolatedStorageFile.GetUserStoreForApplication();
            if (!StoreFile.FileExists(longname))
            {
                return null;
            }
            IsolatedStorageFileStream fs = new IsolatedStorageFileStream(longname, FileMode.Open, FileAccess.Read, StoreFile);
            if (fs != null)
            {
                // The bitmap is created at PersonImgPixel square and then filled by LoadJpeg from
                // the stream.
                WriteableBitmap aWriteableBitmap = new WriteableBitmap(PersonImgPixel, PersonImgPixel);
                aWriteableBitmap.LoadJpeg(fs);
                fs.Close();
                return (ImageSource)aWriteableBitmap;
            } 
            NELog.LogMsg(LogLevel.DEBUG, string.Format("Open and read file {0} failed", longname));
            return null;
        }

        public ImageSource GetImageByName(string name)
        {
            // A cached entry, including one stored by SaveImageToFile, wins over the file; a
            // missing file is not cached, so each later call checks storage again.
            if (mImageCache.ContainsKey(name))
            {
                return mImageCache[name];
            }
            ImageSource img = LoadImageFromFile(name);
            if (img != null)
            {
                mImageCache[name] = img;
            }
            return img;
        }
        
    }
}
