/*
 * Keeps an index of named entries stored inside one byte buffer and copies single entries out of
 * it. SetData parses the buffer's leading binary table through SetInfo: a signature, an entry
 * count, a data start, and for each entry a name, an offset and a size. It keeps a copy of the
 * whole buffer only when IsValid holds afterwards. Load and GetInfo find an entry by exact name
 * and add the header's data start to its offset. Serialize and Deserialize separately store the
 * header and entries with BinaryFormatter, through a binder that accepts only those two types.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Torteza.Resource
{
    /// <summary>
    /// ファイルパッキング
    /// </summary>
    [Serializable]
    public class PackFile : ICloneable
    {
        /// <summary>
        /// ファイルヘッダ
        /// </summary>
        [Serializable]
        public class FileHeader : ICloneable
        {
            /// <summary>
            /// シグナチャ
            /// </summary>
            private static int SignatureValue = 0x13579BDF;

            /// <summary>
            /// パックファイルかどうか
            /// </summary>
            public bool IsValid
            {
                get
                {
                    // The int constant and the uint property are both widened to long for the
                    // comparison, so a signature matches only when it equals the positive constant
                    // exactly.
                    return (SignatureValue == this.Signature);
                }
            }

            /// <summary>
            /// シグナチャ
            /// </summary>
            public uint Signature
            {
                get;
                protected internal set;
            }

            /// <summary>
            /// ファイル詳細数
            /// </summary>
            public int Count
            {
                get;
                protected internal set;
            }

            /// <summary>
            /// データ配置先頭オフセット
            /// </summary>
            public int DataTopOffset
            {
                get;
                protected internal set;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public FileHeader()
            {
                // A new header starts with a zero signature, so IsValid stays false until SetInfo
                // or Deserialize supplies a matching one.
                this.Signature = 0x00000000;
                this.Count = 0;
                this.DataTopOffset = 0;
            }

            /// <summary>
            /// コピーコンストラクタ
            /// </summary>
            /// <param name="header">ファイルヘッダ</param>
            public FileHeader(FileHeader header)
            {
                this.Signature = header.Signature;
                this.Count = header.Count;
                this.DataTopOffset = header.DataTopOffset;
            }

            /// <summary>
            /// 型変換ベース
            /// </summary>
            /// <returns>型</returns>
            public virtual object Clone()
            {
                // Returns an independent header, so changing the copy's fields does not affect
                // this one.
                return new FileHeader(this);
            }    
        }

        /// <summary>
        /// ファイル詳細
        /// </summary>
        [Serializable]
        public class FileInfo : ICloneable
        {
            /// <summary>
            /// ファイル名長さ
            /// </summary>
            public int NameLength
            {
                get;
                protected internal set;
            }

            /// <summary>
            /// ファイル名
            /// </summary>
            public string Name
            {
                get;
                protected internal set;
            }

            /// <summary>
            /// オフセット
            /// </summary>
            public int Offset
            {
                get;
                protected internal set;
            }

            /// <summary>
            /// サイズ
            /// </summary>
            public int Size
            {
                get;
                protected internal set;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public FileInfo()
            {
                this.NameLength = 0;
                this.Name = string.Empty;
                this.Offset = 0;
                this.Size = 0;
            }

            /// <summary>
            /// コピーコンストラクタ
            /// </summary>
            /// <param name="info">単一ファイル詳細クラス</param>
            public FileInfo(FileInfo info)
            {
                this.NameLength = info.NameLength;
                this.Name = info.Name;
                this.Offset = info.Offset;
                this.Size = info.Size;
            }

            /// <summary>
            /// 型変換ベース
            /// </summary>
            /// <returns>型</returns>
            public virtual object Clone()
            {
                return new FileInfo(this);
            }               
        }

        /// <summary>
        /// 復元可能な型をヘッダとファイル詳細に限定する
        /// </summary>
        private sealed class PackFileBinder : SerializationBinder
        {
            /// <summary>
            /// Type names are matched by full name alone, and the assembly name is ignored. Any
            /// other type name throws SerializationException, which Deserialize turns into a false
            /// result.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(FileHeader).FullName)
                {
                    return typeof(FileHeader);
                }
                if (typeName == typeof(FileInfo).FullName)
                {
                    return typeof(FileInfo);
                }
                throw new SerializationException("Unexpected type: " + typeName);
            }
        }

        /// <summary>
        /// 配置データ
        /// </summary>
        [NonSerialized]
        private byte[] Data;

        /// <summary>
        /// ヘッダ
        /// </summary>
        private FileHeader Header = new FileHeader();

        /// <summary>
        /// ファイル詳細リスト
        /// </summary>
        private List<FileInfo> FileInfoList = new List<FileInfo>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PackFile()
        {
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="file">パックファイル</param>
        public PackFile(PackFile file)
        {
            // The header is cloned, but the new list holds the same FileInfo objects as the
            // source. Adding or removing entries is independent between the two packs, while the
            // entry objects themselves are shared.
            this.Header = file.Header.Clone() as FileHeader;
            this.FileInfoList = new List<FileInfo>(file.FileInfoList);
            this.Data = null;
            // Data is not serialized and may be null before SetData. A non-null buffer is copied,
            // so the two packs never share it.
            if (file.Data != null)
            {       
                this.Data = file.Data.Clone() as byte[];
            }
        }

        /// <summary>
        /// 型変換ベース
        /// </summary>
        /// <returns>型</returns>
        public virtual object Clone()
        {
            return new PackFile(this);
        }


        /// <summary>
        /// ヘッダー・フッターを含めたデータ作成
        /// </summary>
        /// <returns>ヘッダー・フッター含めたデータ</returns>
        public byte[] Serialize()
        {
            // When a header is present but the list has no entries, null is returned instead of a
            // stream that holds only a header.
            if (this.Header != null && this.FileInfoList.Count == 0)
            {
                return null;
            }

            BinaryFormatter bf = new BinaryFormatter();

            MemoryStream ms = new MemoryStream();

            //ヘッダー分マーシング
            bf.Serialize(ms, this.Header);

            //ファイル詳細分マーシング
            foreach (FileInfo info in this.FileInfoList)
            {
                // Entries are written one object after another in list order. Deserialize reads
                // them back using the header's Count, so a round trip needs Count to equal the
                // list length.
                bf.Serialize(ms, info);
            }

            // ToArray copies only the bytes written, not the stream's whole capacity.
            return ms.ToArray();
        }

        /// <summary>
        /// ヘッダー・フッター付きデータから、ヘッダ・フッターを取り出す
        /// </summary>
        /// <param name="data">シリアライズ化した配列</param>
        /// <returns>成功したかどうか</returns>
        public bool Deserialize(byte[] data)
        {
            BinaryFormatter bf = new BinaryFormatter();
            // With this binder, only FileHeader and FileInfo objects can be rebuilt from the
            // array.
            bf.Binder = new PackFileBinder();

            MemoryStream ms = new MemoryStream(data);

            try
            {
                //ヘッダ取り出し
                this.Header = bf.Deserialize(ms) as FileHeader;
                // If the first object is a FileInfo instead of a header, the cast gives null and
                // the method reports failure.
                if (this.Header == null)
                {
                    return false;
                }

                // Existing entries are discarded only after a header has been read successfully.
                this.FileInfoList.Clear();

                // Example: a header with Count 3 reads exactly three more objects. Any objects
                // after them in the array are ignored.
                for (int i = 0; i < this.Header.Count; ++i)
                {
                    FileInfo info = bf.Deserialize(ms) as FileInfo;

                    //失敗時
                    if (info == null)
                    {
                        // Both Header and the list are cleared on failure, so Load afterwards
                        // returns null at its first check.
                        this.Header = null;
                        this.FileInfoList.Clear();
                        return false;
                    }
                    this.FileInfoList.Add(info);
                }
            }
            catch (SerializationException)
            {
                // A binder rejection arrives here as a SerializationException and gets the same
                // cleanup as a bad entry.
                this.Header = null;
                this.FileInfoList.Clear();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 内部ロード
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>データ</returns>
        public byte[] Load(string filename)
        {
            if (this.Header == null || this.FileInfoList == null || this.FileInfoList.Count == 0)
            {
                return null;
            }

            // Deserialize never fills Data, so a pack built only through Deserialize returns null
            // here. Only SetData supplies the buffer.
            if (this.Data == null)
            {
                return null;
            }

            //指定ファイルがどこにあるか、
            FileInfo info = this.FileInfoList.Find(delegate(FileInfo i) { return (i.Name == filename); });

            // Names must match exactly, including case. When names are duplicated, the first one
            // in list order wins.
            if (info == null)
            {
                return null;
            }

            //リテラルデータ保存先
            byte[] data = new byte[info.Size];

            //データ取得
            System.Array.Copy(this.Data, this.Header.DataTopOffset + info.Offset, data, 0, info.Size);

            // A fresh copy taken from Data is returned. Example: with DataTopOffset 200, an entry
            // at Offset 50 with Size 10 gives Data[250] through Data[259].
            return data;
        }

        /// <summary>
        /// 指定詳細クラスの取得
        /// </summary>
        /// <param name="filename">ファイル名文字列</param>
        /// <returns>指定詳細クラスを複製したもの</returns>
        public FileInfo GetInfo(string filename)
        {
            // Uses the same exact-name lookup as Load but does not need Data, so IsExist can be
            // true while Load still returns null.
            FileInfo info = this.FileInfoList.Find(delegate(FileInfo i) { return (i.Name == filename); });

            //見つかったら
            if (info != null)
            {
                info = info.Clone() as FileInfo;
                // The clone carries an absolute position in the pack, while the stored entry keeps
                // its relative offset. Example: DataTopOffset 200 plus Offset 50 gives 250.
                info.Offset = this.Header.DataTopOffset + info.Offset;
            }
            return info;
        }

        /// <summary>
        /// ファイルが存在するかどうか
        /// </summary>
        /// <param name="filename">ファイル名文字列</param>
        /// <returns>存在すればtrue</returns>
        public bool IsExist(string filename)
        {
            // Existence depends only on the entry table, so it can be checked before any data is
            // set.
            return GetInfo(filename) != null;
        }

        /// <summary>
        /// 格納されたファイル名一覧
        /// </summary>
        /// <returns>格納されたファイル名一覧</returns>
        public List<string> FileList()
        {
            List<string> list = new List<string>();

            // Names come back in table order, and duplicates are included.
            foreach (FileInfo info in this.FileInfoList)
            {
                list.Add(info.Name);
            }

            return list;
        }

        /// <summary>
        /// 有効なファイルかどうか
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (!this.Header.IsValid)
                {
                    return false;
                }

                // A matching signature with zero entries still counts as invalid.
                if (this.FileInfoList.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// ファイル詳細を復元
        /// </summary>
        /// <param name="data">ファイル詳細データ</param>
        /// <returns>自分自身</returns>
        public PackFile SetInfo(byte[] data)
        {
            // A null buffer leaves the header and list exactly as they were.
            if (data == null)
            {
                return this;
            }
            
            // Table layout as BinaryReader reads it, in little-endian order: a 4-byte signature, a
            // 1-byte count, a 4-byte data start, then for each entry a 1-byte name length, that
            // many UTF-8 name bytes, a 4-byte offset and a 4-byte size. Example: an entry named
            // a.png takes 1+5+4+4 = 14 bytes.
            BinaryReader br = new BinaryReader(new MemoryStream(data));

            // The signature is stored even when it does not match, which makes IsValid false
            // afterwards.
            this.Header.Signature = br.ReadUInt32();

            if (!this.Header.IsValid)
            {
                // On a mismatch nothing more is read, and the entry list is left as it was.
                return this;
            }

            // The count is a single byte, so one table holds at most 255 entries.
            this.Header.Count = br.ReadByte();

            this.Header.DataTopOffset = br.ReadInt32();

            for (int i = 0; i < this.Header.Count; ++i)
            {
                PackFile.FileInfo info = new PackFile.FileInfo();

                // NameLength counts bytes, not characters. A two-byte UTF-8 character uses two of
                // the at most 255 bytes.
                info.NameLength = br.ReadByte();

                info.Name = System.Text.Encoding.UTF8.GetString(br.ReadBytes(info.NameLength));

                // The offset is relative to DataTopOffset. Load and GetInfo add the two together.
                info.Offset = br.ReadInt32();

                info.Size = br.ReadInt32();

                this.FileInfoList.Add(info);
            }
            return this;
        }

        /// <summary>
        /// データを記録先にする
        /// </summary>
        /// <param name="data">ファイル詳細データ</param>
        /// <returns>自分自身</returns>
        public PackFile SetData(byte[] data)
        {
            // SetInfo parses the table from the front of this same buffer, so data must be the
            // complete pack, table plus payload, and DataTopOffset indexes into it.
            if (this.SetInfo(data).IsValid)
            {
                // A copy is kept, so later changes to the caller's array do not affect what Load
                // returns.
                this.Data = data.Clone() as byte[];
            }
            return this;
        }

        /// <summary>
        /// ファイル情報表示
        /// </summary>
        public void Print()
        {
            // Returns early when Deserialize has cleared the header after a failure.
            if (this.Header == null)
            {
                return;
            }

            string text = string.Empty;

            text += string.Format("Header\n  Sig{0:X}\n  Num{1}\n  Top{2}\n", this.Header.Signature, this.Header.Count, this.Header.DataTopOffset);

            foreach(FileInfo info in this.FileInfoList)
            {
                text += string.Format("File{0}\n  Ofs{1}\n  Size{2}\n", info.Name, info.Offset, info.Size);
            }
        }
    }
}
