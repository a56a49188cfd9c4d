/*
 * Reads, writes and deletes whole files on disk, either directly or through background delegate
 * calls. The synchronous Load and Save report failure with null or false instead of throwing,
 * except that a directory-creation failure in Save escapes as an exception. LoadAsync and
 * SaveAsync start the same work on another thread and return a status object at once. The caller
 * polls IsDone, then checks IsError and, for loads, Bytes. The worker classes own that status
 * object and are the only writers of its fields, through the protected internal members.
 */
using System;
using System.IO;

namespace Torteza.Resource
{
    /// <summary>
    /// ファイルロード関係
    /// </summary>
    public class File
    {
        /// <summary>
        /// ファイル全読込
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>バイト配列（読み込めなかったらnull）</returns>
        public static byte[] Load(string filename)
        {
            // A count of zero makes the overload below take the file's length as the byte count,
            // so the whole file is read from offset zero.
            return Load(filename, 0, 0);
        }
        
        /// <summary>
        /// ファイル読込
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <param name="offset">オフセット</param>
        /// <param name="count">バイト数</param>
        /// <returns>バイト配列（読み込めなかったらnull）</returns>
        public static byte[] Load(string filename, int offset, int count)
        {
            // Stays null unless the open, seek and read all complete; any exception resets it to
            // null, which is the only failure signal callers get.
            byte[] data = null;

            int readcount = count;

            FileStream fs = null;

            try
            {
                fs = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read);
                // Zero or a negative count means the file length is used. Example: a 1,200-byte
                // file with count 0 gives readcount 1200, while count 64 gives a 64-byte buffer.
                if (count <= 0)
                {
                    readcount = (int)fs.Length;
                }

                // The buffer holds exactly readcount bytes; the stream is positioned at offset and
                // Read fills the buffer from index 0.
                data = new byte[readcount];

                fs.Seek(offset, SeekOrigin.Begin);

                int result = fs.Read(data, 0, readcount);

                fs.Close();
            }
            catch(Exception)
            {
                // fs is still null when Open itself threw, so only a stream that was actually
                // opened gets closed here.
                if (fs != null) fs.Close();
                data = null;
            }

            return data;
        }

        /// <summary>
        /// ファイル保存
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <param name="data">データ</param>
        /// <returns>成功フラグ</returns>
        public static bool Save(string filename, byte[] data)
        {
            string dbg = filename;

            // GetDirectoryName yields an empty string for a bare file name, so the check below
            // skips directory creation in that case.
            string str = System.IO.Path.GetDirectoryName(dbg);
            string logtext = string.Empty;
            logtext += "SaveFile:DirectoryName = " + str;
            logtext += "\n";
            logtext += "SaveFile:FileName = " + filename;
            logtext += "\n";

            // Missing parent folders are created before the write. CreateDirectory sits outside
            // the try, so an exception from it leaves Save by throwing rather than by returning
            // false.
            if (!string.IsNullOrEmpty(str) && !Directory.Exists(str))
            {
                logtext += "SaveFile:Create Directory = " + str;
                logtext += "\n";

                Directory.CreateDirectory(str);

                logtext += "SaveFile:Create Directory = " + str;
                logtext += "\n";
            }
            else
            {
                logtext += "SaveFile:Created Directory " + str;
                logtext += "\n";
            }
            
            // Starts as success, and only the catch below clears it.
            bool ret = true;

            logtext += "SaveFile:Write S " + filename;
            logtext += "\n";
            logtext += "SaveFile:Write 01";
            logtext += "\n";

            FileStream fs = null;

            try
            {
                // FileMode.Create replaces an existing file by truncating it, so afterwards the
                // file holds exactly data.Length bytes.
                fs = System.IO.File.Open(filename, FileMode.Create, FileAccess.Write);
                fs.Write(data, 0, data.Length);
                fs.Close();
            }
            catch (Exception e)
            {
                // Any open or write failure turns into a false result, including the exception
                // raised when data is null.
                logtext += "SaveFile: error: " + e;
                logtext += "\n";
                ret = false;
                if (fs != null) fs.Close();
            }

            logtext += "SaveFile:Write E";

            return ret;
        }

        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="name">ファイル名</param>
        public static void Delete(string name)
        {
            // Because of this check, deleting a file that does not exist does nothing.
            if (System.IO.File.Exists(name))
            {
                System.IO.File.Delete(name);
            }
        }

        /// <summary>
        /// 読み込み命令
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <returns>IFileAsyncAccessオブジェクト</returns>
        public static IFileAsyncAccess LoadAsync(string name)
        {
            // The load starts inside the FileAsyncLoad constructor, and only its status object is
            // handed back. The worker instance stays reachable through the callback delegate until
            // the read completes.
            return (new FileAsyncLoad(name)).AsyncObject;
        }

        /// <summary>
        /// 保存命令
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <param name="data">データ</param>
        /// <returns>IFileAsyncAccessオブジェクト</returns>
        public static IFileAsyncAccess SaveAsync(string name, byte[] data)
        {
            // The array is passed by reference, so changing its contents before IsDone turns true
            // can change what gets written.
            return (new FileAsyncSave(name, data)).AsyncObject;
        }

