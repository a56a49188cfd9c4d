/*
 * Shows a native Android alert through a Java class on a single hidden Unity object and records
 * the answer. Callers run Open, poll IsOpened until SelectedOk or SelectedCancel clears it, then
 * read IsSelectedOk.
 */
using UnityEngine;

public class AlertDialog : MonoBehaviour
{
	private const string OBJECT_NAME = "AlertDialog";

	private static AlertDialog instance = null;

	private bool isOpened;

	/// <summary>
	/// Starts true, so IsSelectedOk reports OK before any dialog has been answered.
	/// </summary>
	private bool isSelectedOk = true;

	private static AndroidJavaClass jcls = new AndroidJavaClass("jp.co.torteza.ea.EaAlertDialog");

	public static AlertDialog GetInstance()
	{
		if (instance == null)
		{
			GameObject gameObject = new GameObject(OBJECT_NAME);
			instance = gameObject.AddComponent<AlertDialog>();
		}
		return instance;
	}

	private static void DestoryInstance()
	{
		if (instance != null)
		{
			UnityEngine.Object.Destroy(instance.gameObject);
			instance = null;
		}
	}

	public void Open(string title, string message, string okBtn, string cancelBtn)
	{
		jcls.CallStatic("open", title, message, okBtn, cancelBtn);
		isOpened = true;
	}

	public void SelectedOk(string msg)
	{
		isOpened = false;
		isSelectedOk = true;
	}

	public void SelectedCancel(string msg)
	{
		isOpened = false;
		isSelectedOk = false;
	}

	public bool IsOpened()
	{
		return isOpened;
	}

	public bool IsSelectedOk()
	{
		return isSelectedOk;
	}
}
