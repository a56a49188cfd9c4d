/*
 * Provides a logging hook whose calls vanish from builds lacking BUILD_DEBUG.
 */
using System.Diagnostics;
using UnityEngine;


class LocalLog
{

	/// <summary>
	/// Without BUILD_DEBUG, calls and their argument expressions, like string concatenations, are
	/// never evaluated.
	/// </summary>
	[Conditional ("BUILD_DEBUG")]
	public static void Print (string str)
	{
	}

}