        /// <summary>
        /// ファイル読み書き完了通知インターフェース
        /// </summary>
        public interface IFileAsyncAccess
		{
            /// <summary>
            /// 終了フラグ
            /// </summary>
			bool IsDone{ get;}

            /// <summary>
            /// 読み込みエラー検出
            /// </summary>
			bool IsError{ get;}

            /// <summary>
            /// 読み込んだデータ取得
            /// </summary>
			byte[] Bytes{ get;}
		}

        /// <summary>
        /// ファイル読み書き完了通知内部クラス
        /// </summary>
        private class FileAsyncAccessObject : IFileAsyncAccess
        {
            /// <summary>
            /// 終了フラグ
            /// </summary>
            protected internal bool _IsDone;

            /// <summary>
            /// 読み込んだデータ
            /// </summary>
            protected internal byte[] _Data;

            /// <summary>
            /// 読み込みエラー検出
            /// </summary>
            protected internal bool _IsError;


            /// <summary>
            /// コンストラクタ
            /// </summary>
            public FileAsyncAccessObject()
            {
            }
            /// <summary>
            /// 終了フラグ
            /// </summary>
            public bool IsDone
            {
                get
                {
                    return this._IsDone;
                }
            }

            /// <summary>
            /// 読み込みエラー検出
            /// </summary>
            public bool IsError
            {
                get
                {
                    return this._IsError;
                }
            }

            /// <summary>
            /// 読み込んだデータ取得
            /// </summary>
            public byte[] Bytes
            {
                get
                {
                    return this._Data;
                }
            }
        }

        /// <summary>
        /// ファイル非同期読み込み
        /// </summary>
        private class FileAsyncLoad
        {
            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="filename">ファイル名</param>
            public FileAsyncLoad(string filename)
            {

                // The delegate is passed as the async state so that LoadEnd can recover this same
                // instance and call EndInvoke on it.
                Func<string, byte[]> func = Load;
                // The status object is created before BeginInvoke, so it already exists when the
                // callback runs, however early that happens.
                this.AsyncObject = new FileAsyncAccessObject();
                func.BeginInvoke(filename, LoadEnd, func);
            }

            /// <summary>
            /// 非同期オブジェクト取得
            /// </summary>
            public FileAsyncAccessObject AsyncObject
            {
                get;
                set;
            }

            /// <summary>
            /// ファイル読み込み
            /// </summary>
            /// <param name="filename">ファイル名</param>
            /// <returns>byte配列</returns>
            private byte[] Load(string filename)
            {
                // Reads the whole file. A null result means the file could not be opened or read.
                return File.Load(filename, 0, 0);
            }

            /// <summary>
            /// ファイル読み込み完了時に
            /// </summary>
            /// <param name="ar">非同期オブジェクト</param>
            private void LoadEnd(IAsyncResult ar)
            {
                Func<string, byte[]> func = ar.AsyncState as Func<string, byte[]>;

                // EndInvoke returns Load's result. File.Load catches its own exceptions, so a
                // failed read arrives here as null rather than as a thrown exception.
                byte[] data = func.EndInvoke(ar);

                this.AsyncObject._Data = data;

                // An empty file yields a zero-length array, not null, so it counts as success.
                if (data == null) this.AsyncObject._IsError = true;

                // Set last, after the data and the error flag, so the done flag is the final field
                // written.
                this.AsyncObject._IsDone = true;
            }
        }

        /// <summary>
        /// ファイル非同期書き込み
        /// </summary>
        private class FileAsyncSave
        {
            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="filename">ファイル名</param>
            /// <param name="data">データ</param>
            public FileAsyncSave(string filename, byte[] data)
            {
                // As in FileAsyncLoad, the delegate travels as the async state so SaveEnd can call
                // EndInvoke on the same instance.
                Func<string, byte[], bool> func = Save;
                this.AsyncObject = new FileAsyncAccessObject();
                func.BeginInvoke(filename, data, SaveEnd, func);
            }

            /// <summary>
            /// 非同期オブジェクト取得
            /// </summary>
            public FileAsyncAccessObject AsyncObject
            {
                get;
                set;
            }

            /// <summary>
            /// 保存
            /// </summary>
            /// <param name="filename">ファイル名</param>
            /// <param name="data">データ</param>
            /// <returns></returns>
            private bool Save(string filename, byte[] data)
            {
                return File.Save(filename, data);
            }

            /// <summary>
            /// Completion callback that runs once Save finishes. It converts the bool result, or an
            /// exception, into the status object's error flag.
            /// </summary>
            private void SaveEnd(IAsyncResult ar)
            {
                Func<string, byte[], bool> func = ar.AsyncState as Func<string, byte[], bool>;

                bool result;
                try
                {
                    result = func.EndInvoke(ar);
                }
                catch (Exception)
                {
                    result = false;
                }

                // Save returns false on a write failure, and a directory creation failure thrown
                // out of EndInvoke is treated as a failure too, so IsDone is always set.
                if (!result) this.AsyncObject._IsError = true;

                // As in the load path, the done flag is written after the error flag.
                this.AsyncObject._IsDone = true;
            }
        }

    }
}
