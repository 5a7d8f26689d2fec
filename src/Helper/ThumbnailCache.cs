/*
 * Stores thumbnails as JPEG files, one per media id, in a Thumbs folder under the user's AppData.
 * GetThumb loads a file through System.Drawing and converts it with BitmapUtils. It returns null
 * for an empty id, a missing file or any load failure. SetThumb writes only when no file exists
 * yet, so the first thumbnail saved for an id stays until RemoveThumb deletes it.
 */
namespace Ellemex.Recode.Helper
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Media.Imaging;

    using Ellemex.Recode.Utilities;
    using Ellemex.Recode.ViewModels;

    /// <summary>
    /// A very simple thumb cache. Retrieved and saved on demand.
    /// </summary>
    public static class ThumbnailCache
    {
        /// <summary>
        /// Resolved once, when the class is first used, from the AppData environment variable.
        /// </summary>
        private static string ThumbnailDirectory = Path.Combine(Environment.GetEnvironmentVariable("AppData"), @"Ellemex\Ellemex 2017\Ellemex Recode\", "Thumbs");

        private static string GetThumbPath(string uniqueMediaId)
        {                                        
            return Path.Combine(ThumbnailDirectory, uniqueMediaId + ".jpg");
        }

        public static BitmapImage GetThumb(MediaContentJobVM vm)
        {            
            return GetThumb(vm.Job.UniqueMediaID);
        }

        public static BitmapImage GetThumb(string uniqueMediaId)
        {
            BitmapImage retval = null;
            try
            {
                if (string.IsNullOrEmpty(uniqueMediaId) == false)
                {
                    string thumbPath = GetThumbPath(uniqueMediaId);
                    if (File.Exists(thumbPath))
                    {
                        // The Bitmap is disposed as soon as the conversion returns, which releases
                        // the file it was read from.
                        using (Bitmap bitmap = new Bitmap(thumbPath))
                        {
                            retval = BitmapUtils.BitmapToBitmapImage(bitmap);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Damaged file
            }

            return retval;
        }

        public static bool SetThumb(MediaContentJobVM vm)
        {
            return SetThumb(vm, vm.MediaSource.Thumbnail);
        }

        public static bool SetThumb(string uniqueId, Bitmap thumb)
        {
            bool retval = false;
            // Created before the null check and outside the try, so a failure here propagates to
            // the caller.
            Directory.CreateDirectory(ThumbnailDirectory);
            if (thumb != null)
            {
                try
                {
                    string thumbPath = GetThumbPath(uniqueId);
                    // An existing file is never overwritten. The result is then false, as it is
                    // for a null thumbnail or a failed save.
                    if (!File.Exists(thumbPath))
                    {
                        thumb.Save(thumbPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        retval = true;
                    }
                }
                catch (Exception)
                {
                    retval = false;
                }
            }

            return retval;
        }

        public static bool SetThumb(MediaContentJobVM vm, Bitmap thumb)
        {
            return SetThumb(vm.Job.UniqueMediaID, thumb);
        }

        /// <summary>
        /// Removes the thumb from cache
        /// </summary>
        public static void RemoveThumb(MediaContentJobVM vm)
        {            
            try
            {
                // File.Delete does not throw for a missing file; other I/O and permission errors
                // derive from SystemException and are ignored.
                File.Delete(GetThumbPath(vm.Job.UniqueMediaID));
            }
            catch (SystemException)
            {
                // No do action if deleting failed
            }
        }
    }
}
