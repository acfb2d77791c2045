/*
 * Clears the device repository, the parameter repository and the language server gateway state
 * concurrently. It reports a single SuccessfulResult to the caller once all three have signalled
 * completion.
 */
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.MessageSystem;
using FunctionalProgramming;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed partial class ResetAllService : IResetAllService
{
    private readonly IRepositoryAgent<Domain.Device.Device> _deviceRepository;
    private readonly IRepositoryAgent<Domain.Parameter.BaseParameter>    _parameterRepository;
    private readonly IAgent<ILanguageServerGatewayAdapterMessage>    _lspGatewayAdapter;

    public ResetAllService(IRepositoryAgent<Domain.Device.Device> deviceRepository, 
                              IRepositoryAgent<Domain.Parameter.BaseParameter> parameterRepository,
                              IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter)
    {
        _deviceRepository    = deviceRepository;
        _parameterRepository = parameterRepository;
        _lspGatewayAdapter  = lspGatewayAdapter;
    }

    public Task ResetAll(IMessageChannel<SuccessfulResult> returnChannel)
    {
        // The trigger is created with count 3, matching the three Signal callbacks handed out
        // below, so the reply is sent only after every participant has finished. Adding or
        // removing a participant changes that count. The gateway's Reset callback ignores its
        // argument and just signals.
        return Prelude.Some(Trigger.CreateByCount(3, () => returnChannel.Send(SuccessfulResult.Instance).AsTask()))
                        .Tap(trigger => Task.WhenAll(_deviceRepository.Send(new ResetRepository(trigger.Signal)),
                                                          _parameterRepository.Send(new ResetRepository(trigger.Signal)), 
                                                          _lspGatewayAdapter.Send(new Reset(_ => trigger.Signal()))));
    }
}
