/*
 * Resets the device and parameter repositories concurrently, each with a null argument. The
 * returned task completes once both sends have finished.
 */
using DeviceSettings.Application.Messages.Repositories;

namespace DeviceSettings.Application.ApplicationLayer;

internal sealed partial class ResetAllService
{
    [Obsolete("Следует использовать Task ResetAll(IMessageChannel<SuccessfulResult> returnChannel)")]
    public Task ResetAll()
    {
        return Task.WhenAll(
            _deviceRepository.Send(new ResetRepository(null)),
            _parameterRepository.Send(new ResetRepository(null)));
    }
}
