// Stand-in for the Ookii.Dialogs library: the scripts only name the namespace in using lines,
// so it holds one internal type that makes the namespace exist.
namespace Ookii.Dialogs
{
    internal class NamespacePlaceholder
    {
    }
}
