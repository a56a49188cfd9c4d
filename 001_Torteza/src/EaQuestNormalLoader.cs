/// <summary>
/// Declares nothing, so it uses EaQuestBaseLoader's GetApiId and apiType handling unchanged.
/// </summary>
public class EaQuestNormalLoader : EaQuestBaseLoader
{
}
