// Part of the stand-in for the maker's agent (actor) library: sagas run by an orchestrator agent.
using AgentModel.Contract;

namespace AgentModel.Implementations.Saga;

public interface IOrchestrator : IAgent
{
    /// <summary>Queues the start behind the messages already sent; completes once queued.</summary>
    Task Start();
}

/// <summary>
/// An agent that runs named steps in registration order. A step's task only means "launched": the
/// step, usually from a callback, later calls exactly one of <see cref="ContinueSaga"/>,
/// <see cref="CompensateSaga"/>, <see cref="SagaFailure"/> (or, while compensating,
/// <see cref="CriticalCompensationFailure"/>). These calls only queue a signal on this agent's
/// mailbox, so the next step never runs inside the caller. A signal raised before the saga moved
/// on (a late or duplicate one) is ignored.
/// <para>
/// Compensation undoes the completed compensable steps before the current one, latest first; the
/// current step is not undone. Each compensation ends with CompensateSaga (go on) or
/// CriticalCompensationFailure. Once a pivot step has completed nothing can be undone, so a later
/// CompensateSaga ends the saga as failed. A step that throws, or whose task faults, goes to the
/// error handler and fails the saga (or, while compensating, counts as a critical compensation
/// failure).
/// </para>
/// </summary>
public abstract class Orchestrator : BaseAgent, IOrchestrator
{
    private enum StepKind { ReadOnly, Compensable, Pivot, Repeatable }
    private enum Phase { NotStarted, Forward, Compensating, Finished }
    private enum Signal { Continue, Compensate, Failure, CriticalCompensationFailure }

    private sealed record Step(string Name, StepKind Kind, Func<Task> Run, Func<Task>? Compensation);

    private readonly List<Step> _steps = new();
    private Phase _phase = Phase.NotStarted;
    private int _current = -1;
    private int _compensating = -1;
    // Changes on every transition; a signal carries the value seen when it was raised.
    private int _epoch;

    protected Orchestrator(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
        : base(errorHandler, logAgent)
    {
    }

    /// <summary>A step without side effects; nothing to undo.</summary>
    protected void AddReadOnlyStep(string name, Func<Task> step) => Add(name, StepKind.ReadOnly, step, null);

    /// <summary>A step undone by <paramref name="compensation"/> when a later step compensates the saga.</summary>
    protected void AddCompensableStep(string name, Func<Task> step, Func<Task> compensation)
    {
        ArgumentNullException.ThrowIfNull(compensation);
        Add(name, StepKind.Compensable, step, compensation);
    }

    /// <summary>
    /// The point of no return. The compensation is accepted for symmetry but never run: once the
    /// pivot has completed nothing is undone.
    /// </summary>
    protected void AddPivotingStep(string name, Func<Task> step, Func<Task>? compensation = null) =>
        Add(name, StepKind.Pivot, step, compensation);

    /// <summary>A step after the pivot; never undone.</summary>
    protected void AddRepeatableStep(string name, Func<Task> step) => Add(name, StepKind.Repeatable, step, null);

    public Task Start() => Core.Post(StartAsync);

    protected Task ContinueSaga() => Raise(Signal.Continue);

    protected Task CompensateSaga() => Raise(Signal.Compensate);

    protected Task SagaFailure() => Raise(Signal.Failure);

    protected Task CriticalCompensationFailure() => Raise(Signal.CriticalCompensationFailure);

    protected abstract Task OnSagaCompleted();

    protected abstract Task OnSagaFailed();

    protected virtual Task OnCompensationCompleted() => Task.CompletedTask;

    protected virtual Task OnCompensationFailed(string stepName) => Task.CompletedTask;

    private void Add(string name, StepKind kind, Func<Task> step, Func<Task>? compensation)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(step);
        _steps.Add(new Step(name, kind, step, compensation));
    }

    private Task Raise(Signal signal)
    {
        var epoch = Volatile.Read(ref _epoch);
        // A stopped orchestrator drops the signal.
        Core.TryPost(() => OnSignalAsync(signal, epoch));
        return Task.CompletedTask;
    }

    private async Task StartAsync()
    {
        if (_phase != Phase.NotStarted)
        {
            Core.Log("Start ignored: the saga has already started");
            return;
        }
        _phase = Phase.Forward;
        Core.Log($"saga started with {_steps.Count} steps");
        await RunStepAsync(0);
    }

    private async Task OnSignalAsync(Signal signal, int epoch)
    {
        if (epoch != _epoch || _phase is Phase.NotStarted or Phase.Finished)
        {
            Core.Log($"{signal} ignored (late or duplicate)");
            return;
        }

        switch (signal)
        {
            case Signal.Continue when _phase == Phase.Forward:
                await RunStepAsync(_current + 1);
                break;
            case Signal.Continue:
                Core.Log($"{signal} ignored while compensating");
                break;
            case Signal.Compensate when _phase == Phase.Forward:
                if (_steps.Take(_current).Any(step => step.Kind == StepKind.Pivot))
                {
                    Core.Log($"compensation requested by {_steps[_current].Name} after the pivot");
                    await FinishAsync("failed", OnSagaFailed);
                    break;
                }
                _phase = Phase.Compensating;
                await CompensateBelowAsync(_current);
                break;
            case Signal.Compensate:
                await CompensateBelowAsync(_compensating);
                break;
            case Signal.Failure:
                await FinishAsync("failed", OnSagaFailed);
                break;
            case Signal.CriticalCompensationFailure:
                var name = _steps[_phase == Phase.Compensating ? _compensating : _current].Name;
                await FinishAsync($"compensation of {name} failed", () => OnCompensationFailed(name));
                break;
        }
    }

    private async Task RunStepAsync(int index)
    {
        if (index >= _steps.Count)
        {
            await FinishAsync("completed", OnSagaCompleted);
            return;
        }

        _current = index;
        Interlocked.Increment(ref _epoch);
        var step = _steps[index];
        Core.Log($"step {step.Name} started");
        try
        {
            await step.Run();
        }
        catch (Exception ex)
        {
            await Core.ReportAsync(ex);
            await FinishAsync($"step {step.Name} threw", OnSagaFailed);
        }
    }

    /// <summary>Runs the compensation of the nearest compensable step below <paramref name="index"/>.</summary>
    private async Task CompensateBelowAsync(int index)
    {
        for (var i = index - 1; i >= 0; i--)
        {
            var step = _steps[i];
            if (step.Kind != StepKind.Compensable)
                continue;

            _compensating = i;
            Interlocked.Increment(ref _epoch);
            Core.Log($"compensating step {step.Name}");
            try
            {
                await step.Compensation!();
            }
            catch (Exception ex)
            {
                await Core.ReportAsync(ex);
                await FinishAsync($"compensation of {step.Name} threw", () => OnCompensationFailed(step.Name));
            }
            return;
        }

        await FinishAsync("compensated", OnCompensationCompleted);
    }

    private async Task FinishAsync(string outcome, Func<Task> hook)
    {
        _phase = Phase.Finished;
        Interlocked.Increment(ref _epoch);
        Core.Log($"saga {outcome}");
        try
        {
            await hook();
        }
        catch (Exception ex)
        {
            await Core.ReportAsync(ex);
        }
    }
}
