// Stand-in for the ragdoll helper package's namespace (BzKovSoft.RagdollHelpers). Not the package's code.
// Health.cs only has `using BzKovSoft.RagdollHelpers;`; nothing in it is called, so this holds the name only.
namespace BzKovSoft.RagdollHelpers
{
    internal static class NamespaceHolder { }
}
