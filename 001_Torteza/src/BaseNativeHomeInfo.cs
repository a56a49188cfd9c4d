/// <summary>
/// Holds no data or behavior; its constructor does nothing.
/// </summary>
public class BaseNativeHomeInfo
{
    public BaseNativeHomeInfo()
    {

    }


}
