// Declares the namespace that MainMenu and GameResult import; nothing in it is used.
namespace Davinci.Unity.SceneOperation
{
}
