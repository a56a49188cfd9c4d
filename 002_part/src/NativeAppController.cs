/// <summary>
/// SetEnabledFacebook accepts a flag but its body performs no action.
/// </summary>
public class NativeAppController
{
	public static void SetEnabledFacebook(bool enable)
	{
	}
}
