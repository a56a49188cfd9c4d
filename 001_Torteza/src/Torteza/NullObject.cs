using UnityEngine;
using System;

namespace Torteza {
	/// <summary>
	/// Torteza null object tools.
	/// </summary>
	public static class NullObject {
		/// <summary>
		/// Action the specified obj and action.
		/// </summary>
		/// <param name="obj">若しNullじゃない場合は処理される(戻り値がvoidでも呼ばれます).</param>
		/// <param name="action">実行したい関数.</param>
		/// <typeparam name="T">引数.</typeparam>
		public static void _<T>(this T obj, System.Action<T> action) {
			// Runs the action only for a non-null receiver; for value types the check is always
			// true.
			if(obj != null) {
				action(obj);
			}
		}
		/// <summary>
		/// Actions the specified obj and func.
		/// </summary>
		/// <param name="obj">TSource.</param>
		/// <param name="func">戻り値に返る実行したい関数.</param>
		/// <typeparam name="TSource">引数.</typeparam>
		/// <typeparam name="TResult">戻り値.</typeparam>
		public static TResult _<TSource, TResult>(this TSource obj, System.Func<TSource, TResult>func) {
			// Returns default(TResult), such as null or zero, when the receiver is null, so chains
			// short-circuit.
			return obj == null ? default(TResult) : func(obj);
		}
	}
}
