/*
 * Static helpers check for and extract files bundled in the app's assets, and test, delete, size
 * and hash files on local storage. Asset methods need the application object to reach its asset
 * manager, while local methods take a plain path. Extraction first deletes any existing target,
 * then copies the first zip entry and returns the bytes written, which callers can compare with
 * GetLocalFileSize or check through GetLocalFileMD5. Missing files and failed asset reads come
 * back as false, 0 or null instead of exceptions.
 */
using System;
using System.IO;

using Android.App;
using Android.Util;
using Java.IO;
using System.Security.Cryptography;
using Java.Util;
using Java.Util.Zip;

namespace Aid.AgriBusGTools
{
    /// <summary>
    /// ファイルユーティリティ
    /// </summary>
    public class FileUtility
    {

        /// <summary>
        /// アセットフォルダのファイルが存在するかどうか
        /// </summary>
        /// <param name="assetsPath"></param>
        /// <returns></returns>
        public static bool IsExistAssetsFile(AgriBusGToolsApplication GToolsApplication,String assetsPath)
        {
            // Stays null when Open throws, so the finally block closes only a stream that was
            // actually opened.
            Stream input = null;
            if (String.IsNullOrEmpty(assetsPath))
            {
                return false;
            }
            // Existence is tested by opening the asset, so any exception, including a missing
            // file, yields false.
            try
            {
                input = GToolsApplication.Assets.Open(assetsPath);
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                if (input != null) input.Close();
            }
            return true;
        }


        /// <summary>
        /// アセットフォルダのファイルをローカルに展開する
        /// </summary>
        /// <param name="zippedAssetsFilePath"></param>
        /// <param name="unZippedLocalFilePath"></param>
        /// <returns></returns>
        public static UInt32 UnzipAssetsFileToLocalFile(AgriBusGToolsApplication gToolsApplication,String zippedAssetsFilePath, String unZippedLocalFilePath)
        {
            UInt32 fileSize = 0;
            try
            {
                // Clearing the target first means an archive with no entries leaves no old file
                // behind.
                DeleteLocalFile(unZippedLocalFilePath);

                // Only the first entry is read, and any further entries in the archive are
                // ignored.
                ZipInputStream zip = new ZipInputStream(gToolsApplication.Assets.Open(zippedAssetsFilePath));
                //ZIP未圧縮ファイル生成
                if (zip.NextEntry != null)
                {
                    // false means overwrite, not append.
                    FileOutputStream fw = new FileOutputStream(unZippedLocalFilePath, false);
                    byte[] buffer = new byte[1024];
                    int len = 0;
                    // Example: a 2,500-byte entry is copied in reads of 1024, 1024 and 452 bytes,
                    // so fileSize ends at 2500.
                    while ((len = zip.Read(buffer, 0, buffer.Length)) > -1)
                    {
                        fw.Write(buffer, 0, len);
                        fileSize += (UInt32)len;
                    }
                    fw.Close();
                    zip.CloseEntry();
                }
                zip.Close();
            }
            catch (System.Exception)
            {
                // Any exception returns 0, the same value as an archive without entries, so
                // callers can't tell the two apart.
                return 0;
            }
            return fileSize;
        }

        /// <summary>
        /// ローカルにファイルが存在するかどうか
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsExistLocalFile(String path)
        {
            // A null or empty path counts as absent and is never passed to Java.IO.File.
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }
            return new Java.IO.File(path).Exists();
        }

        /// <summary>
        /// ローカルのファイルを削除する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static void DeleteLocalFile(String path)
        {
            // A missing file is skipped silently, so calling this on an absent path does nothing.
            if (IsExistLocalFile(path))
            {
                new Java.IO.File(path).Delete();
            }
            return;
        }

        /// <summary>
        /// ローカルのファイルサイズを取得する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static UInt32 GetLocalFileSize(String path)
        {
            // A missing file reports 0, the same as an empty file.
            if (IsExistLocalFile(path))
            {
                return (UInt32)(new Java.IO.File(path).Length());
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// ローカルのファイルのMD5ハッシュ値を計算する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static byte[] GetLocalFileMD5(String path)
        {
            if (IsExistLocalFile(path))
            {
                using (FileStream streamIn = new FileStream(path,FileMode.Open))
                using (MD5 md5 = MD5.Create())
                {
                    // Returns the 16-byte MD5 digest of the whole file, and both the stream and
                    // the hasher are disposed as the using blocks exit.
                    return md5.ComputeHash(streamIn);
                }
            }
            else
            {
                // null marks a missing file, so callers must check for it before comparing
                // digests.
                return null;
            }
        }
    }

}
