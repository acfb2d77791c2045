/*
 * Restricts Ninject injection to bindings whose metadata, stored under this attribute's full type
 * name, holds the requested agent type.
 */
using Ninject;
using Ninject.Planning;
using Ninject.Planning.Bindings;

namespace DeviceSettings.Application;

public class InjectAgentAttribute : ConstraintAttribute
{
    private InjectingAgentType agentType;

    public InjectAgentAttribute(InjectingAgentType agentType)
    {
        this.agentType = agentType;
    }

    public override bool Matches(IBindingMetadata metadata)
    {
        // Bindings without that metadata key never match.
        return metadata.Has(GetType().FullName)
            && metadata.Get<InjectingAgentType>(GetType().FullName) == agentType;
    }
}
