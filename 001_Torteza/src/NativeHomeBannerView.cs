/*
 * Banner view that loads its image from a view info. On click, it plays a sound and runs the
 * info's link URL as an app command, but only when the URL is not empty.
 */
using UnityEngine;

public class NativeHomeBannerView : EaBannerMultiView
{	
	public NativeHomeBannerInfo.ViewInfo info;
	
	private void OnDestroy ()
	{
		var listener = UIEventListener.Get(this.gameObject);
		if (listener != null) {
			// Removes the click handler that Load installed.
			listener.onClick = null;
		}
	}

	public void Load (NativeHomeBannerInfo.ViewInfo viewInfo)
	{
		this.info = viewInfo;
		
		var listener = UIEventListener.Get (this.gameObject);
		if (listener != null) {
			listener.onClick = OnClickView;
		}
		
		// Calls the inherited Load overload with the image path.
		Load (viewInfo.imageFullPath, true);
	}
	
	private void OnClickView (GameObject obj)
	{
		if (!string.IsNullOrEmpty(info.linkUrl)) {
			CntlAudio.GetInstance().PlaySeBasicOn();
			Gui.AppCommand command = new Gui.AppCommand(info.linkUrl);
			command.Execute();
		}
	}
}
