/*
 * Reads whole text files into strings, writes text or byte arrays to files by deleting any
 * existing file and creating it again, and copies a marshalable structure's memory layout into a
 * byte array. The readers report a missing or empty file through a false return rather than an
 * exception. The writers catch only IOException, show its message in a WPF message box, and then
 * either return false (text) or simply return (binary). The methods share no state and can be
 * called in any order.
 */
using System;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;

namespace PRIROLOR.Util
{
    /// <summary>
    /// 文件读取
    /// </summary>
    public static class FileIO
    {
        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="path">文件所在路径</param>
        /// <param name="fileName">文件名</param>
        /// <param name="extension">扩展名，格式为：.xxx</param>
        /// <param name="content">文件内容</param>
        /// <returns>
        /// false:文件不存在或文件内容为空
        /// true:读取成功
        /// </returns>
        public static bool ReadFile(string path, ref string fileName, ref string extension, ref string content)
        {
            // A missing path returns false before any ref argument is assigned, so the caller's
            // variables keep the values they passed in.
            if (!File.Exists(path))
                return false;
            // fileName includes the extension and extension keeps the leading dot, so fw\app.hex
            // gives app.hex and .hex. Both are set before the read, so they are filled even when
            // the method returns false for an empty file.
            fileName = Path.GetFileName(path);
            extension = Path.GetExtension(path);
            // StreamReader honours a byte-order mark and otherwise decodes as UTF-8. The using
            // block closes the file before the result is checked.
            using (StreamReader streamReader = new StreamReader(path))
            {
                content = streamReader.ReadToEnd();
            }
            // An empty file still assigns an empty string to content, but the method returns
            // false.
            return !string.IsNullOrEmpty(content);
        }
        /// <summary>
        /// 读取文件内容
        /// </summary>
        /// <param name="path">文件所在路径</param>
        /// <param name="content">文件内容</param>
        /// <returns>
        /// false: 文件不存在或文件内容为空
        /// true: 读取成功
        /// </returns>
        public static bool ReadFileContent(string path, ref string content)
        {
            if (!File.Exists(path))
                return false;
            using (StreamReader streamReader = new StreamReader(path))
            {
                content = streamReader.ReadToEnd();
            }
            // Same rules as ReadFile: a missing file leaves content unchanged, and an empty file
            // sets it to an empty string and returns false.
            return !string.IsNullOrEmpty(content);
        }

        /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="fullname">文件路径</param>
        /// <param name="content">文件写入内容</param>
        public static bool writeTextTofile(string fullname, string content)
        {
            bool rsTemp = false;
            FileInfo fileinfo = new FileInfo(fullname);
            // FileInfo.OpenWrite opens without truncating, so the existing file is deleted first.
            // Otherwise a shorter new text would leave the old file's tail bytes after it. The
            // delete runs outside the try, so its exceptions reach the caller.
            if (fileinfo.Exists)
            {
                fileinfo.Delete();//当文件存在时，删除
            }
            TextWriter tw = null;
            try
            {
                using (FileStream fs = fileinfo.OpenWrite())
                {
                    // Closing the writer after the flush also closes fs, before the using block
                    // ends.
                    StreamWriter sw = new StreamWriter(fs);//创建流
                    sw.Write(content);//写入文本内容
                    sw.Flush();//将缓存区中的内容写到流中
                    sw.Close();
                    rsTemp = true;
                }
            }
            catch (IOException er)
            {
                // Only IOException is caught: its message is shown to the user and false is
                // returned. Other exception types propagate to the caller.
                MessageBox.Show(er.Message + "\r\n");
                return false;
            }
            finally
            {
                if (tw != null)
                {
                    tw.Close();
                }
            }
            return rsTemp;
        }
        /// <summary>
        /// 将byte数组存放在文件
        /// </summary>
        /// <param name="fullName">文件路径</param>
        /// <param name="byteData">文件内容字节数组</param>
        public static void WriteBinToFile(string fullName, byte[] byteData)
        {
            FileInfo fileinfo = new FileInfo(fullName);
            if (fileinfo.Exists)
            {
                //当文件存在时，删除
                fileinfo.Delete();//删除原文件
            }
            BinaryWriter bw = null;
            try
            {
                bw = new BinaryWriter(new FileStream(fullName, FileMode.Create));
                bw.Write(byteData);
                bw.Close();
            }
            catch (IOException er)
            {
                // An IOException is shown in a message box and ends the method. Because the method
                // returns void, the caller receives no result either way.
                MessageBox.Show(er.Message + "\r\n");
                return;
            }
            finally
            {
                // This also runs after the normal close inside the try; closing a BinaryWriter a
                // second time has no further effect.
                if (bw != null)
                {
                    bw.Close();
                }
            }
        }
        /// <summary>
        /// 结构体转字节数组
        /// </summary>
        /// <param name="structObj">要转换的结构体</param>
        /// <returns>转换后的byte数组</returns>
        public static byte[] StructToBytes(object structObj)
        {
            //得到结构体的大小
            int size = Marshal.SizeOf(structObj);
            //创建byte数组
            byte[] bytes = new byte[size];
            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将结构体拷到分配好的内存空间
            Marshal.StructureToPtr(structObj, structPtr, false);
            //从内存空间拷到byte数组
            Marshal.Copy(structPtr, bytes, 0, size);
            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            //返回byte数组
            return bytes;
        }
    }
}
