/*
 * Takes a photo with the phone camera and hands it to a caller's callback as a WriteableBitmap.
 * Invork stores the callback and shows a new capture task, and the task's Completed event turns
 * the returned stream into the bitmap.
 */
using System;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Tasks;

namespace Wellevio
{
    /// <summary>
    /// 拍照服务：调用相机拍照，把照片交给回调
    /// </summary>
    public class CameraService
    {
        public delegate void CameraResultHandle(WriteableBitmap aWriteableBitmap);

        private CameraResultHandle mHandle;

        public void Invork(CameraResultHandle aHandle)
        {
            // Each call replaces the stored callback, so only the most recent caller receives the
            // photo.
            mHandle = aHandle;
            try
            {
                CameraCaptureTask oTask = new CameraCaptureTask();
                oTask.Completed += new EventHandler<PhotoResult>(cameraCaptureTask_Completed);
                oTask.Show();
            }
            catch (InvalidOperationException)
            {
            }
        }

        void cameraCaptureTask_Completed(object sender, PhotoResult e)
        {
            // A cancelled or failed capture produces no call at all, so callers are never told
            // about a capture that did not complete.
            if (e.TaskResult == TaskResult.OK && mHandle != null)
            {
                BitmapImage temp = new BitmapImage();
                temp.SetSource(e.ChosenPhoto);
                mHandle(new WriteableBitmap(temp));
            }
        }
    }
}
