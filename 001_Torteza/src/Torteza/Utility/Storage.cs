/*
 * Serializes values into a fixed-capacity byte buffer with a cursor and stores it in a file that
 * ends with a checksum. A fresh instance is in READY state, where push methods append big-endian
 * values; save then appends an 8-byte CRC of the written bytes and writes the buffer to the file.
 * load reads the file, checks that CRC and switches to STORE, where pop methods read from the
 * start; setBuff also enters STORE. Pops must follow the same order and types as the pushes. An
 * overflow sets ERROR, after which pushes and pops do nothing and return zero, false or null.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;

namespace Torteza.Utility
{
	public class Storage
	{
		/// <summary>
		/// 最低限必要となるバッファサイズのデフォルト値.
		/// </summary>
        public const int WLSTRAGE_DEFAULT_BUFFER_SIZE = 256;

		/// <summary>
		/// デフォルトの保存ファイル名.
		/// </summary>
        public const string WLSTRAGE_DEFAULT_STRAGE_NAME = "saveData.bin";

		/// <summary>
		/// 文字列取得時の文字列の終わりを示す定数.
		/// </summary>
        public const byte WLSTRAGE_STRING_ENDCODE = 0;

		/// <summary>
		/// エラー状態を示す不変の定数.
		/// </summary>
        public const int WLSTRAGE_STATE_ERROR = -1;
		
		/// <summary>
		/// 読込み時のエラー状態を示す不変の定数.
		/// </summary>
        public const int WLSTRAGE_STATE_ERROR_LOAD = -2;

		/// <summary>
		/// CRC判定時エラー検知したときの定数.
		/// </summary>
        public const int WLSTRAGE_STATE_ERROR_CRC = -3;

		/// <summary>
		/// 保存時のエラーを示す不変の定数.
		/// </summary>
		public const int WLSTRAGE_STATE_ERROR_SAVE = -4;

		/// <summary>
		/// セーブの状態がなにもしていない.
		/// </summary>
        public const int WLSTRAGE_STATE_NONE = 0;

		/// <summary>
		/// 書込み完了.
		/// </summary>
        public const int WLSTRAGE_STATE_READY = 1;

		/// <summary>
		/// 書込みして保存完了.
		/// </summary>
        public const int WLSTRAGE_STATE_STORE = 2;

		#region フィールド
		//保存用バッファ.
        private byte[] buff;
		//保存用バッファのポイント.
        private int point;
		//保存先ファイル名.
		private string strageName;
		//状態を表す.
		private int state;
		//ストレージのCRC.
        private CRC32 crc;
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="Torteza.Utility.Storage"/> class.
		/// </summary>
        public Storage()
        {
            // The checksum object is created here so that save and load can use it. Capacity
            // defaults to 256 bytes, of which save needs 8 for the CRC.
            crc = new CRC32();
            buffInit(WLSTRAGE_DEFAULT_BUFFER_SIZE);
            setStrageName(WLSTRAGE_DEFAULT_STRAGE_NAME);
        }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Torteza.Utility.Storage"/> class.
		/// </summary>
		/// <param name="buffSize">Buffer size.</param>
        public Storage(int buffSize)
		{
            // buffSize is the total capacity, including the 8 bytes that save appends, so at most
            // buffSize - 8 payload bytes can be saved.
            crc = new CRC32();
            buffInit(buffSize);
            setStrageName(WLSTRAGE_DEFAULT_STRAGE_NAME);
        }

        /// <summary>
        /// Allocates a zeroed buffer, puts the instance in writing mode and sets the cursor to 0.
        /// This is the only place that sets READY, so load and save can succeed only on a freshly
        /// constructed instance that has not yet left that state.
        /// </summary>
        private void buffInit(int buffSize)
        {
            buff = null;
            buff = new byte[buffSize];
            state = WLSTRAGE_STATE_READY;
            point = 0;
        }
		
		/// <summary>
		/// バッファを解放する.
		/// </summary>
		public void release()
		{
			// After release, state NONE makes save and load return false. Push and pop calls would
			// dereference the null buffer in checkBufferFlow.
			buff = null;
			point = 0;
			state = WLSTRAGE_STATE_NONE;
			crc = null;
		}

		/// <summary>
		/// 初期化された際のファイル名セットは<see cref="WLSTRAGE_DEFAULT_STRAGE_NAME"/>.
		/// </summary>
        public void init()
        {
            // Only resets the file name; buffer, cursor and state are left as they are.
            setStrageName(WLSTRAGE_DEFAULT_STRAGE_NAME);
        }
		
		/// <summary>
		/// 初期化メソッド.
		/// </summary>
		/// <param name="strName">初期化の際のファイル名セット.</param>
        public void init(string strName)
		{
            // strName is used as a path exactly as given; the file calls in save and load resolve
            // a relative path against the process's current directory.
            setStrageName(strName);
        }

		/// <summary>
		/// 保存ファイル名を適用する.
		/// </summary>
		/// <param name="strName">Str name.</param>
        private void setStrageName(string strName)
        {
            strageName = strName;
        }

		/// <summary>
		/// 異常状況が発生した際の処理.
		/// </summary>
		/// <param name="id">識別ID.</param>
        public void checkState(int id) {
            switch (state) {
                case WLSTRAGE_STATE_ERROR:
                    break;
                case WLSTRAGE_STATE_ERROR_LOAD:
                    break;
                case WLSTRAGE_STATE_ERROR_CRC:
                    break;
                case WLSTRAGE_STATE_ERROR_SAVE:
                    break;
                case WLSTRAGE_STATE_NONE:
                    break;
                case WLSTRAGE_STATE_READY:
                    break;
                case WLSTRAGE_STATE_STORE:
                    break;
            }
        }
		
		/// <summary>
		/// 現在のステートを返却する処理.
		/// </summary>
        public int getState()
        {
            // Returns one of the WLSTRAGE_STATE_ constants; the negative values are the error
            // states.
            return state;
        }

		/// <summary>
		/// このストレージのバッファを取得する.
		/// </summary>
		/// <returns>バッファ.</returns>
        public byte[] getBuff()
        {
            // Returns the internal array itself, not a copy; after load it still holds the
            // trailing 8 CRC bytes.
            return buff;
        }
		
		/// <summary>
		/// 任意のバッファのデータをこのストレージにセットする.
		/// </summary>
		/// <param name="temp">任意のバッファ.</param>
        public void setBuff(byte[] temp)
        {
            // Copies temp so that later changes by the caller do not reach the buffer. It then
            // enters reading mode at offset 0 without any CRC check.
            buff = new byte[temp.Length];
            temp.CopyTo(buff, 0);
            state = WLSTRAGE_STATE_STORE;
            point = 0;
        }

		/// <summary>
		/// 保存用バッファを外部ファイルに書き出す.
		/// </summary>
        public bool save()
        {
			bool savFlg = false;
            // Only a buffer still in writing mode can be saved. After a successful save or load
            // the state has moved on, so a second call returns false.
            if (state != WLSTRAGE_STATE_READY) {
                return savFlg;
            }
            try
            {
                // The CRC is computed over the first point bytes and then appended with pushLong,
                // so the file ends with the 8 checksum bytes that load checks.
                crc.Initialize();
                crc.Update(buff, 0, point);
                long crcSum = crc.GetValue();
                pushLong(crcSum);
                // pushLong sets ERROR when fewer than 8 bytes are free, e.g. a 256-byte buffer
                // with 250 bytes pushed gives 258 > 256, and the save is then refused.
                if (state != WLSTRAGE_STATE_READY) {
                    return savFlg;
                }
                string directoryName = strageName;
                // GetFullPath turns a bare file name into an absolute path, so GetDirectoryName
                // yields a directory that can be created if it is missing.
                directoryName = Path.GetDirectoryName(Path.GetFullPath(directoryName));
                //ディレクトリがなければ作る
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                FileStream stream = null;
                BinaryWriter writer = null;
                //そして書き込む
                try
                {
                    // FileMode.Create overwrites an existing file. point now includes the CRC, so
                    // the payload plus 8 bytes is written.
                    stream = File.Open(strageName, FileMode.Create);
                    writer = new BinaryWriter(stream);
                    writer.Write(buff, 0, point);
                    writer.Close();
                    stream.Close();
                }
                catch (Exception e)
                {
                    // Closes whatever was opened, then rethrows so that the outer handler records
                    // ERROR_SAVE.
                    if (writer != null)
                    {
                        writer.Close();
                    }
                    if (stream != null)
                    {
                        stream.Close();
                    }
                    throw;
                }
                // Reached only when the write completed.
                state = WLSTRAGE_STATE_STORE;
                savFlg = true;
            }
            catch (Exception e)
            {
                // An exception from the checksum, directory or write steps ends in ERROR_SAVE,
                // which blocks further pushes and saves.
                state = WLSTRAGE_STATE_ERROR_SAVE;
            }
			return savFlg;
        }

		/// <summary>
		/// 外部ファイルのデータを保存用バッファに書き込む.
		/// </summary>
		/// <returns><c>true</c>, if 読み込みが完了した場合, <c>false</c> 読み込みに失敗した場合.</returns>
        public bool load()
        {
			bool loadFlg = false;
            // Loading requires READY, so it works only on a freshly constructed instance, and only
            // once.
            if (state != WLSTRAGE_STATE_READY) {
                return loadFlg;
            }
            try
            {
                int len = 0;
                // The file replaces the buffer entirely, so capacity becomes the file's length. A
                // missing or unreadable file throws and ends in ERROR_LOAD.
                buff = File.ReadAllBytes(strageName);
                len = buff.Length;
                // STORE must be set before popLong below, because popLong only reads in that
                // state.
                state = WLSTRAGE_STATE_STORE;
                //CRCバイト分で計算しCRC検査をパスできなかったら、バッファを初期化して初期起動状態へ
                point = len - 8;
                crc.Initialize();
                crc.Update(buff, 0, point);
                long crcSum = popLong();
                point = 0;
                // On a mismatch, ERROR_CRC blocks every later pop, so no value is read from a
                // buffer that fails the check.
                if (crcSum != crc.GetValue())
                {
					//バッファが異常な状態(データ改ざんなど)
                    state = WLSTRAGE_STATE_ERROR_CRC;
                } else {
					//読み込み成功.
					loadFlg = true;
				}
                // Pops start at offset 0. The trailing CRC bytes stay in the buffer and would be
                // read if pops went past the payload.
                point = 0;
            }
            catch (Exception e) {
				//読み込み失敗.
                state = WLSTRAGE_STATE_ERROR_LOAD;
				loadFlg = false;
            }
			return loadFlg;
        }

		/// <summary>
		/// Bufferの配列から溢れてしまうかどうか、バッファに書き込む量を指定する.
		/// </summary>
		/// <returns><c>true</c>、Bufferからあふれない場合、 <c>false</c> Bufferから溢れる場合.</returns>
		/// <param name="ip">Ip.</param>
        private bool checkBufferFlow(int ip) {
            // Filling the buffer exactly is allowed. With 256 bytes and point at 252, a 4-byte
            // push ends at 256 and passes, but one more byte ends at 257 and sets ERROR.
            bool flg = true;
            int buffPoint = point + ip;
            if (buffPoint > buff.Length) {
                // ERROR matches neither READY nor STORE, and only setBuff moves out of it, so all
                // later pushes and pops are skipped.
                state = WLSTRAGE_STATE_ERROR;
                flg = false;
            }
            return flg;
        }

		/// <summary>
		/// Pushするパラメータの状態チェック.
		/// </summary>
        private bool checkPushParam() {
            // Pushes are allowed only in writing mode, so they are ignored after load, a
            // successful save, or setBuff.
            bool flg = false;
            if (state == WLSTRAGE_STATE_READY) {
                flg = true;
            }
            return flg;
        }

		/// <summary>
		/// popするパラメータの状態チェック.
		/// </summary>
        private bool checkPopParam() {
            // Pops are allowed only in STORE, which is reached after a successful load, setBuff or
            // a successful save.
            bool flg = false;
            if (state == WLSTRAGE_STATE_STORE) {
                flg = true;
            }
            return flg;
        }

		/// <summary>
		/// バッファにlongを入れる.
		/// </summary>
		/// <param name="prm">Prm.</param>
        public void pushLong(long prm)
        {
            // The overflow check runs before the state check, so even a push in the wrong mode
            // sets ERROR when it would not fit.
            int pPoint = 8;
            if (!checkBufferFlow(pPoint)) {
                return;
            }
            if (!checkPushParam()) {
                return;
            }
            // Writes the most significant byte first; for example, 258 becomes 00 00 00 00 00 00
            // 01 02.
            buff[point] = (byte)((prm >> 56) & 0xff);
            buff[point + 1] = (byte)((prm >> 48) & 0xff);
            buff[point + 2] = (byte)((prm >> 40) & 0xff);
            buff[point + 3] = (byte)((prm >> 32) & 0xff);
            buff[point + 4] = (byte)((prm >> 24) & 0xff);
            buff[point + 5] = (byte)((prm >> 16) & 0xff);
            buff[point + 6] = (byte)((prm >> 8) & 0xff);
            buff[point + 7] = (byte)(prm & 0xff);
            point += pPoint;
        }
		
		/// <summary>
		/// バッファにintを入れる.
		/// </summary>
		/// <param name="prm">パラメータ.</param>
        public void pushInt(int prm)
        {
            int pPoint = 4;
            if (!checkBufferFlow(pPoint)) {
                return;
            }
            if (!checkPushParam()) {
                return;
            }
            // Big-endian like pushLong, so -2 is stored as FF FF FF FE.
            buff[point] = (byte)((prm >> 24) & 0xff);
            buff[point + 1] = (byte)((prm >> 16) & 0xff);
            buff[point + 2] = (byte)((prm >> 8) & 0xff);
            buff[point + 3] = (byte)(prm & 0xff);
            point += pPoint;
        }

		/// <summary>
		/// バッファにshortを入れる.
		/// </summary>
		/// <param name="prm">パラメータ.</param>
        public void pushShort(short prm)
        {
            int pPoint = 2;
            if (!checkBufferFlow(pPoint)) {
                return;
            }
            if (!checkPushParam()) {
                return;
            }
            // Only the low 16 bits are written; -2 is stored as FF FE.
            buff[point] = (byte)((prm >> 8) & 0xff);
            buff[point + 1] = (byte)(prm & 0xff);
            point += pPoint;
        }

		/// <summary>
		/// バッファにboolを入れる.
		/// </summary>
		/// <param name="prm">パラメータ.</param>
        public void pushBoolean(bool prm)
        {
            // Stored as one byte: 1 for true and 0 for false.
            byte val = 0;
            if (prm) {
                val = 1;
            }
            pushByte(val);
        }

		/// <summary>
		/// バッファにbyteを入れる.
		/// </summary>
		/// <param name="prm">パラメータ.</param>
        public void pushByte(byte prm)
        {
            int pPoint = 1;
            if (!checkBufferFlow(pPoint)) {
                return;
            }
            if (!checkPushParam()) {
                return;
            }
            buff[point] = (byte)(prm & 0xff);
            point += pPoint;
        }
		
		/// <summary>
		/// バッファにstringを入れる.
		/// </summary>
		/// <param name="str">パラメータ.</param>
        public void pushString(string str) {
            // null is stored as an empty string, which occupies only the terminator byte, so
            // popString later returns an empty string, not null.
            if (str == null) {
                str = string.Empty;
            }
            // Stores the UTF-8 bytes followed by a zero byte. popString stops at the first zero
            // byte, so text after an embedded U+0000 is not part of the popped string.
            byte[] cv = Encoding.UTF8.GetBytes(str);
            pushByteArray(cv, cv.Length);
            int pPoint = 1;
            // If the bytes did not fit, state is now ERROR and the push check below skips the
            // terminator.
            if (!checkBufferFlow(pPoint)) {
                return;
            }
            if (!checkPushParam()) {
                return;
            }
            buff[point] = WLSTRAGE_STRING_ENDCODE;
            point += pPoint;
        }
		
		/// <summary>
		/// バッファにbyteの配列を入れる.
		/// </summary>
		/// <param name="bAry">パラメータ.</param>
        public void pushByteArray(byte[] bAry) {
            pushByteArray(bAry, bAry.Length);
        }
		
		/// <summary>
		/// バッファにbyteの配列を入れる.
		/// </summary>
		/// <param name="bAry">パラメータ.</param>
		/// <param name="length">パラメータの配列の長さ.</param>
        public void pushByteArray(byte[] bAry, int length) {
            // length may be smaller than bAry to push only a prefix. A length larger than bAry
            // throws IndexOutOfRangeException in the copy loop once the checks have passed.
            int pPoint = length;
            if (!checkBufferFlow(pPoint)) {
                return;
            }
            if (!checkPushParam()) {
                return;
            }
            for (int i = 0; i < length; i++) {
                buff[point + i] = bAry[i];
            }
            point += pPoint;
        }
		
		/// <summary>
		/// バッファからlongを取り出す.
		/// </summary>
        public long popLong()
        {
            long val = 0;
            int pPoint = 8;
            if (!checkBufferFlow(pPoint)) {
                return val;
            }
            if (!checkPopParam()) {
                return val;
            }
            // Each byte is widened to long before shifting so that shifts of 32 or more keep their
            // bits; bytes 00 00 00 00 00 00 01 02 give 258.
            val = ((long)(buff[point] & 0xff)) << 56;
            val |= ((long)(buff[point + 1] & 0xff)) << 48;
            val |= ((long)(buff[point + 2] & 0xff)) << 40;
            val |= ((long)(buff[point + 3] & 0xff)) << 32;
            val |= ((long)(buff[point + 4] & 0xff)) << 24;
            val |= ((long)(buff[point + 5] & 0xff)) << 16;
            val |= ((long)(buff[point + 6] & 0xff)) << 8;
            val |= (long)((buff[point + 7] & 0xff));
            point += pPoint;
            return val;
        }
		
		/// <summary>
		/// バッファからintを取り出す.
		/// </summary>
        public int popInt()
        {
            int val = 0;
            int pPoint = 4;
            if (!checkBufferFlow(pPoint)) {
                return val;
            }
            if (!checkPopParam()) {
                return val;
            }
            // Reading FF FF FF FE restores -2, because the top byte lands in the sign bit.
            val = (buff[point] & 0xff) << 24;
            val |= (buff[point + 1] & 0xff) << 16;
            val |= (buff[point + 2] & 0xff) << 8;
            val |= (buff[point + 3] & 0xff);
            point += pPoint;
            return val;
        }
		
		/// <summary>
		/// バッファからshortを取り出す.
		/// </summary>
        public short popShort()
        {
            short val = 0;
            int pPoint = 2;
            if (!checkBufferFlow(pPoint)) {
                return val;
            }
            if (!checkPopParam()) {
                return val;
            }
            // The cast to short keeps the sign: FF FE gives -256 after this line and -2 after the
            // next.
            val = (short)(((buff[point] & 0xff)) << 8);
            val |= (short)((buff[point + 1] & 0xff));
            point += pPoint;
            return val;
        }
		
		/// <summary>
		/// バッファからboolを取り出す.
		/// </summary>
        public bool popBoolean() {
            bool val = false;
            // ビットフラグに変更するために若干分かりにくい実装にしてる.
            // popLong などと同等の扱い.
            byte tmp = popByte();
            // Only exactly 1 counts as true. Any other byte, including the 0 returned when a pop
            // is refused, gives false.
            if (tmp == 1) {
                val = true;
            }
            return val;
        }

		/// <summary>
		/// バッファからbyteを取り出す.
		/// </summary>
        public byte popByte()
        {
            // A refused pop returns 0 and leaves point unchanged.
            byte val = 0;
            int pPoint = 1;
            if (!checkBufferFlow(pPoint)) {
                return val;
            }
            if (!checkPopParam()) {
                return val;
            }
            val = (byte)(buff[point] & 0xff);
            point += pPoint;
            return val;
        }
		
		/// <summary>
		/// バッファからstringを取り出す.
		/// </summary>
        public string popString() {
            string str = null;
            int m;
            int lm = 0;
            bool flg = false;
            // Searches from the cursor to the end of the buffer for the terminator, and lm is the
            // byte length of the text. For example, 41 42 00 gives lm 2 and consumes 3 bytes.
            for (m = point; m < buff.Length; m++) {
                if (buff[m] == WLSTRAGE_STRING_ENDCODE) {
                    lm = m - point;
                    flg = true;
                    break;
                }
            }
            if (flg) {
                int pPoint = lm + 1;
                // The scan happens before the state check, so a refused pop returns null without
                // moving point.
                if (!checkBufferFlow(pPoint)) {
                    return str;
                }
                if (!checkPopParam()) {
                    return str;
                }
                byte[] cv = new byte[lm];
                Array.Copy(buff, point, cv, 0, lm);
                str = Encoding.UTF8.GetString(cv);
                point += pPoint;
            } else {
                // If there is no terminator before the end of the buffer, ERROR is set and null is
                // returned, which blocks all later pops.
                state = WLSTRAGE_STATE_ERROR;
            }
            return str;
        }

		/// <summary>
		/// バッファからbyteの配列を取り出す.
		/// </summary>
		/// <returns>バッファ.</returns>
		/// <param name="bAry">戻り値の入れ物.</param>
        public bool popByteArray(byte[] bAry) {
            // Fills the whole array, so the array's length decides how many bytes are read.
            return popByteArray(bAry, bAry.Length);
        }
		
		/// <summary>
		/// バッファからbyteの配列を取り出す.
		/// </summary>
		/// <returns>バッファ.</returns>
		/// <param name="bAry">戻り値の入れ物.</param>
		/// <param name="length">戻り値の配列の長さ.</param>
        public bool popByteArray(byte[] bAry, int length) {
			// Returns false without touching bAry when the bytes would overrun the buffer or the
			// instance is not in STORE. bAry must hold at least length elements.
			bool popFlg = false;
            int pPoint = length;
            if (!checkBufferFlow(pPoint)) {
                return popFlg;
            }
            if (!checkPopParam()) {
                return popFlg;
            }
            for (int i = 0; i < length; i++) {
                bAry[i] = buff[point + i];
            }
            point += pPoint;
			// Returns true after a successful copy.
			popFlg = true;
			return popFlg;
        }
		
		/// <summary>
		/// バッファへの書き込む位置をクリアする.
		/// </summary>
        public void testClearPoint()
        {
            // Rewinds the cursor without changing state or contents; in READY, further pushes then
            // overwrite from offset 0.
            point = 0;
        }
		
	}
}
