/*
 * A Ninject constraint attribute that narrows which binding is chosen for an injection target by
 * agent type. A binding qualifies only if its metadata holds an InjectingAgentType under the
 * attribute's full type name equal to the value given to the constructor.
 */
using AgentModel;
using AgentModel.Contract.Agents;
using AgentModel.Contract.Agents.CoolerAgent;
using AgentModel.Contract.Agents.DimmerAgent;
using AgentModel.Contract.Agents.DispMonAgent;
using AgentModel.Contract.Agents.ErrMonAgent;
using AgentModel.Contract.Agents.FliterWheelAgent;
using AgentModel.Contract.Agents.FocuserAgent;
using AgentModel.Contract.Agents.MainAgent;
using AgentModel.Contract.Agents.MountAgent;
using AgentModel.Contract.Agents.PUAgent;
using AgentModel.Contract.Agents.RotatorAgent;
using AgentModel.Contract.Agents.TsccAgent;
using AgentModel.Contract.Agents.TsiControllerAgent;
using Ninject;
using Ninject.Activation;
using Ninject.Planning.Bindings;

namespace DeviceSettings.Application
{
    public class InjectAgentAttribute : ConstraintAttribute
    {
        private InjectingAgentType _agentType;

        public InjectAgentAttribute(InjectingAgentType agentType)
        {
            _agentType = agentType;
        }

        public override bool Matches(IBindingMetadata metadata)
        {
            // The Has check runs first, so a binding that lacks this metadata key never matches.
            return metadata.Has(GetType().FullName) && metadata.Get<InjectingAgentType>(GetType().FullName) == _agentType;
        }
    }
}
