/*
 * Errors are value objects compared by Message, which lets the mask's Contains check find an equal
 * conflict error already in its list.
 */
using AgentModel;

namespace DeviceSettings.Application.Domain.Parameter;

public abstract class ParameterError : ValueObject<ParameterError>
{
    public string Message { get; }

    protected ParameterError(string message)
    {
        Message = message;
    }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Message;
    }
}

public sealed class InvalidValueError(string message) : ParameterError(message);

public sealed class MultipleEntryBitMaskError(string message) : ParameterError(message);
