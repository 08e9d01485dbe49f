// Stand-in for Firebase's old Unity.Tasks library, which the game imports but uses nothing of; a type makes the namespace exist.
namespace Unity.Tasks
{
    internal static class Placeholder { }
}
