using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.MessageSystem;
using FunctionalProgramming;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed class ResetAllService : IResetAllService
{
    private readonly IRepositoryAgent<Device> _deviceRepository;
    private readonly IRepositoryAgent<Parameter> _parameterRepository;

    public ResetAllService(
        IRepositoryAgent<Device> deviceRepository,
        IRepositoryAgent<Parameter> parameterRepository)
    {
        _deviceRepository = deviceRepository;
        _parameterRepository = parameterRepository;
    }

    [Obsolete("Следует использовать Task ResetAll(IMessageChannel<SuccessfulResult> returnChannel)")]
    public Task ResetAll()
    {
        // Resets both stores without a completion signal; callers cannot tell when the reset has
        // finished.
        return Task.WhenAll(
            _deviceRepository.Send(new ResetRepository(null)),
            _parameterRepository.Send(new ResetRepository(null)));
    }

    public Task ResetAll(IMessageChannel<SuccessfulResult> returnChannel)
    {
        // The trigger fires after two signals, one from each repository, so the caller hears of
        // success only once both stores are reset. Changing the number of repositories requires
        // changing the count.
        return Prelude
            .Some(
                Trigger.CreateByCount(
                    2,
                    () => returnChannel.Send(SuccessfulResult.Instance).AsTask()))
            .Tap(
                trigger =>
                    Task.WhenAll(
                        _deviceRepository.Send(new ResetRepository(trigger.Signal)),
                        _parameterRepository.Send(new ResetRepository(trigger.Signal))));
    }
}
