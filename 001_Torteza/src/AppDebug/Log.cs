/*
 * Static logging entry points whose Conditional attributes make the compiler remove each call,
 * argument evaluation included, unless BUILD_ADHOC or BUILD_DEBUG is defined (BUILD_DEBUG_DEEP for
 * Info). Warning, Error and LocalError carry no attribute, so calls to them stay in every build.
 * PrintToView passes its text to the layout manager's debug view.
 */
namespace AppDebug
{
    using UnityEngine;
    using global::System;
    using global::System.Diagnostics;

    /// <summary>
    /// ログ出力クラス
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Consoleにログを出力する
        /// </summary>
        [Conditional("BUILD_ADHOC"), Conditional("BUILD_DEBUG")]
        public static void Print(String str)
        {
        }

        /// <summary>
        /// Consoleのバッファを書き出す
        /// </summary>
        [Conditional("BUILD_ADHOC"), Conditional("BUILD_DEBUG")]
        public static void Flush()
        {
        }

        /// <summary>
        /// Consoleに詳しいログを出力する
        /// </summary>
        [Conditional("BUILD_DEBUG_DEEP")]
        public static void Info(String str)
        {
        }

        /// <summary>
        /// Consoleに警告ログを出力する
        /// </summary>
        public static void Warning(String str)
        {
        }

        /// <summary>
        /// Consoleにエラーログを出力する
        /// </summary>
        public static void Error(String str)
        {
        }

        /// <summary>
        /// Consoleにローカルデータに関するエラーログを出力する
        /// </summary>
        public static void LocalError(String str)
        {
        }

        /// <summary>
        /// Toast(デバッグ情報出力)に情報を表示させる
        /// </summary>
        [Conditional("BUILD_DEBUG")]
        [Conditional("BUILD_ADHOC")]
        public static void PrintToView(String str)
        {
            // Reached only in BUILD_DEBUG or BUILD_ADHOC builds, because in other builds the call
            // site, including building str, is removed.
            Gui.LayoutManager.SetDebugViewText(str);
        }
    }
}
