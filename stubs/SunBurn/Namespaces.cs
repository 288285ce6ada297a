// Stand-in for the SunBurn renderer (SynapseGaming.LightingSystem): the namespaces the code imports
// without using anything from them. Each holds only its documentation class, so the imports
// resolve.

namespace SynapseGaming.LightingSystem.Animation
{
    /// <summary>Avatar and skinned animation.</summary>
    internal static class NamespaceDoc { }
}

namespace SynapseGaming.LightingSystem.Editor.ContentProcessors
{
    /// <summary>Content processors of the scene editor.</summary>
    internal static class NamespaceDoc { }
}

namespace SynapseGaming.LightingSystem.Editor.Controls
{
    /// <summary>Controls of the scene editor.</summary>
    internal static class NamespaceDoc { }
}

namespace SynapseGaming.LightingSystem.Editor.Tags
{
    /// <summary>Tags the scene editor attaches to content.</summary>
    internal static class NamespaceDoc { }
}

namespace SynapseGaming.LightingSystem.Effects.Passes
{
    /// <summary>Render passes of the effects.</summary>
    internal static class NamespaceDoc { }
}

namespace SynapseGaming.LightingSystem.Helpers
{
    /// <summary>Helper functions.</summary>
    internal static class NamespaceDoc { }
}

namespace SynapseGaming.LightingSystem.Lights
{
    /// <summary>Light types.</summary>
    internal static class NamespaceDoc { }
}

namespace SynapseGaming.LightingSystem.Physics
{
    /// <summary>Collision support.</summary>
    internal static class NamespaceDoc { }
}
