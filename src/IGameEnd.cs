/// <summary>
/// Implementers receive OnGameIsGonnaEnd as their single parameterless callback.
/// </summary>
public interface IGameEnd
{
    void OnGameIsGonnaEnd();
}
